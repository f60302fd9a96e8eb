// Stand-in for the pieces of the Google Mobile Ads Unity plugin that src/GoogleMobileAds names but
// does not hold: the client interface behind MobileAds and the custom native ad type.
namespace GoogleMobileAds.Common
{
    public interface IMobileAdsClient
    {
        void Initialize(string appId);
    }
}

namespace GoogleMobileAds.Api
{
    /// <summary>Named only as the type of CustomNativeEventArgs.nativeAd; no ad is ever made.</summary>
    public class CustomNativeTemplateAd
    {
    }
}
