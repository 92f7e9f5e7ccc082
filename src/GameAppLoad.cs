using System;
using System.Collections.Generic;
using GameMod;
using LuaInterface;
using UnityEngine;
using Waste;

/// <summary>
/// Loads the game once the updater has finished: the main Lua state, the bindings, the addons
/// of the module list; then it watches the downloaded addon files, and keeps the asset loads
/// that Lua posts while it loads (AppLoad_PostRequest, AppLoad_WaitRequest) and calls Lua's
/// load ticker every frame.
/// </summary>
public class GameAppLoad : MonoBehaviour
{
    static GameAppLoad mInstance;
    static readonly List<Request> mRequests = new List<Request>();
    static LuaFunction mLoadTicker;

    public static void StartLoad()
    {
        FWDebugUtil.LogNote("[GameAppLoad]StartLoad");
        var go = new GameObject("GameAppLoad");
        if (GameApp.mInstance != null)
        {
            go.transform.parent = GameApp.mInstance.transform;
        }
        mInstance = go.AddComponent<GameAppLoad>();
        go.AddComponent<GlobalTimer>();
        mRequests.Clear();
        mLoadTicker = null;

        Waste.AssetBundleManager.Init();
        StartPools();
        LuaToAddonMgr.Init();
        LuaRgsEvent.m_luaHandlers.Clear();
        Register(LuaToAddonMgr.m_L);
        MBLocalization.instance = new MBLocalization();
        WWWWrapMgr.Create();
        HTTPWrapMgr.Create();
        iap.Init();
        GM_TOOL.TcpClient.Load(GameApp.mInstance.gameObject);

        var modules = LuaToAddon.LoadModules();
        foreach (var modu in modules)
        {
            LuaToAddonMgr.mAddons[modu.m_Name] = new LuaToAddonMgr.AddonStruct
            {
                m_Name = modu.m_Name,
                m_Files = modu.m_Files,
            };
        }
        LuaToLoadAddon.Init();
        foreach (var modu in modules)
        {
            LuaToAddonMgr.GetModule(LuaToAddonMgr.m_L, modu.m_Name);
        }
    }

    // Every binding class registers itself here.
    static void Register(IntPtr L)
    {
        using (LuaRgsHelper.RgsClass<Component, UnityEngine.Object>("UnityEngine.Component"))
        {
        }
        // Lua type tokens of the engine components that the GameObject API takes.
        using (LuaRgsHelper.RgsClass<Animator, Component>("Animator"))
        {
            LuaRgsHelper.ClassType<Animator>();
        }
        using (LuaRgsHelper.RgsClass<BoxCollider, Component>("BoxCollider"))
        {
            LuaRgsHelper.ClassType<BoxCollider>();
        }
        LuaToGameObject.Register(L);
        NGUI.ToLua.LuaToPaintingCanvas.Register(L);
        LuaToGameFunc.Register(L);
        LuaToPrivedex.Register(L);
        LuaToRandomFunc.Register(L);
        LuaCSFrame.Register(L);
        NGUI.ToLua.LuaToDragDropItem.Register(L);
        LuaToTangramScript.Register(L);
        NGUI.ToLua.LuaToFontString.Register(L);
        NGUI.ToLua.LuaToButton.Register(L);
        NGUI.ToLua.LuaToInputField.Register(L);
        NGUI.ToLua.LuaToSlider.Register(L);
        NGUI.ToLua.LuaToTexture.Register(L);
        NGUI.ToLua.LuaToScrollView.Register(L);
        NGUI.ToLua.LuaToScrollEndless.Register(L);
        NGUI.ToLua.LuaToScrollObjects.Register(L);
        NGUI.ToLua.LuaToScrollSurface.Register(L);
    }

    void OnDestroy()
    {
        WWWWrapMgr.Destroy();
        HTTPWrapMgr.Destroy();
    }

    void Update()
    {
        LuaToLoadAddon.Tick();
        if (mLoadTicker != null)
        {
            // The ticker may remove itself (AppLoad_SetTicker(nil)) while it runs.
            var ticker = mLoadTicker;
            int top = ticker.BeginPCall();
            ticker.PCall(top, 0);
            ticker.EndPCall(top);
        }
    }

    // AppLoad_PostRequest(uri): starts loading the asset.
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ToLua_PostRequest(IntPtr L)
    {
        mRequests.Add(AssetBundleManager.LoadAsync<UnityEngine.Object>(LuaRgsHelper.Get<string>(1)));
        return 0;
    }

    // AppLoad_WaitRequest(): the number of posted loads not done yet.
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ToLua_WaitRequest(IntPtr L)
    {
        mRequests.RemoveAll(r => r.isDone);
        LuaRgsHelper.Put(mRequests.Count);
        return 1;
    }

    // AppLoad_SetTicker(fn): fn is called every frame; nil removes it.
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ToLua_SetLoadTicker(IntPtr L)
    {
        if (mLoadTicker != null)
        {
            mLoadTicker.Dispose();
        }
        mLoadTicker = LuaRgsHelper.Get<LuaFunction>(1);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ToLua_SetStarted(IntPtr L)
    {
        GameGlobal.IsAppStarted = true;
        return 0;
    }

    // AppLoad_GetInstance(): the loader's GameObject.
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int ToLua_GetInstance(IntPtr L)
    {
        LuaRgsHelper.Put(mInstance.gameObject);
        return 1;
    }

    // PoolManager_LoadData(): starts the asset pools and the prefab instance pool (once).
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int PoolManager_LoadData(IntPtr L)
    {
        StartPools();
        return 0;
    }

    // The pools live for the whole game, through scene changes.
    static void StartPools()
    {
        AssetPoolManager.Init();
        PrefabManager.Init();
        DontDestroyOnLoad(AssetPool.ownerMgr.gameObject);
        DontDestroyOnLoad(PrefabPool.ownerMgr.gameObject);
    }
}
