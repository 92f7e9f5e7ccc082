/*
 * Lua-callable bridges to the asset layer: hand a preloaded asset to a Lua callback, release a
 * loaded asset, cache one by file name, and report the AssetBundleManager request and load
 * counters. Results go back either as a pushed return value or, for LoadAsset, as the argument of
 * the supplied Lua function.
 */
using System;
using UnityEngine;
using LuaInterface;
using Waste;

namespace GameMod
{
    public static class LuaToLoadAsset
    {
        #region C# functions for service
        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int LoadAsset(IntPtr L)
        {
            // Expects a name then a Lua function; when the asset is not preloaded the callback is
            // never called, so Lua gets no signal of the miss.
            if (LuaRgsHelper.CheckTypes(1, typeof(System.String), typeof(LuaFunction)))
            {
                System.String name = LuaRgsHelper.Get<System.String>(1);
                LuaFunction func = LuaRgsHelper.Get<LuaFunction>(2);
                var asset = SceneLoad.GetPreloadAsset<UnityEngine.Object>(name);
                if (asset != null)
                {
                    // The callback runs through PCall with the asset as its one argument, and
                    // EndPCall receives the top that BeginPCall saved.
                    int oldTop = func.BeginPCall();
                    LuaToAddonMgr.PushObject(asset);
                    func.PCall(oldTop, 1);
                    func.EndPCall(oldTop);
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: LoadAsset");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int UnloadAsset(IntPtr L)
        {
            System.String filename = LuaRgsHelper.Get<System.String>(1);
            // An empty name, or one GetAsset cannot resolve, returns without touching anything.
            if (String.IsNullOrEmpty(filename))
                return 0;

            UnityEngine.Object asset = AssetBundleManager.GetAsset(filename) as UnityEngine.Object;
            if (asset == null)
            {
                return 0;
            }
            AssetBundleManager.Xpq3AssetInfo assetInfo = AssetBundleManager.GetAssetInfo(filename);
            // Only the sourceType 2 with fileType 2 combination is destroyed outright with
            // Object.Destroy; every other kind goes through Resources.UnloadAsset.
            if (assetInfo.sourceType == 2 && assetInfo.fileType == 2)
            {
                UnityEngine.Object.Destroy(asset);
            }
            else
            {
                Resources.UnloadAsset(asset);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int CacheAsset(IntPtr L)
        {
            System.String filename = LuaRgsHelper.Get<System.String>(1);
            object obj = AssetBundleManager.Cache(filename);
            LuaRgsHelper.Put(obj);            
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int GetRequestCount(IntPtr L)
        {
            int count = AssetBundleManager.requestCount;
            LuaRgsHelper.Put(count);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int GetAssetLoadCount(IntPtr L)
        {
            int count = AssetBundleManager.loadCount;
            LuaRgsHelper.Put(count);
            return 1;
        }
        #endregion
    }
}
