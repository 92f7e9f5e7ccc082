/*
 * Gives a component a Lua self table and calls its addon's handlers with it. Init must run first:
 * it loads the addon if needed and keeps the self table as a registry reference, which each
 * handler call pushes and OnDestroy releases.
 */
using LuaInterface;
using UnityEngine;

/// <summary>
/// A component with a Lua side: a self table ({ gameObject = ..., component = ... }) and the addon
/// (named by luaModule) whose OnLoad(self) and OnEvent(self, event, ...) handlers it calls.
/// </summary>
public class LuaToVariables : MonoBehaviour
{
    public string luaModule;

    [System.NonSerialized]
    public int m_ref_self = LuaToAddon.LUA_NOREF;

    protected LuaToAddonMgr.AddonStruct mLuaModule;

    public void Init()
    {
        // A second Init keeps the existing self table; with no Lua state nothing is made.
        if (m_ref_self >= 0 || LuaToAddonMgr.m_L == System.IntPtr.Zero)
        {
            return;
        }
        var L = LuaToAddonMgr.m_L;
        if (!string.IsNullOrEmpty(luaModule))
        {
            // An empty name leaves mLuaModule null, and CallCheck then skips every handler.
            mLuaModule = LuaToAddonMgr.GetModule(L, luaModule);
        }
        LuaDLL.lua_newtable(L);
        LuaRgsHelper.Put(gameObject);
        LuaDLL.lua_setfield(L, -2, "gameObject");
        LuaRgsHelper.PutVarObject(this);
        LuaDLL.lua_setfield(L, -2, "component");
        m_ref_self = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
    }

    public void CallOnLoadFunction()
    {
        // CallCheck has already pushed the traceback and OnLoad, so self is the one argument.
        if (LuaToAddonMgr.CallCheck(mLuaModule, LuaToAddonMgr.m_ref_OnLoad))
        {
            LuaDLL.lua_rawgeti(LuaToAddonMgr.m_L, LuaIndexes.LUA_REGISTRYINDEX, m_ref_self);
            LuaToAddonMgr.CallFunction(1, 0);
        }
    }

    public void CallOnEvent(string eventName, object[] args)
    {
        if (LuaToAddonMgr.CallCheck(mLuaModule, LuaToAddonMgr.m_ref_OnEvent))
        {
            var L = LuaToAddonMgr.m_L;
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_ref_self);
            LuaDLL.lua_pushstring(L, eventName);
            foreach (var a in args)
            {
                LuaToAddonMgr.PushObject(a);
            }
            // Self and the event name come before the args, so two args make four arguments.
            LuaToAddonMgr.CallFunction(2 + args.Length, 0);
        }
    }

    void OnDestroy()
    {
        if (m_ref_self >= 0 && LuaToAddonMgr.m_L != System.IntPtr.Zero)
        {
            LuaDLL.luaL_unref(LuaToAddonMgr.m_L, LuaIndexes.LUA_REGISTRYINDEX, m_ref_self);
        }
        // Reset so that a later Init builds a new self table.
        m_ref_self = LuaToAddon.LUA_NOREF;
    }
}
