/*
 * Exposes NGUI's UIInput to Lua as the class "InputField", derived from Component, with its own
 * text property, label access and enable toggles plus visibility, script, font-string and texture
 * functions borrowed from other binding classes. Every method defined here checks that argument 1
 * is a UIInput and raises a Lua error otherwise.
 */
using System;
using UnityEngine;
using LuaInterface;

namespace NGUI.ToLua
{
    public class LuaToInputField
    {
        const string TypeOfInputField = "InputField";

        public LuaToInputField()
        {
        }

        public static void Register(IntPtr L)
        {
            // FunctionX and PropertyX take no class argument, so they stay inside this using block
            // and run while the RgsClass scope is active.
            using (var rgs = LuaRgsHelper.RgsClass<UIInput, Component>(TypeOfInputField))
            {
                LuaRgsHelper.ClassType<UIInput>();
                LuaRgsHelper.FunctionX("GetTextField", GetTextField);
                LuaRgsHelper.FunctionX("Enable", Enable);
                LuaRgsHelper.FunctionX("Disable", Disable);
                LuaRgsHelper.FunctionX("SetVisible", LuaToScriptObject.SetVisible);
                LuaRgsHelper.FunctionX("SetScript", LuaToScriptObject.SetScript);
                LuaRgsHelper.FunctionX("GetScript", LuaToScriptObject.GetScript);
                LuaRgsHelper.FunctionX("GetFontString", LuaToFontString.GetFontString);
                LuaRgsHelper.FunctionX("GetTexture", LuaToTexture.GetTexture);
                // Lua's text property maps onto UIInput.value.
                LuaRgsHelper.PropertyX("text", get_Text, set_Text);
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int get_Text(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes( 1,typeof(UIInput)))
            {
                UIInput obj = LuaRgsHelper.Get<UIInput>(1);
                LuaRgsHelper.Put(obj.value);
                return 1;
            }
            
            // After the error call a nil is still pushed so the function reports one result on
            // this path too.
            LuaDLL.luaL_error(L, "invalid arguments to method: InputField.text");
            LuaRgsHelper.PutNil();
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int set_Text(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(UIInput)))
            {
                UIInput obj = LuaRgsHelper.Get<UIInput>(1);
                // The new text is read from stack index 3 while index 2 is not used, so the setter
                // expects the value as the third stack entry.
                obj.value = LuaRgsHelper.Get<System.String>(3);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: InputField.text");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int GetTextField(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, typeof(UIInput)))
            {
                UIInput cs = LuaRgsHelper.Get<UIInput>(1);
                LuaRgsHelper.PutVarObject(cs.label);
                return 1;
            }
            
            LuaDLL.luaL_error(L, "invalid arguments to method: InputField:GetTextField");
            LuaRgsHelper.PutNil();
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int Enable(IntPtr L)
        {
            // Argument 1 is checked twice: luaL_argcheck with a usage text, then CheckTypes for
            // the UIInput type.
            LuaRgsHelper.luaL_argcheck(L, 1, "Usage: Enable(\"void\")");
            if (LuaRgsHelper.CheckTypes(1, typeof(UIInput)))
            {
                UIInput cs = LuaRgsHelper.Get<UIInput>(1);
                // Enable and Disable only flip UIInput.interactable; the component itself is not
                // enabled or disabled.
                cs.interactable = true;
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: InputField:Enable");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int Disable(IntPtr L)
        {
            LuaRgsHelper.luaL_argcheck(L, 1, "Usage: Disable(\"void\")");
            if (LuaRgsHelper.CheckTypes(1, typeof(UIInput)))
            {
                UIInput cs = LuaRgsHelper.Get<UIInput>(1);
                cs.interactable = false;
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: InputField:Disable");
            }

            return 0;
        }
    }
}
