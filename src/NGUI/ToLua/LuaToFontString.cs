using System;
using LuaInterface;
using UnityEngine;

namespace NGUI.ToLua
{
    /// <summary>
    /// Exposes NGUI's UILabel to Lua under the type name "FontString", with its text; GetFontString
    /// finds the label of a component's object or of one of its children.
    /// </summary>
    public class LuaToFontString
    {
        const string TypeOfFontString = "FontString";

        public static void Register(IntPtr L)
        {
            // UILabel is registered as a kind of Component under the Lua name "FontString".
            using (LuaRgsHelper.RgsClass<UILabel, Component>(TypeOfFontString))
            {
                LuaRgsHelper.ClassType<UILabel>();
                LuaRgsHelper.PropertyX("text", get_text, set_text);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int get_text(IntPtr L)
        {
            UILabel label = LuaRgsHelper.Get<UILabel>(1);
            if (label == null)
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: FontString.text");
                return 0;
            }
            LuaRgsHelper.Put(label.text);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int set_text(IntPtr L)
        {
            UILabel label = LuaRgsHelper.Get<UILabel>(1);
            if (label == null)
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: FontString.text");
                return 0;
            }
            // The new text is the third argument; the second is not read here.
            label.text = LuaRgsHelper.Get<string>(3);
            return 0;
        }

        /// <summary>
        /// (self[, child index | child path]): the UILabel of that object, or nil.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetFontString(IntPtr L)
        {
            // The first argument must be a Component, otherwise a Lua error is raised.
            if (!LuaRgsHelper.CheckTypes(1, typeof(Component)))
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Component:GetFontString");
                return 0;
            }
            Transform t = LuaRgsHelper.GetTransform(1);
            // A second argument that is neither a number nor a string, nil included, selects the
            // object's own label.
            switch (LuaDLL.lua_type(L, 2))
            {
                case LuaTypes.LUA_TNUMBER:
                    // A fractional index is cut toward zero, so 2.7 gives child 2. An index
                    // outside the children gives nil, not an error.
                    int n = (int)LuaDLL.lua_tonumber(L, 2);
                    t = n >= 0 && n < t.childCount ? t.GetChild(n) : null;
                    break;
                case LuaTypes.LUA_TSTRING:
                    // A path such as "a/b" that names no child gives nil.
                    t = t.Find(LuaDLL.lua_tostring(L, 2));
                    break;
            }
            LuaRgsHelper.Put(t != null ? GCOptimize.X_GetComponent<UILabel>(t.gameObject) : null);
            return 1;
        }
    }
}
