// Stand-in for the Google Mobile Ads Unity Ads mediation adapter: there is no ad service here.
namespace GoogleMobileAds.Common.Mediation.UnityAds
{
    public interface IUnityAdsClient
    {
    }
}

namespace GoogleMobileAds.Android.Mediation.UnityAds
{
    public class UnityAdsClient : GoogleMobileAds.Common.Mediation.UnityAds.IUnityAdsClient
    {
        public static UnityAdsClient Instance { get; } = new UnityAdsClient();
    }
}
