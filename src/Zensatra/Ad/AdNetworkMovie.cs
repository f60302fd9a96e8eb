namespace Zensatra.Ad
{
	/// <summary>
	/// 動画広告のアドネットワーク
	/// </summary>
	public static class AdNetworkMovie
	{
		/// <summary>
		/// Saved as one byte in AdResult. Null is None: a code that maps to no network is dropped
		/// when the network list is read.
		/// </summary>
		public enum Id
		{
			None = 0,
			Null = None,
			UnityAds,
			AppLovin,
			Maio,
			Nend,
		}
	}
}
