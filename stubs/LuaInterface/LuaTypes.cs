// Stand-in for the ulua LuaInterface binding: Lua type codes, GC options, pseudo-indices, the C function delegate.
using System;
using System.Runtime.InteropServices;

namespace LuaInterface
{
    public enum LuaTypes
    {
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
    }

    public enum LuaGCOptions
    {
        LUA_GCCOUNT = 3,
        LUA_GCSTEP = 5,
    }

    public class LuaIndexes
    {
        public static int LUA_REGISTRYINDEX = -10000;
        public static int LUA_GLOBALSINDEX = -10002;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr L);

    // Thrown by LuaDLL.luaL_error and LuaDLL.lua_call; a C# function pushed by
    // lua_pushstdcallcfunction turns it (and any other exception) into a Lua error.
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }
}
