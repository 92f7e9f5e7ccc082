// Stand-in for the ulua LuaInterface binding: LuaDLL, the Lua 5.1 C API over Debian's liblua5.1.so.0 and lua-cjson.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public static unsafe partial class LuaDLL
    {
        const string LUADLL = "liblua5.1.so.0";
        const string CJSONDLL = "liblua5.1-cjson.so.0";
        const int RTLD_NOW = 2;
        const int RTLD_GLOBAL = 0x100;

        public const int LUA_MULTRET = -1;

        static IntPtr luaHandle;

        // cjson does not link liblua; it takes the lua_* symbols from the global scope.
        static LuaDLL()
        {
            try
            {
                luaHandle = dlopen(LUADLL, RTLD_NOW | RTLD_GLOBAL);
            }
            catch (Exception)
            {
                luaHandle = IntPtr.Zero;
            }
        }

        [LibraryImport("libc.so.6", StringMarshalling = StringMarshalling.Utf8)]
        private static partial IntPtr dlopen(string file, int mode);

        // ---- stack ----
        [LibraryImport(LUADLL)] public static partial int lua_gettop(IntPtr L);
        [LibraryImport(LUADLL)] public static partial void lua_settop(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_pushvalue(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_insert(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_replace(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_remove(IntPtr L, int idx);

        public static void lua_pop(IntPtr L, int n)
        {
            lua_settop(L, -n - 1);
        }

        // ---- access ----
        [LibraryImport(LUADLL, EntryPoint = "lua_type")] private static partial int lua_type_native(IntPtr L, int idx);
        [LibraryImport(LUADLL)] private static partial IntPtr lua_tolstring(IntPtr L, int idx, out nuint len);
        [LibraryImport(LUADLL)] public static partial double lua_tonumber(IntPtr L, int idx);
        [LibraryImport(LUADLL, EntryPoint = "lua_toboolean")] private static partial int lua_toboolean_native(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial IntPtr lua_touserdata(IntPtr L, int idx);
        [LibraryImport(LUADLL, EntryPoint = "lua_isstring")] private static partial int lua_isstring_native(IntPtr L, int idx);
        [LibraryImport(LUADLL, EntryPoint = "lua_rawequal")] private static partial int lua_rawequal_native(IntPtr L, int a, int b);

        public static LuaTypes lua_type(IntPtr L, int idx)
        {
            return (LuaTypes)lua_type_native(L, idx);
        }

        public static string lua_tostring(IntPtr L, int idx)
        {
            nuint len;
            IntPtr p = lua_tolstring(L, idx, out len);
            if (p == IntPtr.Zero)
            {
                return null;
            }
            return Encoding.UTF8.GetString((byte*)p, (int)len);
        }

        public static bool lua_toboolean(IntPtr L, int idx)
        {
            return lua_toboolean_native(L, idx) != 0;
        }

        public static bool lua_isnil(IntPtr L, int idx)
        {
            return lua_type_native(L, idx) == (int)LuaTypes.LUA_TNIL;
        }

        public static bool lua_isstring(IntPtr L, int idx)
        {
            return lua_isstring_native(L, idx) != 0;
        }

        public static int lua_istable(IntPtr L, int idx)
        {
            return lua_type_native(L, idx) == (int)LuaTypes.LUA_TTABLE ? 1 : 0;
        }

        public static bool lua_rawequal(IntPtr L, int a, int b)
        {
            return lua_rawequal_native(L, a, b) != 0;
        }

        // ---- push ----
        [LibraryImport(LUADLL)] public static partial void lua_pushnil(IntPtr L);
        [LibraryImport(LUADLL)] public static partial void lua_pushnumber(IntPtr L, double n);
        [LibraryImport(LUADLL)] public static partial void lua_pushinteger(IntPtr L, long n);
        [LibraryImport(LUADLL, EntryPoint = "lua_pushlstring")] private static partial void lua_pushlstring_native(IntPtr L, byte* s, nuint len);
        [LibraryImport(LUADLL, EntryPoint = "lua_pushboolean")] private static partial void lua_pushboolean_native(IntPtr L, int b);
        [LibraryImport(LUADLL, EntryPoint = "lua_pushcclosure")] private static partial void lua_pushcclosure_native(IntPtr L, IntPtr fn, int n);

        public static void lua_pushboolean(IntPtr L, bool b)
        {
            lua_pushboolean_native(L, b ? 1 : 0);
        }

        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            int max = Encoding.UTF8.GetMaxByteCount(s.Length);
            if (max <= 1024)
            {
                byte* buf = stackalloc byte[max];
                int n;
                fixed (char* c = s)
                {
                    n = Encoding.UTF8.GetBytes(c, s.Length, buf, max);
                }
                // The full byte length is pushed, so a string with '\0' inside stays whole; native
                // lua_pushstring stops at the first '\0'.
                lua_pushlstring_native(L, buf, (nuint)n);
            }
            else
            {
                byte[] arr = ArrayPool<byte>.Shared.Rent(Encoding.UTF8.GetByteCount(s));
                int n = Encoding.UTF8.GetBytes(s, 0, s.Length, arr, 0);
                fixed (byte* p = arr)
                {
                    lua_pushlstring_native(L, p, (nuint)n);
                }
                ArrayPool<byte>.Shared.Return(arr);
            }
        }

        public static void lua_pushlstring(IntPtr L, byte[] buf, int len)
        {
            if (len < 0 || len > (buf == null ? 0 : buf.Length))
            {
                throw new ArgumentOutOfRangeException(nameof(len));
            }
            fixed (byte* p = buf)
            {
                lua_pushlstring_native(L, p, (nuint)len);
            }
        }

        // ---- tables, metatables, environments ----
        [LibraryImport(LUADLL)] public static partial void lua_createtable(IntPtr L, int narr, int nrec);
        [LibraryImport(LUADLL)] public static partial void lua_settable(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_rawget(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_rawset(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial void lua_rawgeti(IntPtr L, int idx, int n);
        [LibraryImport(LUADLL)] public static partial void lua_rawseti(IntPtr L, int idx, int n);
        [LibraryImport(LUADLL, StringMarshalling = StringMarshalling.Utf8)] public static partial void lua_getfield(IntPtr L, int idx, string k);
        [LibraryImport(LUADLL, StringMarshalling = StringMarshalling.Utf8)] public static partial void lua_setfield(IntPtr L, int idx, string k);
        [LibraryImport(LUADLL)] public static partial int lua_getmetatable(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial int lua_setmetatable(IntPtr L, int idx);
        [LibraryImport(LUADLL)] public static partial int lua_setfenv(IntPtr L, int idx);
        [LibraryImport(LUADLL, EntryPoint = "lua_newuserdata")] private static partial IntPtr lua_newuserdata_native(IntPtr L, nuint size);
        [LibraryImport(LUADLL)] public static partial int lua_gc(IntPtr L, LuaGCOptions what, int data);

        public static void lua_newtable(IntPtr L)
        {
            lua_createtable(L, 0, 0);
        }

        public static void lua_getglobal(IntPtr L, string name)
        {
            lua_getfield(L, LuaIndexes.LUA_GLOBALSINDEX, name);
        }

        public static void lua_setglobal(IntPtr L, string name)
        {
            lua_setfield(L, LuaIndexes.LUA_GLOBALSINDEX, name);
        }

        public static IntPtr lua_newuserdata(IntPtr L, int size)
        {
            return lua_newuserdata_native(L, (nuint)size);
        }

        // ---- auxiliary library, state ----
        [LibraryImport(LUADLL)] public static partial int luaL_ref(IntPtr L, int t);
        [LibraryImport(LUADLL)] public static partial void luaL_unref(IntPtr L, int t, int r);
        [LibraryImport(LUADLL, EntryPoint = "luaL_loadbuffer", StringMarshalling = StringMarshalling.Utf8)] private static partial int luaL_loadbuffer_native(IntPtr L, byte* buff, nuint size, string name);
        [LibraryImport(LUADLL, StringMarshalling = StringMarshalling.Utf8)] public static partial int luaL_newmetatable(IntPtr L, string name);
        [LibraryImport(LUADLL)] public static partial IntPtr luaL_newstate();
        [LibraryImport(LUADLL)] public static partial void luaL_openlibs(IntPtr L);
        [LibraryImport(LUADLL)] public static partial void lua_close(IntPtr L);
        [LibraryImport(LUADLL)] public static partial int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [LibraryImport(CJSONDLL)] public static partial int luaopen_cjson(IntPtr L);
        [LibraryImport(CJSONDLL)] public static partial int luaopen_cjson_safe(IntPtr L);

        public static int luaL_loadbuffer(IntPtr L, byte[] buff, int size, string chunkName)
        {
            if (size < 0 || size > (buff == null ? 0 : buff.Length))
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            fixed (byte* p = buff)
            {
                return luaL_loadbuffer_native(L, p, (nuint)size, chunkName);
            }
        }

        public static int luaL_loadstring(IntPtr L, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            return luaL_loadbuffer(L, bytes, bytes.Length, s);
        }

        // Native lua_call would longjmp across managed frames on error; this one throws instead.
        public static void lua_call(IntPtr L, int nargs, int nresults)
        {
            if (lua_pcall(L, nargs, nresults, 0) != 0)
            {
                string msg = lua_tostring(L, -1) ?? "(error object is a " + lua_type(L, -1).ToString().Substring(5).ToLowerInvariant() + " value)";
                lua_pop(L, 1);
                throw new LuaException(msg);
            }
        }

        // Like the native one for the caller: the C# code after it does not run and the Lua caller
        // gets an error with the message (prefixed with the caller's position). It throws; the wrapper
        // made by lua_pushstdcallcfunction raises the Lua error.
        public static int luaL_error(IntPtr L, string message)
        {
            throw new LuaException(Where(L) + message);
        }

        // ---- debug info (for luaL_where and the traceback level) ----
        [StructLayout(LayoutKind.Sequential)]
        struct lua_Debug
        {
            public int eventCode;
            public IntPtr name, namewhat, what, source;
            public int currentline, nups, linedefined, lastlinedefined;
            public fixed byte short_src[60];
            public int i_ci;
        }

        [LibraryImport(LUADLL)] private static partial int lua_getstack(IntPtr L, int level, lua_Debug* ar);
        [LibraryImport(LUADLL, StringMarshalling = StringMarshalling.Utf8)] private static partial int lua_getinfo(IntPtr L, string what, lua_Debug* ar);

        const string WrapChunkName = "=cs_wrap";

        // True when stack level `level` is the Lua closure that lua_pushstdcallcfunction puts around a C# function.
        internal static bool IsWrapperFrame(IntPtr L, int level)
        {
            lua_Debug ar;
            if (lua_getstack(L, level, &ar) == 0 || lua_getinfo(L, "S", &ar) == 0 || ar.source == IntPtr.Zero)
            {
                return false;
            }
            return Marshal.PtrToStringUTF8(ar.source) == WrapChunkName;
        }

        // luaL_where(L, 1) as seen by the Lua code that called the C# function.
        static string Where(IntPtr L)
        {
            int level = IsWrapperFrame(L, 1) ? 2 : 1;
            lua_Debug ar;
            if (lua_getstack(L, level, &ar) != 0 && lua_getinfo(L, "Sl", &ar) != 0 && ar.currentline > 0)
            {
                return Marshal.PtrToStringUTF8((IntPtr)ar.short_src) + ":" + ar.currentline + ": ";
            }
            return "";
        }

        // ---- C# functions as Lua functions ----
        const string WrapChunk =
            "local S = {}\n" +
            "local error, select = error, select\n" +
            "local function chk(...)\n" +
            "    if (...) == S then error((select(2, ...)), 0) end\n" +
            "    return ...\n" +
            "end\n" +
            "return S, function(f) return function(...) return chk(f(...)) end end\n";

        sealed class Thunk
        {
            readonly LuaCSFunction fn;
            readonly LuaCSFunction call;
            public readonly IntPtr ptr;

            public Thunk(LuaCSFunction fn)
            {
                this.fn = fn;
                call = Invoke;
                ptr = Marshal.GetFunctionPointerForDelegate(call);
            }

            int Invoke(IntPtr L)
            {
                try
                {
                    return fn(L);
                }
                catch (Exception e)
                {
                    return RaiseFromCS(L, e);
                }
            }
        }

        // Hashes by method and target (delegates of static methods all share one default hash).
        sealed class FnComparer : IEqualityComparer<LuaCSFunction>
        {
            public bool Equals(LuaCSFunction a, LuaCSFunction b)
            {
                return a == b;
            }

            public int GetHashCode(LuaCSFunction f)
            {
                return f.Method.GetHashCode() ^ (f.Target == null ? 0 : RuntimeHelpers.GetHashCode(f.Target));
            }
        }

        static readonly Dictionary<LuaCSFunction, Thunk> thunks = new Dictionary<LuaCSFunction, Thunk>(new FnComparer());

        static int RaiseFromCS(IntPtr L, Exception e)
        {
            string msg = e.Message ?? e.GetType().Name;
            lua_settop(L, 0);
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_wrap_S");
            lua_pushstring(L, msg);
            return 2;
        }

        // Leaves the wrapper factory of this Lua state on the top of the stack, making it on first use.
        static void PushWrapFactory(IntPtr L)
        {
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_wrap");
            if (lua_type_native(L, -1) == (int)LuaTypes.LUA_TFUNCTION)
            {
                return;
            }
            lua_pop(L, 1);
            byte[] chunk = Encoding.UTF8.GetBytes(WrapChunk);
            if (luaL_loadbuffer(L, chunk, chunk.Length, WrapChunkName) != 0)
            {
                string err = lua_tostring(L, -1);
                lua_pop(L, 1);
                throw new LuaException(err);
            }
            lua_call(L, 0, 2);
            lua_pushvalue(L, -1);
            lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_wrap");
            lua_insert(L, -2);
            lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "cs_wrap_S");
        }

        static Thunk GetThunk(LuaCSFunction fn)
        {
            if (fn == null)
            {
                throw new ArgumentNullException(nameof(fn));
            }
            lock (thunks)
            {
                Thunk t;
                if (!thunks.TryGetValue(fn, out t))
                {
                    t = new Thunk(fn);
                    thunks.Add(fn, t);
                }
                return t;
            }
        }

        // Pushes fn (with the top n values as upvalues of its C closure) as a Lua function that turns
        // a C# exception into a Lua error. The delegate is kept alive for the life of the process.
        public static void lua_pushstdcallcfunction(IntPtr L, LuaCSFunction fn, int n = 0)
        {
            Thunk t = GetThunk(fn);
            lua_pushcclosure_native(L, t.ptr, n);
            PushWrapFactory(L);
            lua_insert(L, -2);
            // Unlike ulua, which pushes the C function itself, this leaves a Lua closure around
            // it. So lua_iscfunction and debug.getinfo do not see a C function, and the n upvalues
            // belong to the inner closure.
            lua_call(L, 1, 1);
        }
    }

    static class LuaDLLLoader
    {
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Init()
        {
            RuntimeHelpers.RunClassConstructor(typeof(LuaDLL).TypeHandle);
        }
#pragma warning restore CA2255
    }
}
