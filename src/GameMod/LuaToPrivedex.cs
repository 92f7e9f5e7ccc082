/*
 * Builds a Lua table of fixed values and settings hooks for scripts. Register opens the table
 * named by libPrivedex and adds the metamethods and get/set functions through LuaRgsHelper. It
 * then rawsets each device, screen and app value with the CONST overloads. The index and newindex
 * handlers serve property access by looking the key up raw in the metatable of argument 1; a table
 * entry found there is a pair whose slot 1 is a getter and slot 2 a setter. The get/set functions
 * read or write GameGlobal members directly.
 */
using System;
using LuaInterface;
using UnityEngine;
using Waste;

namespace GameMod
{
	/// <summary>
	/// Exposes the Privedex.CONST Lua table: device, screen and app values are fixed once at
	/// registration, and a few game settings are reachable only through get/set functions.
	/// </summary>
	public class LuaToPrivedex
	{
		private class PrivedexGlobal
		{
		}

		/// <summary>
		/// Name passed to RgsM; Register reads it at call time, so a change only takes effect if
		/// made before Register runs.
		/// </summary>
		public static string libPrivedex = "Privedex.CONST";

		public static void Register(IntPtr L)
		{
			using (LuaRgsHelper.RgsM(LuaToPrivedex.libPrivedex))
			{
				// Property reads and writes dispatch through these two handlers, which expect
				// getter/setter pairs stored in the metatable of the object being indexed.
				LuaRgsHelper.FunctionX("__index", LuaToPrivedex.index);
				LuaRgsHelper.FunctionX("__newindex", LuaToPrivedex.newindex);
				// These functions take their value as argument 1, so Lua calls them with a dot, as
				// in SetFPS(30); colon syntax would put the table at argument 1 instead.
				LuaRgsHelper.FunctionX("GetNoADS", LuaToPrivedex.GetNoADS);
				LuaRgsHelper.FunctionX("SetNoADS", LuaToPrivedex.SetNoADS);
				LuaRgsHelper.FunctionX("GetTestADS", LuaToPrivedex.GetTestADS);
				LuaRgsHelper.FunctionX("SetTestADS", LuaToPrivedex.SetTestADS);
				LuaRgsHelper.FunctionX("SetFPS", LuaToPrivedex.SetFPS);
				LuaRgsHelper.FunctionX("GetFPS", LuaToPrivedex.GetFPS);
				LuaRgsHelper.FunctionX("SetL10nName", LuaToPrivedex.SetL10nName);
				LuaRgsHelper.FunctionX("GetOptIP", LuaToPrivedex.GetOptIP);
				LuaRgsHelper.FunctionX("SetOptIP", LuaToPrivedex.SetOptIP);
				LuaRgsHelper.FunctionX("GetSwitchMusic", LuaToPrivedex.GetSwitchMusic);
				LuaRgsHelper.FunctionX("SetSwitchMusic", LuaToPrivedex.SetSwitchMusic);
				// The trailing slash lets Lua append a file name directly to the path.
				LuaToPrivedex.CONST(L, "dataPath", AssetBundleUri.persistentDataPath + "/");
				LuaToPrivedex.CONST(L, "platform", AssetBundleUri.m_app_platform);
				LuaToPrivedex.CONST(L, "appSign", AssetBundleUri.m_app_sign);
				LuaToPrivedex.CONST(L, "ScreenWidth", Screen.width);
				LuaToPrivedex.CONST(L, "ScreenHeight", Screen.height);
				// Screen.dpi is a float and CONST has only string, int and bool overloads, so the
				// DPI is stored as its string form.
				LuaToPrivedex.CONST(L, "ScreenDpi", Screen.dpi.ToString());
				LuaToPrivedex.CONST(L, "deviceName", SystemInfo.deviceName);
				// Enum values are cast to int for the same reason; Lua sees the numeric value of
				// the enum.
				LuaToPrivedex.CONST(L, "deviceType", (int)SystemInfo.deviceType);
				LuaToPrivedex.CONST(L, "DeviceId", SystemInfo.deviceUniqueIdentifier);
				LuaToPrivedex.CONST(L, "GLID", SystemInfo.graphicsDeviceID);
				LuaToPrivedex.CONST(L, "GLName", SystemInfo.graphicsDeviceName);
				LuaToPrivedex.CONST(L, "GLType", (int)SystemInfo.graphicsDeviceType);
				LuaToPrivedex.CONST(L, "GLVendor", SystemInfo.graphicsDeviceVendor);
				LuaToPrivedex.CONST(L, "GLVendorID", SystemInfo.graphicsDeviceVendorID);
				LuaToPrivedex.CONST(L, "GLVersion", SystemInfo.graphicsDeviceVersion);
				LuaToPrivedex.CONST(L, "GLMemorySize", SystemInfo.graphicsMemorySize);
				LuaToPrivedex.CONST(L, "GLMultiThreaded", SystemInfo.graphicsMultiThreaded);
				LuaToPrivedex.CONST(L, "GLShaderLevel", SystemInfo.graphicsShaderLevel);
				LuaToPrivedex.CONST(L, "maxTextureSize", SystemInfo.maxTextureSize);
				LuaToPrivedex.CONST(L, "SystemSoftware", SystemInfo.operatingSystem);
				LuaToPrivedex.CONST(L, "ProcessorCount", SystemInfo.processorCount);
				LuaToPrivedex.CONST(L, "ProcessorFrequency", SystemInfo.processorFrequency);
				LuaToPrivedex.CONST(L, "ProcessorType", SystemInfo.processorType);
				LuaToPrivedex.CONST(L, "MemorySize", SystemInfo.systemMemorySize);
			}
		}

		/// <summary>
		/// Pushes key then value and rawsets into the slot at -3, which is whatever was on top of
		/// the stack before the call; the raw set skips __newindex, so no property lookup or error
		/// log happens.
		/// </summary>
		private static void CONST(IntPtr L, string name, string v)
		{
			LuaDLL.lua_pushstring(L, name);
			LuaDLL.lua_pushstring(L, v);
			LuaDLL.lua_rawset(L, -3);
		}

		private static void CONST(IntPtr L, string name, int v)
		{
			LuaDLL.lua_pushstring(L, name);
			LuaDLL.lua_pushinteger(L, v);
			LuaDLL.lua_rawset(L, -3);
		}

		private static void CONST(IntPtr L, string name, bool v)
		{
			LuaDLL.lua_pushstring(L, name);
			LuaDLL.lua_pushboolean(L, v);
			LuaDLL.lua_rawset(L, -3);
		}

		/// <summary>
		/// __index handler: Lua passes the indexed object at 1 and the key at 2. Example: obj.size
		/// with metatable entry size = {getter, setter} returns getter(obj); a missing or non-table
		/// entry yields nil.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int index(IntPtr L)
		{
			// Without a metatable nothing can be looked up, so it logs and returns nil rather than
			// raising a Lua error.
			if (LuaDLL.lua_getmetatable(L, 1) == 0)
			{
				FWDebugUtil.LogError("failed get Privedex metatable");
				LuaDLL.lua_pushnil(L);
				return 1;
			}
			LuaDLL.lua_pushvalue(L, 2);
			LuaDLL.lua_rawget(L, -2);
			LuaTypes entryType = LuaDLL.lua_type(L, -1);
			if (entryType == LuaTypes.LUA_TTABLE)
			{
				// Slot 1 of the entry is the getter; it is called with the object alone, and its
				// single result, left on top by lua_call, is the return value.
				LuaDLL.lua_rawgeti(L, -1, 1);
				LuaDLL.lua_pushvalue(L, 1);
				LuaDLL.lua_call(L, 1, 1);
				return 1;
			}
			LuaDLL.lua_pushnil(L);
			return 1;
		}

		/// <summary>
		/// __newindex handler: Lua passes object, key and value at 1, 2 and 3; the value is never
		/// stored in the table itself.
		/// </summary>
		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int newindex(IntPtr L)
		{
			if (LuaDLL.lua_getmetatable(L, 1) == 0)
			{
				FWDebugUtil.LogError("failed get Privedex metatable");
				return 0;
			}
			LuaDLL.lua_pushvalue(L, 2);
			LuaDLL.lua_rawget(L, -2);
			LuaTypes entryType = LuaDLL.lua_type(L, -1);
			if (entryType == LuaTypes.LUA_TTABLE)
			{
				// Slot 2 is the setter, called as setter(object, key, value) with no results, so
				// the setter finds the new value at argument 3.
				LuaDLL.lua_rawgeti(L, -1, 2);
				LuaDLL.lua_pushvalue(L, 1);
				LuaDLL.lua_pushvalue(L, 2);
				LuaDLL.lua_pushvalue(L, 3);
				LuaDLL.lua_call(L, 3, 0);
				return 0;
			}
			// A key absent from the metatable is logged as an unknown name and the write is
			// dropped.
			if (entryType == LuaTypes.LUA_TNIL)
			{
				FWDebugUtil.LogError("bad Privedex property name : {0}", new object[]
				{
					LuaDLL.lua_tostring(L, 2)
				});
				return 0;
			}
			// Any other entry type is refused with a log instead of being overwritten.
			FWDebugUtil.LogError("write to Privedex constant : {0}", new object[]
			{
				LuaDLL.lua_tostring(L, 2)
			});
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int GetFPS(IntPtr L)
		{
			LuaRgsHelper.Put<int>(GameGlobal.FPS);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetFPS(IntPtr L)
		{
			// No range check is made here; the integer is passed to GameGlobal.FPS as given.
			int fps = LuaRgsHelper.Get<int>(1);
			GameGlobal.FPS = fps;
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetL10nName(IntPtr L)
		{
			// With no localization instance the call does nothing and the name argument is not
			// read.
			MBLocalization instance = MBLocalization.instance;
			if (instance == null)
			{
				return 0;
			}
			string name = LuaRgsHelper.Get<string>(1);
			instance.RetryLoad(name);
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int GetNoADS(IntPtr L)
		{
			LuaRgsHelper.Put<int>(GameGlobal.NoADS);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetNoADS(IntPtr L)
		{
			int noADS = LuaRgsHelper.Get<int>(1);
			GameGlobal.NoADS = noADS;
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int GetTestADS(IntPtr L)
		{
			LuaRgsHelper.Put<int>(GameGlobal.TestADS);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetTestADS(IntPtr L)
		{
			int testADS = LuaRgsHelper.Get<int>(1);
			GameGlobal.TestADS = testADS;
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int GetOptIP(IntPtr L)
		{
			LuaRgsHelper.Put<string>(GameGlobal.OptIP);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetOptIP(IntPtr L)
		{
			string optIP = LuaRgsHelper.Get<string>(1);
			GameGlobal.OptIP = optIP;
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int GetSwitchMusic(IntPtr L)
		{
			LuaRgsHelper.Put<int>(GameGlobal.SwitchMusic);
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int SetSwitchMusic(IntPtr L)
		{
			int switchMusic = LuaRgsHelper.Get<int>(1);
			GameGlobal.SwitchMusic = switchMusic;
			return 0;
		}
	}
}
