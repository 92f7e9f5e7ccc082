/*
 * Registers ScrollSurface with Lua as a class derived from UnityEngine.Component, with a ResetItem
 * method and a GO_index property. Both bindings take the instance from argument 1. When that
 * argument does not resolve to a ScrollSurface, they raise a Lua error.
 */
using System;
using UnityEngine;
using LuaInterface;
using NGUI.ToLua;

namespace NGUI.ToLua
{
    public class LuaToScrollSurface
    {
        const string TypeOfScrollSurface = "ScrollSurface";

        static LuaCSFunction m_Surface_gid;
        static LuaCSFunction m_ResetItemHandle;

        public static void Register(IntPtr L)
        {
            using (var rgsobj = LuaRgsHelper.RgsClass<ScrollSurface, UnityEngine.Component>(TypeOfScrollSurface))
            {
                LuaRgsHelper.ClassType<ScrollSurface>();

                LuaRgsHelper.FunctionX("ResetItem", ResetItem);

                // No setter is passed. Reading GO_index calls get_Surface_gid, which pushes the
                // surface's gid as an int.
                LuaRgsHelper.PropertyX("GO_index", get_Surface_gid, null);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int get_Surface_gid(IntPtr L)
        {
            ScrollSurface obj = LuaRgsHelper.Get<ScrollSurface>(1);

            if (obj == null)
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: ScrollSurface.gid");
                return 0;
            }

            LuaRgsHelper.Put<int>(obj.gid);

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int ResetItem(IntPtr L)
        {
            ScrollSurface obj = LuaRgsHelper.Get<ScrollSurface>(1);

            // ResetItem only acts on a resolved surface, and it pushes nothing, so it reports 0
            // results.
            if (obj != null)
            {
                obj.ResetItem();
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: ScrollSurface.ResetItem");
            }

            return 0;
        }
    }
}
