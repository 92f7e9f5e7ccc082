// Stand-in for the ulua binding's LuaScriptMgr (global namespace): value marshalling helpers.
// Vector2/Vector3 are Lua tables with x, y, z fields, Color one with r, g, b, a.
using System;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Unlike ulua's LuaScriptMgr, this stub is a static class. The ulua class has instances that build
/// and own the LuaState, while this stub only has static marshalling helpers.
/// </summary>
public static class LuaScriptMgr
{
    public static void PushTraceBack(IntPtr L)
    {
        LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.traceback);
    }

    // The C# object behind a userdata, or null.
    public static object GetLuaObject(IntPtr L, int idx)
    {
        var translator = ObjectTranslator.FromState(L);
        return translator != null ? translator.getRawNetObject(L, idx) : null;
    }

    static void Field(IntPtr L, string k, float v)
    {
        LuaDLL.lua_pushnumber(L, v);
        LuaDLL.lua_setfield(L, -2, k);
    }

    static float Field(IntPtr L, int idx, string k)
    {
        LuaDLL.lua_getfield(L, idx, k);
        float v = (float)LuaDLL.lua_tonumber(L, -1);
        LuaDLL.lua_pop(L, 1);
        return v;
    }

    public static void Push(IntPtr L, Vector3 v)
    {
        LuaDLL.lua_createtable(L, 0, 3);
        Field(L, "x", v.x);
        Field(L, "y", v.y);
        Field(L, "z", v.z);
    }

    public static void Push(IntPtr L, Vector2 v)
    {
        LuaDLL.lua_createtable(L, 0, 2);
        Field(L, "x", v.x);
        Field(L, "y", v.y);
    }

    public static Vector3 GetVector3(IntPtr L, int idx)
    {
        idx = Abs(L, idx);
        return new Vector3(Field(L, idx, "x"), Field(L, idx, "y"), Field(L, idx, "z"));
    }

    public static Color GetColor(IntPtr L, int idx)
    {
        idx = Abs(L, idx);
        LuaDLL.lua_getfield(L, idx, "a");
        bool hasAlpha = !LuaDLL.lua_isnil(L, -1);
        LuaDLL.lua_pop(L, 1);
        return new Color(Field(L, idx, "r"), Field(L, idx, "g"), Field(L, idx, "b"), hasAlpha ? Field(L, idx, "a") : 1f);
    }

    static int Abs(IntPtr L, int idx)
    {
        return idx < 0 && idx > LuaIndexes.LUA_REGISTRYINDEX ? LuaDLL.lua_gettop(L) + idx + 1 : idx;
    }

    public static string GetString(IntPtr L, int idx)
    {
        return LuaDLL.lua_tostring(L, idx);
    }

    // Pushes the array as a Lua sequence.
    public static void PushArray(IntPtr L, Array a)
    {
        LuaDLL.lua_createtable(L, a.Length, 0);
        for (int i = 0; i < a.Length; i++)
        {
            PushValue(L, a.GetValue(i));
            LuaDLL.lua_rawseti(L, -2, i + 1);
        }
    }

    static void PushValue(IntPtr L, object o)
    {
        if (o == null) LuaDLL.lua_pushnil(L);
        else if (o is string s) LuaDLL.lua_pushstring(L, s);
        else if (o is bool b) LuaDLL.lua_pushboolean(L, b);
        else if (o is IConvertible) LuaDLL.lua_pushnumber(L, Convert.ToDouble(o));
        else ObjectTranslator.FromState(L).PushObject(L, o);
    }

    // Slot begin + i holds a value of types[i]; nil passes for a reference type.
    public static bool CheckTypes(IntPtr L, int begin, params Type[] types)
    {
        for (int i = 0; i < types.Length; i++)
        {
            if (!CheckType(L, begin + i, types[i]))
            {
                return false;
            }
        }
        return true;
    }

    static bool CheckType(IntPtr L, int idx, Type t)
    {
        switch (LuaDLL.lua_type(L, idx))
        {
            case LuaTypes.LUA_TNONE:
                return false;
            case LuaTypes.LUA_TNIL:
                return !t.IsValueType;
            case LuaTypes.LUA_TNUMBER:
                return t.IsPrimitive && t != typeof(bool) || t == typeof(object);
            case LuaTypes.LUA_TSTRING:
                return t == typeof(string) || t == typeof(object);
            case LuaTypes.LUA_TBOOLEAN:
                return t == typeof(bool) || t == typeof(object);
            case LuaTypes.LUA_TFUNCTION:
                return t == typeof(LuaFunction);
            case LuaTypes.LUA_TTABLE:
                return t == typeof(LuaRgsTableX) || t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Color) || t == typeof(Type);
            case LuaTypes.LUA_TUSERDATA:
                object o = GetLuaObject(L, idx);
                return o != null && t.IsInstanceOfType(o);
        }
        return false;
    }
}
