namespace Zensatra.Ad
{
	/// <summary>
	/// インタースティシャル広告のアドネットワーク
	/// </summary>
	public static class AdNetworkInterstitial
	{
		/// <summary>
		/// Saved as one byte in AdResult. Null is None: a code that maps to no network is dropped
		/// when the network list is read.
		/// </summary>
		public enum Id
		{
			None = 0,
			Null = None,
			Nend,
			AdMob,
			AppLovin,
			NendVideo,
			NendFullBoard,
		}
	}
}
