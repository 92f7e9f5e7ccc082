using System;
using System.Collections.Generic;
using System.IO;
using LuaInterface;
using Waste;

public enum E_ADDON
{
    NONE = 0,
    LOADED,
    FAILED,
}

/// <summary>
/// Owns the game's main Lua state and its addons. An addon is a named list of Lua files that
/// run in the addon's own module table (reading globals through to _G); frames bound to the
/// addon call the handlers it defines there (OnLoad, OnEvent, OnScrollChanged).
/// </summary>
public static class LuaToAddonMgr
{
    public class AddonStruct
    {
        public string m_Name;
        public string[] m_Files;
        public int m_Ref_Module = LuaToAddon.LUA_NOREF;
        public E_ADDON m_LoadState;
        public DateTime m_Time;
        public int m_Index;
    }

    public static LuaState mBaseState;
    public static IntPtr m_L;
    public static ObjectTranslator mTranslator;
    public static Dictionary<string, AddonStruct> mAddons = new Dictionary<string, AddonStruct>();
    public static Action<string> AddonLoadedCallback;

    // References to the handler names the frames call.
    public static int m_ref_OnLoad;
    public static int m_ref_OnEvent;
    public static int m_ref_OnScrollChanged;

    static int mLoadIndex;

    public static void Init()
    {
        if (mBaseState != null)
        {
            mBaseState.Dispose();
        }
        mBaseState = new LuaState();
        m_L = mBaseState.L;
        mTranslator = new ObjectTranslator(m_L);
        mAddons.Clear();
        mLoadIndex = 0;
        AddonLoadedCallback = null;
        m_ref_OnLoad = NameRef("OnLoad");
        m_ref_OnEvent = NameRef("OnEvent");
        m_ref_OnScrollChanged = NameRef("OnScrollChanged");
    }

    static int NameRef(string name)
    {
        LuaDLL.lua_pushstring(m_L, name);
        return LuaDLL.luaL_ref(m_L, LuaIndexes.LUA_REGISTRYINDEX);
    }

    public static int GetTickCount()
    {
        return Environment.TickCount;
    }

    // The addon, loaded first if it never was; null for an unknown name.
    public static AddonStruct GetModule(IntPtr L, string name)
    {
        AddonStruct addon = mAddons.TryGetValue(name);
        if (addon != null && addon.m_LoadState == E_ADDON.NONE)
        {
            LoadModuleScript(addon);
        }
        return addon;
    }

    // A script file's text: the downloaded copy wins over the shipped one.
    static string ReadScript(string file)
    {
        string local = AssetBundleUri.m_dir_res + file + ".bytes";
        if (File.Exists(local))
        {
            return File.ReadAllText(local);
        }
        return AssetBundleManager.ABLoadText(file, ".bytes");
    }

    static bool Load(string file)
    {
        string text = ReadScript(file);
        if (text == null)
        {
            FWDebugUtil.LogError("lua file not found: {0}", file);
            return false;
        }
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
        if (LuaDLL.luaL_loadbuffer(m_L, bytes, bytes.Length, file) != 0)
        {
            FWDebugUtil.LogError(LuaDLL.lua_tostring(m_L, -1));
            LuaDLL.lua_pop(m_L, 1);
            return false;
        }
        return true;
    }

    // (Re)runs the addon's files, in order, in its module table.
    public static void LoadModuleScript(AddonStruct addon)
    {
        if (addon.m_Ref_Module < 0)
        {
            LuaDLL.lua_newtable(m_L);
            LuaDLL.lua_newtable(m_L);
            LuaDLL.lua_pushvalue(m_L, LuaIndexes.LUA_GLOBALSINDEX);
            LuaDLL.lua_setfield(m_L, -2, "__index");
            LuaDLL.lua_setmetatable(m_L, -2);
            addon.m_Ref_Module = LuaDLL.luaL_ref(m_L, LuaIndexes.LUA_REGISTRYINDEX);
            addon.m_Index = ++mLoadIndex;
        }
        // Marked before the files run, so that the addon's own code asking for it does not load it again.
        addon.m_LoadState = E_ADDON.LOADED;
        bool ok = true;
        foreach (string file in addon.m_Files)
        {
            if (!Load(file))
            {
                ok = false;
                continue;
            }
            LuaDLL.lua_rawgeti(m_L, LuaIndexes.LUA_REGISTRYINDEX, addon.m_Ref_Module);
            LuaDLL.lua_setfenv(m_L, -2);
            LuaScriptMgr.PushTraceBack(m_L);
            LuaDLL.lua_insert(m_L, -2);
            CallFunction(0, 0);
        }
        addon.m_LoadState = ok ? E_ADDON.LOADED : E_ADDON.FAILED;
        addon.m_Time = DateTime.Now;
        if (AddonLoadedCallback != null)
        {
            AddonLoadedCallback(addon.m_Name);
        }
    }

    // Compiles the Lua file and leaves the chunk on the stack.
    public static bool LoadRawFile(string luaFile)
    {
        return Load(luaFile);
    }

    // Pushes the traceback and module[name of funcRef] when the module has that function.
    public static bool CallCheck(AddonStruct module, int funcRef)
    {
        if (module == null || module.m_Ref_Module < 0)
        {
            return false;
        }
        LuaScriptMgr.PushTraceBack(m_L);
        LuaDLL.lua_rawgeti(m_L, LuaIndexes.LUA_REGISTRYINDEX, module.m_Ref_Module);
        LuaDLL.lua_rawgeti(m_L, LuaIndexes.LUA_REGISTRYINDEX, funcRef);
        LuaDLL.lua_rawget(m_L, -2);
        LuaDLL.lua_remove(m_L, -2);
        if (LuaDLL.lua_type(m_L, -1) != LuaTypes.LUA_TFUNCTION)
        {
            LuaDLL.lua_pop(m_L, 2);
            return false;
        }
        return true;
    }

    // Calls the function under its arguments, with the traceback below it; logs an error, and
    // leaves only the results.
    public static void CallFunction(int nargs, int nresults)
    {
        if (LuaDLL.lua_pcall(m_L, nargs, nresults, -(nargs + 2)) != 0)
        {
            FWDebugUtil.LogError(LuaDLL.lua_tostring(m_L, -1));
            LuaDLL.lua_pop(m_L, 2);
            return;
        }
        LuaDLL.lua_remove(m_L, -(nresults + 1));
    }

    public static void PushObject(object o)
    {
        LuaRgsHelper.PutVarObject(o);
    }

    public class GuardStack : IDisposable
    {
        readonly int top = LuaDLL.lua_gettop(m_L);

        public void Dispose()
        {
            LuaDLL.lua_settop(m_L, top);
        }
    }

    public static GuardStack MakeGuard()
    {
        return new GuardStack();
    }

    // Userdata of the types added here are weak: once the Unity object is destroyed it reads as nil.
    public static class Weak
    {
        public class TypeInfo_Weak
        {
        }

        static readonly List<Type> mWeakTypes = new List<Type>();

        public static void AddTypeInfo<TInfo>(Type baseType) where TInfo : new()
        {
            mWeakTypes.Add(baseType);
        }

        public static object GetObject(int slot)
        {
            object o = mTranslator.getRawNetObject(m_L, slot);
            var uo = o as UnityEngine.Object;
            if ((object)uo != null && !uo && mWeakTypes.Exists(t => t.IsInstanceOfType(uo)))
            {
                return null;
            }
            return o;
        }
    }
}
