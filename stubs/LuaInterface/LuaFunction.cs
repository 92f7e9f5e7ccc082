// Stand-in for the ulua LuaInterface binding: LuaFunction, a Lua function held by a registry reference.
using System;
using System.Collections.Concurrent;

namespace LuaInterface
{
    public class LuaFunction : IDisposable
    {
        // References of functions the GC collected undisposed; released on the Lua thread.
        static readonly ConcurrentQueue<(IntPtr, int)> s_Dropped = new ConcurrentQueue<(IntPtr, int)>();

        public readonly IntPtr L;
        int reference;

        // Holds the function at idx of L.
        public LuaFunction(IntPtr L, int idx)
        {
            this.L = L;
            (IntPtr, int) d;
            while (s_Dropped.TryDequeue(out d))
            {
                if (d.Item1 == L) LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, d.Item2);
            }
            LuaDLL.lua_pushvalue(L, idx);
            reference = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
        }

        ~LuaFunction()
        {
            if (reference > 0) s_Dropped.Enqueue((L, reference));
        }

        public void push()
        {
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, reference);
        }

        // Pushes the traceback handler and the function; the caller pushes the arguments.
        public int BeginPCall()
        {
            int oldTop = LuaDLL.lua_gettop(L);
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.traceback);
            push();
            return oldTop;
        }

        public bool PCall(int oldTop, int nArgs)
        {
            if (LuaDLL.lua_pcall(L, nArgs, LuaDLL.LUA_MULTRET, oldTop + 1) == 0)
            {
                return true;
            }
            Debugger.LogError(LuaDLL.lua_tostring(L, -1));
            return false;
        }

        public void EndPCall(int oldTop)
        {
            LuaDLL.lua_settop(L, oldTop);
        }

        public void Dispose()
        {
            if (reference > 0)
            {
                LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, reference);
                reference = 0;
            }
            GC.SuppressFinalize(this);
        }
    }
}
