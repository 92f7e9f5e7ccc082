/*
 * Gives Lua the Google Mobile Ads API. GO_AdMobInstall starts the SDK, puts one component on
 * GameApp's object holding the unit ids and the Lua callback, and hooks the shared rewarded-video
 * events; the request and show calls then work through mInstance and return a boolean to Lua. SDK
 * events reach the Lua function through Raise as (event, message). mStats is static, so the levels
 * set by the Stat_SetLvl calls survive reinstalls and go into every request that MakeRequest
 * builds. OnDestroy unhooks the events, destroys the interstitial and releases the callback.
 */
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using GoogleMobileAds.Mediation;
using LuaInterface;
using UnityEngine;

namespace GameMod
{
    /// <summary>
    /// Lua's ads. AdMobInstall(appId, rewardUnitId, interstitialUnitId, fn) sets them up on the
    /// app's object; fn(event, message) hears "reward_loaded", "reward_failed", "rewarded",
    /// "reward_closed", "interstitial_loaded", "interstitial_failed" and "interstitial_closed".
    /// Requests and shows answer whether they were done. While NoADS is above 0 no interstitial is
    /// asked for or shown; while TestADS is above 0 the requests name this device a test device.
    /// AdMobSetStatus(n) gives the Unity Ads mediation the user's consent (n ~= 0); the levels of
    /// Stat_SetLvl* go with every ad request.
    /// </summary>
    public class LuaToGoogleMobileAds : MonoBehaviour
    {
        /// <summary>
        /// The installed component; Unity's null check makes it false once destroyed.
        /// </summary>
        static LuaToGoogleMobileAds mInstance;
        static readonly Dictionary<string, string> mStats = new Dictionary<string, string>();

        string mRewardUnit;
        string mInterstitialUnit;
        LuaFunction mCallback;
        InterstitialAd mInterstitial;

        /// <summary>
        /// Calls fn(ev, message) in protected mode, with two arguments; nothing happens while no
        /// callback is set.
        /// </summary>
        void Raise(string ev, string message)
        {
            if (mCallback == null)
            {
                return;
            }
            int top = mCallback.BeginPCall();
            LuaRgsHelper.Put(ev);
            LuaRgsHelper.Put(message);
            mCallback.PCall(top, 2);
            mCallback.EndPCall(top);
        }

        void OnRewardLoaded(object sender, EventArgs e) { Raise("reward_loaded", null); }
        void OnRewardFailed(object sender, AdFailedToLoadEventArgs e) { Raise("reward_failed", e.Message); }
        /// <summary>
        /// The reward's type is the message Lua gets with "rewarded".
        /// </summary>
        void OnRewarded(object sender, Reward e) { Raise("rewarded", e.Type); }
        void OnRewardClosed(object sender, EventArgs e) { Raise("reward_closed", null); }
        void OnInterstitialLoaded(object sender, EventArgs e) { Raise("interstitial_loaded", null); }
        void OnInterstitialFailed(object sender, AdFailedToLoadEventArgs e) { Raise("interstitial_failed", e.Message); }
        void OnInterstitialClosed(object sender, EventArgs e) { Raise("interstitial_closed", null); }

        void OnDestroy()
        {
            // RewardBasedVideoAd.Instance is shared, so its handlers must come off here or a
            // destroyed component would keep getting its events.
            var video = RewardBasedVideoAd.Instance;
            video.OnAdLoaded -= OnRewardLoaded;
            video.OnAdFailedToLoad -= OnRewardFailed;
            video.OnAdRewarded -= OnRewarded;
            video.OnAdClosed -= OnRewardClosed;
            if (mInterstitial != null)
            {
                mInterstitial.Destroy();
            }
            if (mCallback != null)
            {
                mCallback.Dispose();
            }
            // mInstance is cleared only while it still names this component.
            if (mInstance == this)
            {
                mInstance = null;
            }
        }

        static AdRequest MakeRequest()
        {
            var builder = new AdRequest.Builder();
            // While TestADS is above 0, this device's ad id is added as a test device.
            if (GameGlobal.TestADS > 0)
            {
                builder.AddTestDevice(xd_gameware.DeviceIdForAdmob);
            }
            // Example: after Stat_SetLvlJigsaw(5), each request carries the extra "lvl_jigsaw" =
            // "5".
            foreach (var kv in mStats)
            {
                builder.AddExtra(kv.Key, kv.Value);
            }
            return builder.Build();
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_AdMobInstall(IntPtr L)
        {
            // DestroyImmediate runs the old component's OnDestroy at once, so its video handlers
            // are gone before the new ones are added and no event reaches Lua twice.
            if (mInstance)
            {
                DestroyImmediate(mInstance);
            }
            // Argument 1 is the app id, 2 the rewarded unit, 3 the interstitial unit, 4 the Lua
            // callback.
            MobileAds.Initialize(LuaRgsHelper.Get<string>(1));
            mInstance = GameApp.mInstance.gameObject.AddComponent<LuaToGoogleMobileAds>();
            mInstance.mRewardUnit = LuaRgsHelper.Get<string>(2);
            mInstance.mInterstitialUnit = LuaRgsHelper.Get<string>(3);
            mInstance.mCallback = LuaRgsHelper.Get<LuaFunction>(4);
            var video = RewardBasedVideoAd.Instance;
            video.OnAdLoaded += mInstance.OnRewardLoaded;
            video.OnAdFailedToLoad += mInstance.OnRewardFailed;
            video.OnAdRewarded += mInstance.OnRewarded;
            video.OnAdClosed += mInstance.OnRewardClosed;
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_AdMobReset(IntPtr L)
        {
            if (mInstance)
            {
                DestroyImmediate(mInstance);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_RequestRewardBasedVideo(IntPtr L)
        {
            // Unity's object-to-bool conversion: false when nothing is installed or it was
            // destroyed.
            bool ok = mInstance;
            if (ok)
            {
                // The outcome comes later, as "reward_loaded" or "reward_failed".
                RewardBasedVideoAd.Instance.LoadAd(MakeRequest(), mInstance.mRewardUnit);
            }
            LuaRgsHelper.Put(ok);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_RequestInterstitial(IntPtr L)
        {
            bool ok = mInstance && GameGlobal.NoADS <= 0;
            if (ok)
            {
                // Each request makes a new InterstitialAd; the one before it is destroyed first
                // and replaced.
                if (mInstance.mInterstitial != null)
                {
                    mInstance.mInterstitial.Destroy();
                }
                var ad = new InterstitialAd(mInstance.mInterstitialUnit);
                ad.OnAdLoaded += mInstance.OnInterstitialLoaded;
                ad.OnAdFailedToLoad += mInstance.OnInterstitialFailed;
                ad.OnAdClosed += mInstance.OnInterstitialClosed;
                mInstance.mInterstitial = ad;
                ad.LoadAd(MakeRequest());
            }
            LuaRgsHelper.Put(ok);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_ShowRewardBasedVideo(IntPtr L)
        {
            // Shows only a video already loaded; false here does not start a request.
            bool ok = mInstance && RewardBasedVideoAd.Instance.IsLoaded();
            if (ok)
            {
                RewardBasedVideoAd.Instance.Show();
            }
            LuaRgsHelper.Put(ok);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_ShowInterstitial(IntPtr L)
        {
            // The checks run left to right, so mInterstitial is read only when a component exists.
            bool ok = mInstance && GameGlobal.NoADS <= 0 && mInstance.mInterstitial != null && mInstance.mInterstitial.IsLoaded();
            if (ok)
            {
                mInstance.mInterstitial.Show();
            }
            LuaRgsHelper.Put(ok);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_AdMobSetStatus(IntPtr L)
        {
            // Any non-zero argument gives consent, 0 withholds it.
            UnityAdsClientFactory.UnityAdsInstance().SetGDPRConsentMetaData(LuaRgsHelper.Get<int>(1) != 0);
            return 0;
        }

        // The installed ads (a component of the app's object), or nil.
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GO_AdMobGetInstance(IntPtr L)
        {
            LuaRgsHelper.Put(mInstance);
            return 1;
        }

        static int SetLvl(string game)
        {
            // Key "lvl_" plus the game, value argument 1 as decimal text; a later call for the
            // same game replaces it.
            mStats["lvl_" + game] = LuaRgsHelper.Get<int>(1).ToString();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int Stat_SetLvlDoodle(IntPtr L) { return SetLvl("doodle"); }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int Stat_SetLvlJigsaw(IntPtr L) { return SetLvl("jigsaw"); }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int Stat_SetLvlTangram(IntPtr L) { return SetLvl("tangram"); }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int Stat_SetLvlPuzzle(IntPtr L) { return SetLvl("puzzle"); }
    }
}
