using System;
using System.CodeDom;
using UnityEngine;
using GM_TOOL;
using LuaInterface;

namespace GameMod
{
    public class LuaToNetwork
    {
        public LuaToNetwork()
        {
        }

        /// <summary>
        /// Stores the Lua function at argument 2 as the handler for the event id, keeping it alive
        /// through a registry reference.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int _Internal_InsertEvent(IntPtr L)
        {
            int eventId = LuaRgsHelper.Get<int>(1);
            LuaDLL.lua_pushvalue(L, 2);
            // A second insert for the same id releases the old reference before storing the new one.
            int oldRef;
            if (LuaRgsEvent.m_luaHandlers.TryGetValue(eventId, out oldRef))
                LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, oldRef);
            LuaRgsEvent.m_luaHandlers[eventId] = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
            return 0;
        }

    }
}
