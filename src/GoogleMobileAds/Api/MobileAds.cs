using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
    /// <summary>
    /// This class is used for mobile ads global settings.
    /// </summary>
    public class MobileAds
    {
        /// <summary>
        /// The client is built once, when MobileAds is first used. If that lookup throws, every
        /// later call to this class fails as well.
        /// </summary>
        private static readonly IMobileAdsClient client = MobileAds.GetMobileAdsClient();

        /// <summary>
        /// This method initializes the Google Mobile Ads SDK.
        /// </summary>
        /// <param name="appId">string</param>
        public static void Initialize(string appId)
        {
            client.Initialize(appId);
        }

        /// <summary>
        /// Creates the mobile ads client.
        /// </summary>
        /// <returns>The mobile ads client.</returns>
        private static IMobileAdsClient GetMobileAdsClient()
        {
            // The factory is found by name in Assembly-CSharp at runtime. If it is absent, GetType
            // returns null and the next line throws.
            System.Type type = System.Type.GetType("GoogleMobileAds.GoogleMobileAdsClientFactory,Assembly-CSharp");
            System.Reflection.MethodInfo mi = type.GetMethod("MobileAdsInstance", System.Reflection.BindingFlags.Static |
                                                             System.Reflection.BindingFlags.Public);
            return (IMobileAdsClient) mi.Invoke(null, null);
        }
    }
}
