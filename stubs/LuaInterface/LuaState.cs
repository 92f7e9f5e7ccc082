// Stand-in for the ulua LuaInterface binding: LuaState, one Lua VM with the standard libraries.
using System;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        public IntPtr L;
        public LuaCSFunction tracebackFunction = LuaStatic.traceback;

        public LuaState()
        {
            // Unlike ulua's LuaState, which builds an ObjectTranslator here, this stub makes none,
            // so FromState gives null for this state until one is constructed.
            L = LuaDLL.luaL_newstate();
            if (L == IntPtr.Zero)
            {
                throw new LuaException("luaL_newstate failed");
            }
            LuaDLL.luaL_openlibs(L);
            LuaDLL.lua_pushstdcallcfunction(L, print);
            LuaDLL.lua_setglobal(L, "print");
        }

        // print goes to the engine's log.
        static int print(IntPtr L)
        {
            int n = LuaDLL.lua_gettop(L);
            var sb = new System.Text.StringBuilder();
            LuaDLL.lua_getglobal(L, "tostring");
            for (int i = 1; i <= n; i++)
            {
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_pushvalue(L, i);
                LuaDLL.lua_call(L, 1, 1);
                if (i > 1) sb.Append('\t');
                sb.Append(LuaDLL.lua_tostring(L, -1));
                LuaDLL.lua_pop(L, 1);
            }
            UnityEngine.Debug.Log(sb.ToString());
            return 0;
        }

        public void Dispose()
        {
            if (L != IntPtr.Zero)
            {
                LuaDLL.lua_close(L);
                L = IntPtr.Zero;
            }
        }
    }
}
