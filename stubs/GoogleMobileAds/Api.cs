// Stand-in for the Google Mobile Ads Unity plugin. There is no ad service here: every ad request fails
// with "No fill", so no ad is ever loaded or shown.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
    }

    public class AdRequest
    {
        public readonly List<string> TestDevices = new List<string>();
        public readonly Dictionary<string, string> Extras = new Dictionary<string, string>();

        public class Builder
        {
            readonly AdRequest m_Request = new AdRequest();

            public Builder AddTestDevice(string deviceId) { m_Request.TestDevices.Add(deviceId); return this; }
            public Builder AddExtra(string key, string value) { m_Request.Extras[key] = value; return this; }
            public AdRequest Build() { return m_Request; }
        }
    }

    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            // Fails at once, inside LoadAd, so handlers run before the call returns; the real
            // plugin reports results later.
            OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public bool IsLoaded() { return false; }

        public void Show() { }
    }

    public class InterstitialAd
    {
        public InterstitialAd(string adUnitId) { }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;

        public void LoadAd(AdRequest request)
        {
            OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
        }

        public bool IsLoaded() { return false; }

        public void Show() { }

        public void Destroy() { }
    }
}
