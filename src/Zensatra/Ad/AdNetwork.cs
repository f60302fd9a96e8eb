namespace Zensatra.Ad
{
	/// <summary>
	/// バナー広告のアドネットワーク
	/// </summary>
	public static class AdNetwork
	{
		/// <summary>
		/// Saved as one byte in AdResult. Null is None: a code that maps to no network is dropped
		/// when the network list is read.
		/// </summary>
		public enum Id
		{
			None = 0,
			Null = None,
			AdMob,
			AdMobMediation,
			iAd,
			iMobile,
			Nend,
			Zensatra,
		}
	}
}
