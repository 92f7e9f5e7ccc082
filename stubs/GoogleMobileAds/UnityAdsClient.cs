// Stand-in for the Google Mobile Ads Unity Ads mediation adapter: there is no ad service here.
namespace GoogleMobileAds.Common.Mediation.UnityAds
{
    public interface IUnityAdsClient
    {
        void SetGDPRConsentMetaData(bool consent);
    }
}

namespace GoogleMobileAds.Android.Mediation.UnityAds
{
    public class UnityAdsClient : GoogleMobileAds.Common.Mediation.UnityAds.IUnityAdsClient
    {
        public static UnityAdsClient Instance { get; } = new UnityAdsClient();

        // There are no ad requests for the consent to go with.
        public void SetGDPRConsentMetaData(bool consent) { }
    }
}
