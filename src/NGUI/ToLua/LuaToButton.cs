/*
 * Registers UIButton as a Lua class named "Button" with Component as its parent. It combines its
 * own handlers with shared ones from LuaToScriptObject, LuaToFontString, LuaToTexture and
 * LuaToGameObject. Each local handler follows the same path: check the argument count, confirm
 * argument 1 is a UIButton, then write one field on it. A wrong first argument raises a Lua error
 * instead.
 */
using System;
using LuaInterface;
using NGUI.ToLua;
using UnityEngine;

namespace NGUI.ToLua
{
	public class LuaToButton
	{
		public const string TypeOfButton = "Button";

		public LuaToButton()
		{
		}

		public static void Register(IntPtr L)
		{
			using (LuaRgsHelper.RgsClass<UIButton, Component>(LuaToButton.TypeOfButton))
			{
				LuaRgsHelper.ClassType<UIButton>();
				LuaRgsHelper.FunctionX("SetNormalTexture", new LuaCSFunction(LuaToButton.SetNormalTexture));
				LuaRgsHelper.FunctionX("SetHighlightTexture", new LuaCSFunction(LuaToButton.SetHighlightTexture));
				LuaRgsHelper.FunctionX("SetPressedTexture", new LuaCSFunction(LuaToButton.SetPressedTexture));
				LuaRgsHelper.FunctionX("SetVisible", new LuaCSFunction(LuaToScriptObject.SetVisible));
				LuaRgsHelper.FunctionX("Enable", new LuaCSFunction(LuaToButton.Enable));
				LuaRgsHelper.FunctionX("Disable", new LuaCSFunction(LuaToButton.Disable));
				LuaRgsHelper.FunctionX("GetFontString", new LuaCSFunction(LuaToFontString.GetFontString));
				LuaRgsHelper.FunctionX("SetScript", new LuaCSFunction(LuaToScriptObject.SetScript));
				LuaRgsHelper.FunctionX("GetScript", new LuaCSFunction(LuaToScriptObject.GetScript));
				LuaRgsHelper.FunctionX("GetTexture", new LuaCSFunction(LuaToTexture.GetTexture));
				LuaRgsHelper.FunctionX("GetLazyTexture", new LuaCSFunction(LuaToGameObject.GetNGUILazyTexture));
				// GO_index is served by the gameId handlers, so the Lua name and the handler name
				// differ.
				LuaRgsHelper.PropertyX("GO_index", new LuaCSFunction(LuaToGameObject.get_GO_gameId), new LuaCSFunction(LuaToGameObject.set_GO_gameId));
				LuaRgsHelper.PropertyX("GO_depth", new LuaCSFunction(LuaToGameObject.get_GO_depth), new LuaCSFunction(LuaToGameObject.set_GO_depth));
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetNormalTexture(IntPtr L)
		{
			// Count 2 covers the button itself, passed as argument 1 by colon syntax, plus the
			// sprite name; btn:SetNormalTexture("icon") gives the button at 1 and "icon" at 2.
			LuaRgsHelper.luaL_argcheck(L, 2, "Usage: SetNormalTexture(\"path\")");
			if (LuaScriptMgr.CheckTypes(L, 1, typeof(UIButton)))
			{
				UIButton button = LuaRgsHelper.Get<UIButton>(1);
				string normalSprite = LuaRgsHelper.Get<string>(2);
				// The string is stored as a sprite name on the button, not loaded as a texture.
				button.normalSprite = normalSprite;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: Button:SetNormalTexture");
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetHighlightTexture(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 2, "Usage: SetHighlightTexture(\"path\")");
			if (LuaRgsHelper.IsType(1, typeof(UIButton)))
			{
				UIButton button = LuaRgsHelper.Get<UIButton>(1);
				string hoverSprite = LuaRgsHelper.Get<string>(2);
				// The Lua name Highlight maps to the button's hoverSprite field.
				button.hoverSprite = hoverSprite;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: Button:SetHighlightTexture");
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetPressedTexture(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 2, "Usage: SetPressedTexture(\"path\")");
			if (LuaRgsHelper.IsType(1, typeof(UIButton)))
			{
				UIButton button = LuaRgsHelper.Get<UIButton>(1);
				string pressedSprite = LuaRgsHelper.Get<string>(2);
				// Same pattern for the pressed state, written to pressedSprite.
				button.pressedSprite = pressedSprite;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: Button:SetPressedTexture");
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int Enable(IntPtr L)
		{
			// A count of 1 is just the button, so Enable takes no other arguments.
			LuaRgsHelper.luaL_argcheck(L, 1, "Usage: Enable(\"void\")");
			if (LuaRgsHelper.IsType(1, typeof(UIButton)))
			{
				UIButton button = LuaRgsHelper.Get<UIButton>(1);
				// Only the flag is written here; any visual or input change that follows is left
				// to UIButton.
				button.isEnabled = true;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: Button:Enable");
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int Disable(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 1, "Usage: Disable(\"void\")");
			if (LuaRgsHelper.IsType(1, typeof(UIButton)))
			{
				UIButton button = LuaRgsHelper.Get<UIButton>(1);
				// Disable mirrors Enable, writing false.
				button.isEnabled = false;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: Button:Disable");
			}
			return 0;
		}
	}
}
