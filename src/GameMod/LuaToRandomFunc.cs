/*
 * Binds the xd_rand random routines to Lua. Register adds five C functions to the library named by
 * LuaToGameFunc.libName. Each function converts its Lua number arguments with casts, calls the
 * matching xd_rand routine and pushes at most one value.
 */
using System;

namespace GameMod
{
    public class LuaToRandomFunc
    {
        // Puts the functions into Privedex, under their own names.
        public static void Register(System.IntPtr L)
        {
            // All five names are added while the scope returned by RgsM is open; the using block
            // disposes that scope once they are in.
            using (LuaRgsHelper.RgsM(LuaToGameFunc.libName))
            {
                LuaRgsHelper.FunctionX("srand", srand);
                LuaRgsHelper.FunctionX("rand_float_range", rand_float_range);
                LuaRgsHelper.FunctionX("rand_float0", rand_float0);
                LuaRgsHelper.FunctionX("rand_int", rand_int);
                LuaRgsHelper.FunctionX("rand_float", rand_float);
            }
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        private static int srand(System.IntPtr L)
        {
            // The Lua number is cast to UInt32, so any fractional part of the seed is dropped.
            UInt32 seed = (UInt32)LuaInterface.LuaDLL.lua_tonumber(L, 1);
            xd_rand.g_srand(seed);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        private static int rand_float_range(System.IntPtr L)
        {
            float range = (float)LuaInterface.LuaDLL.lua_tonumber(L, 1);
            float ret = xd_rand.g_float_range(range);
            LuaRgsHelper.Put<float>(ret);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        private static int rand_float0(System.IntPtr L)
        {
            float range = (float)LuaInterface.LuaDLL.lua_tonumber(L, 1);
            float ret = xd_rand.g_float0(range);
            LuaRgsHelper.Put<float>(ret);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        private static int rand_int(System.IntPtr L)
        {
            // Both bounds are truncated to int before the call, so rand_int(1.9, 5.2) asks
            // xd_rand.g_rand for (1, 5). Whether the upper bound is inclusive is decided by
            // xd_rand.
            int minVal = (int)LuaInterface.LuaDLL.lua_tonumber(L, 1);
            int maxVal = (int)LuaInterface.LuaDLL.lua_tonumber(L, 2);
            int ret = xd_rand.g_rand(minVal, maxVal);
            LuaRgsHelper.Put<int>(ret);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        private static int rand_float(System.IntPtr L)
        {
            // Both arguments, starting at index 1, must pass the float type check; otherwise a Lua
            // error carrying a usage message is raised.
            if (LuaRgsHelper.CheckTypes(1, typeof(float), typeof(float)))
            {
                float minVal = (float)LuaInterface.LuaDLL.lua_tonumber(L, 1);
                float maxVal = (float)LuaInterface.LuaDLL.lua_tonumber(L, 2);
                float ret = xd_rand.g_rand(minVal, maxVal);
                LuaRgsHelper.Put<float>(ret);
                return 1;
            }
            else
            {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: rand_float(minVal, maxVal)");
                LuaInterface.LuaDLL.lua_pushnil(L);
                return 1;
            }
        }
    }
}
