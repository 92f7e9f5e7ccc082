using System.Collections.Generic;
using LuaInterface;

/// <summary>
/// The Lua handlers of numbered events (Privedex._Internal_InsertEvent): event id to the registry
/// reference of the handler.
/// </summary>
public static class LuaRgsEvent
{
    public static Dictionary<int, int> m_luaHandlers = new Dictionary<int, int>();

    // Calls the event's handler with the arguments; false when the event has none.
    public static bool Fire(int eventId, params object[] args)
    {
        int handler;
        if (!m_luaHandlers.TryGetValue(eventId, out handler))
        {
            return false;
        }
        LuaScriptMgr.PushTraceBack(LuaToAddonMgr.m_L);
        LuaDLL.lua_rawgeti(LuaToAddonMgr.m_L, LuaIndexes.LUA_REGISTRYINDEX, handler);
        foreach (var a in args)
        {
            LuaToAddonMgr.PushObject(a);
        }
        LuaToAddonMgr.CallFunction(args.Length, 0);
        return true;
    }
}
