// Stand-in for the ulua LuaInterface binding: LuaRgsTableX, a Lua table held by a registry reference.
using System;
using LuaInterface;

public class LuaRgsTableX : IDisposable
{
    readonly IntPtr L;
    int reference;

    // A new, empty table.
    public LuaRgsTableX(IntPtr L)
    {
        this.L = L;
        LuaDLL.lua_newtable(L);
        reference = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
    }

    // The table at idx of L.
    public LuaRgsTableX(IntPtr L, int idx)
    {
        this.L = L;
        LuaDLL.lua_pushvalue(L, idx);
        reference = LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX);
    }

    public void Push()
    {
        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, reference);
    }

    public void Dispose()
    {
        if (reference > 0)
        {
            LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, reference);
            reference = 0;
        }
    }
}
