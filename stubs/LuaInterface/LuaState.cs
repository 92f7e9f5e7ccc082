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
            L = LuaDLL.luaL_newstate();
            if (L == IntPtr.Zero)
            {
                throw new LuaException("luaL_newstate failed");
            }
            LuaDLL.luaL_openlibs(L);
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
