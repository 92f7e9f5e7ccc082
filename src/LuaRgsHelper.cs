using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Registers C# classes and modules into the main Lua state, and moves values between its stack
/// and C#. Every member works on LuaToAddonMgr.m_L: a registered function is called with that
/// stack, its arguments in slots 1.. (for a class method or property, slot 1 is self).
/// </summary>
public static class LuaRgsHelper
{
    static IntPtr L { get { return LuaToAddonMgr.m_L; } }

    static readonly Dictionary<string, Type> s_ClassTypes = new Dictionary<string, Type>();
    static string s_OpenClass;

    // A class table is the metatable of the class's userdata and the global of the class's name.
    // Reading a key looks it up in the class and its bases: a method is returned, a property
    // { getter, setter } is read with getter(self, key); writing calls setter(self, key, value).
    const string ClassDispatch = @"
local rawget, type, error, tostring = rawget, type, error, tostring
return function(mt)
    mt.__index = function(self, k)
        local m = mt
        repeat
            local v = rawget(m, k)
            if v ~= nil then
                if type(v) == 'table' then return v[1](self, k) end
                return v
            end
            m = rawget(m, '__base')
        until m == nil
        return nil
    end
    mt.__newindex = function(self, k, value)
        local m = mt
        repeat
            local v = rawget(m, k)
            if type(v) == 'table' then
                if v[2] == nil then error('property ' .. tostring(k) .. ' is read-only', 2) end
                v[2](self, k, value)
                return
            end
            m = rawget(m, '__base')
        until m == nil
        error('no property ' .. tostring(k) .. ' in ' .. tostring(rawget(mt, '__name')), 2)
    end
end";

    public class RgsObject : IDisposable
    {
        public void Dispose()
        {
            s_OpenClass = null;
            LuaDLL.lua_pop(L, 1);
        }
    }

    public class RgsModule : IDisposable
    {
        public void Dispose()
        {
            LuaDLL.lua_pop(L, 1);
        }
    }

    static string ClassName(Type t)
    {
        string name;
        return ObjectTranslator.metaNames.TryGetValue(t, out name) ? name : t.FullName;
    }

    // Leaves the table at the dotted global path on the stack, made where missing.
    static void FindTable(string dotted)
    {
        LuaDLL.lua_pushvalue(L, LuaIndexes.LUA_GLOBALSINDEX);
        foreach (var part in dotted.Split('.'))
        {
            LuaDLL.lua_getfield(L, -1, part);
            if (LuaDLL.lua_type(L, -1) != LuaTypes.LUA_TTABLE)
            {
                LuaDLL.lua_pop(L, 1);
                LuaDLL.lua_newtable(L);
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_setfield(L, -3, part);
            }
            LuaDLL.lua_remove(L, -2);
        }
    }

    // Opens the class of T; its members go in until the scope is disposed. TBase is the parent
    // class (object for none); a base not registered yet is made under its type's full name.
    public static RgsObject RgsClass<T, TBase>(string name)
    {
        ObjectTranslator.metaNames[typeof(T)] = name;
        s_OpenClass = name;
        LuaDLL.luaL_newmetatable(L, name);
        LuaDLL.lua_getfield(L, -1, "__name");
        bool created = LuaDLL.lua_isnil(L, -1);
        LuaDLL.lua_pop(L, 1);
        if (created)
        {
            LuaDLL.lua_pushstring(L, name);
            LuaDLL.lua_setfield(L, -2, "__name");
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_class");
            if (LuaDLL.lua_isnil(L, -1))
            {
                LuaDLL.lua_pop(L, 1);
                LuaDLL.luaL_loadstring(L, ClassDispatch);
                LuaDLL.lua_call(L, 0, 1);
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_class");
            }
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_call(L, 1, 0);
            // The class table is also the global of its name.
            int dot = name.LastIndexOf('.');
            if (dot < 0)
            {
                LuaDLL.lua_pushvalue(L, -1);
                LuaDLL.lua_setglobal(L, name);
            }
            else
            {
                FindTable(name.Substring(0, dot));
                LuaDLL.lua_pushvalue(L, -2);
                LuaDLL.lua_setfield(L, -2, name.Substring(dot + 1));
                LuaDLL.lua_pop(L, 1);
            }
        }
        if (typeof(TBase) != typeof(object))
        {
            LuaDLL.luaL_newmetatable(L, ClassName(typeof(TBase)));
            LuaDLL.lua_setfield(L, -2, "__base");
        }
        return new RgsObject();
    }

    // Opens the module table at the dotted global path (found or made); functions go in until
    // the scope is disposed.
    public static RgsModule RgsM(string name)
    {
        FindTable(name);
        return new RgsModule();
    }

    // The open class can be named from Lua as a type: its class table stands for typeof(T).
    public static void ClassType<T>()
    {
        s_ClassTypes[s_OpenClass] = typeof(T);
    }

    // name = fn in the open class or module. A metamethod name makes a module its own metatable.
    public static void FunctionX(string name, LuaCSFunction fn)
    {
        LuaDLL.lua_pushstring(L, name);
        LuaDLL.lua_pushstdcallcfunction(L, fn);
        LuaDLL.lua_rawset(L, -3);
        if (s_OpenClass == null && name.StartsWith("__"))
        {
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setmetatable(L, -2);
        }
    }

    // A property of the open class: getter(self, key), setter(self, key, value); null setter: read-only.
    public static void PropertyX(string name, LuaCSFunction getter, LuaCSFunction setter)
    {
        LuaDLL.lua_pushstring(L, name);
        LuaDLL.lua_createtable(L, 2, 0);
        LuaDLL.lua_pushstdcallcfunction(L, getter);
        LuaDLL.lua_rawseti(L, -2, 1);
        if (setter != null)
        {
            LuaDLL.lua_pushstdcallcfunction(L, setter);
            LuaDLL.lua_rawseti(L, -2, 2);
        }
        LuaDLL.lua_rawset(L, -3);
    }

    // Slot n was given and is not nil.
    public static bool IsArg(int n)
    {
        return n <= LuaDLL.lua_gettop(L) && !LuaDLL.lua_isnil(L, n);
    }

    public static bool IsType<T>(int n)
    {
        return IsType(n, typeof(T));
    }

    public static bool IsType(int n, Type t)
    {
        return IsArg(n) && LuaScriptMgr.CheckTypes(L, n, t);
    }

    public static bool CheckTypes(int begin, params Type[] types)
    {
        return LuaScriptMgr.CheckTypes(L, begin, types);
    }

    public static void luaL_argcheck(IntPtr L, int n, string usage)
    {
        if (LuaDLL.lua_gettop(L) < n)
        {
            LuaDLL.luaL_error(L, usage);
        }
    }

    // The object behind the userdata in slot n; null for anything else and for a destroyed Unity object.
    static object ToObject(int n)
    {
        object o = LuaToAddonMgr.mTranslator.getRawNetObject(L, n);
        var uo = o as UnityEngine.Object;
        return (object)uo != null && !uo ? null : o;
    }

    public static T Get<T>(int n)
    {
        object v = Get(n, typeof(T));
        return v == null ? default(T) : (T)v;
    }

    static object Get(int n, Type t)
    {
        LuaTypes lt = LuaDLL.lua_type(L, n);
        if (t == typeof(string))
            return lt == LuaTypes.LUA_TSTRING || lt == LuaTypes.LUA_TNUMBER ? LuaDLL.lua_tostring(L, n) : null;
        if (t == typeof(bool))
            return LuaDLL.lua_toboolean(L, n);
        if (t.IsPrimitive)
            return Convert.ChangeType(t == typeof(uint) ? (long)LuaDLL.lua_tonumber(L, n) : LuaDLL.lua_tonumber(L, n), t);
        if (t == typeof(LuaFunction))
            return lt == LuaTypes.LUA_TFUNCTION ? new LuaFunction(L, n) : null;
        if (t == typeof(LuaRgsTableX))
            return lt == LuaTypes.LUA_TTABLE ? new LuaRgsTableX(L, n) : null;
        if (t == typeof(Type))
        {
            if (lt != LuaTypes.LUA_TTABLE) return null;
            LuaDLL.lua_getfield(L, n, "__name");
            string name = LuaDLL.lua_tostring(L, -1);
            LuaDLL.lua_pop(L, 1);
            Type ct;
            return name != null && s_ClassTypes.TryGetValue(name, out ct) ? ct : null;
        }
        object o = ToObject(n);
        return t.IsInstanceOfType(o) ? o : null;
    }

    public static GameObject GetGameObject(int n)
    {
        object o = ToObject(n);
        var c = o as Component;
        return c != null ? c.gameObject : o as GameObject;
    }

    public static Transform GetTransform(int n)
    {
        GameObject go = GetGameObject(n);
        return go != null ? go.transform : null;
    }

    // The T in slot n, or the T on the GameObject in slot n (a component gives its GameObject).
    public static T GetComponent<T>(int n) where T : Component
    {
        T c = ToObject(n) as T;
        if (c != null) return c;
        GameObject go = GetGameObject(n);
        return go != null ? go.GetComponent<T>() : null;
    }

    public static void PutNil()
    {
        LuaDLL.lua_pushnil(L);
    }

    public static void Put<T>(T v)
    {
        PutVarObject(v);
    }

    // Pushes one value by its runtime type; null is nil, other objects are userdata of their class.
    public static void PutVarObject(object v)
    {
        if (v == null || (v is UnityEngine.Object uo && !uo)) LuaDLL.lua_pushnil(L);
        else if (v is bool b) LuaDLL.lua_pushboolean(L, b);
        else if (v is string s) LuaDLL.lua_pushstring(L, s);
        else if (v is Enum || v.GetType().IsPrimitive) LuaDLL.lua_pushnumber(L, Convert.ToDouble(v));
        else if (v is Vector3 v3) LuaScriptMgr.Push(L, v3);
        else if (v is Vector2 v2) LuaScriptMgr.Push(L, v2);
        else if (v is LuaRgsTableX tb) tb.Push();
        else if (v is LuaFunction f) f.push();
        else LuaToAddonMgr.mTranslator.PushObject(L, v);
    }

    // Calls a Lua function from C# delegates (NGUI and DOTween callbacks): under pcall with the
    // traceback, results dropped, errors logged. The caller keeps ownership of the function.
    public class DelegateV
    {
        protected readonly LuaFunction func;

        public DelegateV(LuaFunction f) { func = f; }

        protected void Call(params object[] args)
        {
            int top = func.BeginPCall();
            foreach (var a in args) PutVarObject(a);
            func.PCall(top, args.Length);
            func.EndPCall(top);
        }

        public void Invoke() { Call(); }
    }

    public class DelegateV<T1> : DelegateV
    {
        public DelegateV(LuaFunction f) : base(f) { }
        public void Invoke(T1 a) { Call(a); }
        public void InvokeL(T1 a) { Call(a); }
    }

    public class DelegateV<T1, T2> : DelegateV
    {
        public DelegateV(LuaFunction f) : base(f) { }
        public void Invoke(T1 a, T2 b) { Call(a, b); }
        public void InvokeVector2(T1 a, T2 b) { Call(a, b); }
    }

    public static DelegateV MakeDelegateV(LuaFunction f) { return new DelegateV(f); }
    public static DelegateV<T1> MakeDelegateV<T1>(LuaFunction f) { return new DelegateV<T1>(f); }
    public static DelegateV<T1, T2> MakeDelegateV<T1, T2>(LuaFunction f) { return new DelegateV<T1, T2>(f); }
}
