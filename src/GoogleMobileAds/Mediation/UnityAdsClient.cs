/*
 * Declares a type-taking attribute that stores nothing, and a factory that always returns the
 * Android Unity Ads mediation client's static Instance.
 */
using GoogleMobileAds.Common.Mediation.UnityAds;
using System;

public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type)
    {
    }
}

namespace GoogleMobileAds.Mediation
{
    public class UnityAdsClientFactory
    {
        public static IUnityAdsClient UnityAdsInstance()
        {
            return GoogleMobileAds.Android.Mediation.UnityAds.UnityAdsClient.Instance;
        }
    }
}
