using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Made by the game's start: it samples the tick once a frame, calls the Lua timers (each every
/// ms milliseconds) and steps the Lua GC: every luaGCTrigger ms an incremental step of
/// luaGCStep KB, logged when luaGCLogEnable is set.
/// </summary>
public class GlobalTimer : MonoBehaviour
{
    class Timer
    {
        public LuaFunction func;
        public int ms;
        public int next;
    }

    public static GlobalTimer instance;

    // LuaToAddonMgr.GetTickCount() at the start of this frame.
    public int tickUpdate;

    public int luaGCTrigger = 1000;
    public int luaGCStep = 64;
    public bool luaGCLogEnable;

    readonly Dictionary<string, Timer> mTimers = new Dictionary<string, Timer>();
    int mNextGC;

    void Awake()
    {
        instance = this;
        tickUpdate = LuaToAddonMgr.GetTickCount();
        mNextGC = tickUpdate + luaGCTrigger;
    }

    // Calls func every ms milliseconds; a timer of the same name is replaced.
    public void CreateTimer(LuaFunction func, string name, int ms)
    {
        Timer old;
        if (mTimers.TryGetValue(name ?? "", out old))
        {
            old.func.Dispose();
        }
        mTimers[name ?? ""] = new Timer { func = func, ms = ms, next = tickUpdate + ms };
    }

    void Update()
    {
        tickUpdate = LuaToAddonMgr.GetTickCount();
        foreach (var t in new List<Timer>(mTimers.Values))
        {
            if (tickUpdate - t.next >= 0)
            {
                t.next = tickUpdate + t.ms;
                int top = t.func.BeginPCall();
                t.func.PCall(top, 0);
                t.func.EndPCall(top);
            }
        }
        if (tickUpdate - mNextGC >= 0)
        {
            mNextGC = tickUpdate + luaGCTrigger;
            var L = LuaToAddonMgr.m_L;
            int before = LuaDLL.lua_gc(L, LuaGCOptions.LUA_GCCOUNT, 0);
            LuaDLL.lua_gc(L, LuaGCOptions.LUA_GCSTEP, luaGCStep);
            if (luaGCLogEnable)
            {
                FWDebugUtil.Log("[LuaGC] step {0} KB: {1} KB -> {2} KB", luaGCStep, before, LuaDLL.lua_gc(L, LuaGCOptions.LUA_GCCOUNT, 0));
            }
        }
    }

    void OnDestroy()
    {
        foreach (var t in mTimers.Values)
        {
            t.func.Dispose();
        }
        mTimers.Clear();
        if (instance == this)
        {
            instance = null;
        }
    }
}
