// Stand-in for the ulua LuaInterface binding: ObjectTranslator, C# objects as userdata holding an index into an object table.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LuaInterface
{
    public class ObjectTranslator
    {
        static readonly List<ObjectTranslator> s_Translators = new List<ObjectTranslator>();

        // The metatable (class) names registered for C# types; an object gets the one of its nearest type.
        public static readonly Dictionary<Type, string> metaNames = new Dictionary<Type, string>();

        readonly List<object> objects = new List<object>();
        readonly Stack<int> free = new Stack<int>();
        readonly Dictionary<object, int> indexOf = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        readonly HashSet<string> prepared = new HashSet<string>();

        // The state's registry keeps the translator's number, and a weak table index -> userdata so that
        // an object pushed twice is the same userdata in Lua.
        public ObjectTranslator(IntPtr L)
        {
            LuaDLL.lua_pushinteger(L, s_Translators.Count);
            LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_translator");
            s_Translators.Add(this);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "v");
            LuaDLL.lua_setfield(L, -2, "__mode");
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_udcache");
        }

        public static ObjectTranslator FromState(IntPtr L)
        {
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_translator");
            int i = LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TNUMBER ? (int)LuaDLL.lua_tonumber(L, -1) : -1;
            LuaDLL.lua_pop(L, 1);
            return i >= 0 ? s_Translators[i] : null;
        }

        public void PushObject(IntPtr L, object o)
        {
            string name = "System.Object";
            for (var t = o == null ? null : o.GetType(); t != null; t = t.BaseType)
            {
                if (metaNames.TryGetValue(t, out name)) break;
                name = "System.Object";
            }
            Push(L, o, name);
        }

        // Pushes o as userdata with the metatable registered under metaName (created when missing).
        public void Push(IntPtr L, object o, string metaName)
        {
            if (o == null)
            {
                LuaDLL.lua_pushnil(L);
                return;
            }
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_udcache");
            int index;
            if (indexOf.TryGetValue(o, out index))
            {
                LuaDLL.lua_rawgeti(L, -1, index);
                if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TUSERDATA)
                {
                    LuaDLL.lua_remove(L, -2);
                    return;
                }
                LuaDLL.lua_pop(L, 1);
            }
            else
            {
                index = free.Count > 0 ? free.Pop() : objects.Count;
                if (index == objects.Count) objects.Add(o); else objects[index] = o;
                indexOf[o] = index;
            }
            Marshal.WriteInt32(LuaDLL.lua_newuserdata(L, 4), index);
            LuaDLL.luaL_newmetatable(L, metaName);
            if (prepared.Add(metaName))
            {
                LuaDLL.lua_pushstdcallcfunction(L, Collect);
                LuaDLL.lua_setfield(L, -2, "__gc");
                LuaDLL.lua_pushboolean(L, true);
                LuaDLL.lua_setfield(L, -2, "__cs");
            }
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_rawseti(L, -3, index);
            LuaDLL.lua_remove(L, -2);
        }

        int IndexAt(IntPtr L, int idx)
        {
            if (LuaDLL.lua_type(L, idx) != LuaTypes.LUA_TUSERDATA || LuaDLL.lua_getmetatable(L, idx) == 0)
            {
                return -1;
            }
            LuaDLL.lua_getfield(L, -1, "__cs");
            bool ours = LuaDLL.lua_toboolean(L, -1);
            LuaDLL.lua_pop(L, 2);
            return ours ? Marshal.ReadInt32(LuaDLL.lua_touserdata(L, idx)) : -1;
        }

        // The C# object behind the userdata at idx, or null.
        public object getRawNetObject(IntPtr L, int idx)
        {
            int i = IndexAt(L, idx);
            return i >= 0 && i < objects.Count ? objects[i] : null;
        }

        // __gc: the object is let go unless it was pushed again since (a new userdata then holds the index).
        int Collect(IntPtr L)
        {
            int i = IndexAt(L, 1);
            if (i < 0 || i >= objects.Count || objects[i] == null)
            {
                return 0;
            }
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_udcache");
            LuaDLL.lua_rawgeti(L, -1, i);
            bool pushedAgain = LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TUSERDATA && !LuaDLL.lua_rawequal(L, 1, -1);
            LuaDLL.lua_pop(L, 2);
            if (!pushedAgain)
            {
                indexOf.Remove(objects[i]);
                objects[i] = null;
                free.Push(i);
            }
            return 0;
        }
    }
}
