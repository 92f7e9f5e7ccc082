/*
 * Routes Lua log calls to FWDebugUtil at four severities, formatting the first Lua argument with
 * the rest as a .NET composite format string, and times a Lua call under a TinyPerf scope.
 * LogCommon does the shared work: it turns each extra argument into a CLR object via ArgToObject,
 * builds the "[LUA]"-prefixed text in one shared StringBuilder, and picks the sink by log type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace GameMod
{
    /// <summary>
    /// Log模块接口
    /// </summary>
    public static class LuaToLogger
    {
        /// <summary>
        /// Shared by every log call; each use resets Length to 0 before appending, so no text
        /// carries over between messages.
        /// </summary>
        private static StringBuilder sb = new StringBuilder(4000);

        private static void LogCommon(IntPtr L, GM_TOOL.LOG_TYPE t)
        {
            int argCount = LuaInterface.LuaDLL.lua_gettop(L);
            string format;
            if (argCount > 0)
            {
                format = LuaRgsHelper.Get<System.String>(1);
                // A missing or nil format argument becomes an empty string rather than failing.
                if (format == null)
                {
                    format = string.Empty;
                }
            }
            else
            {
                format = string.Empty;
            }
            if (argCount > 1)
            {
                object[] args = new object[argCount - 1];
                for (int i = 2; i <= argCount; i++)
                {
                    // Lua arguments 2..n fill args[0..n-2]; e.g. Log("{0} hp {1}", 5, true) yields
                    // args = {5.0, true} and the text "[LUA]5 hp True".
                    args[i - 2] = ArgToObject(L, i);
                }
                sb.Length = 0;
                sb.Append("[LUA]");
                // Placeholders follow .NET rules: a brace index past the argument count makes
                // AppendFormat throw FormatException.
                sb.AppendFormat(format, args);
            }
            else
            {
                sb.Length = 0;
                sb.Append("[LUA]");
                // With no extra arguments the format is appended literally, so braces in a plain
                // message are never parsed.
                sb.Append(format);
            }
            string text = sb.ToString();
            switch (t)
            {
                case GM_TOOL.LOG_TYPE.Error:
                    FWDebugUtil.LogError(text);
                    break;
                case GM_TOOL.LOG_TYPE.Warning:
                    FWDebugUtil.LogWarning(text);
                    break;
                case GM_TOOL.LOG_TYPE.Note:
                    FWDebugUtil.LogNote(text);
                    break;
                default:
                    // LOG_TYPE.None and any other unlisted value fall back to the plain log.
                    FWDebugUtil.Log(text);
                    break;
            }
        }

        #region ArgToObject
        public static object ArgToObject(IntPtr L, int idx)
        {
            // Numbers come back as double, nil as the text "(nil)", and userdata as its mapped CLR
            // object.
            LuaInterface.LuaTypes type = LuaInterface.LuaDLL.lua_type(L, idx);
            object result = null;
            switch (type)
            {
                case LuaInterface.LuaTypes.LUA_TSTRING:
                    result = LuaInterface.LuaDLL.lua_tostring(L, idx);
                    break;
                case LuaInterface.LuaTypes.LUA_TNUMBER:
                    result = LuaInterface.LuaDLL.lua_tonumber(L, idx);
                    break;
                case LuaInterface.LuaTypes.LUA_TBOOLEAN:
                    result = LuaInterface.LuaDLL.lua_toboolean(L, idx);
                    break;
                case LuaInterface.LuaTypes.LUA_TNIL:
                    result = "(nil)";
                    break;
                case LuaInterface.LuaTypes.LUA_TUSERDATA:
                    result = LuaScriptMgr.GetLuaObject(L, idx);
                    break;
            }
            // Tables, functions and any case that produced null are rendered by calling Lua's
            // global tostring on a copy of the value; the final pop removes that result, so the
            // stack height is as it was on entry.
            if (result == null)
            {
                LuaInterface.LuaDLL.lua_getglobal(L, "tostring");
                LuaInterface.LuaDLL.lua_pushvalue(L, idx);
                LuaInterface.LuaDLL.lua_call(L, 1, 1);
                result = LuaInterface.LuaDLL.lua_tostring(L, -1);
                LuaInterface.LuaDLL.lua_pop(L, 1);
            }
            return result;
        }
        #endregion

        #region C# functions for service
        //log (error)
        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int LogError(IntPtr L)
        {
            LogCommon(L, GM_TOOL.LOG_TYPE.Error);
            return 0;
        }

        //log
        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int Log(IntPtr L)
        {
            LogCommon(L, GM_TOOL.LOG_TYPE.None);
            return 0;
        }

        //log (warning)
        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int LogWarning(IntPtr L)
        {
            LogCommon(L, GM_TOOL.LOG_TYPE.Warning);
            return 0;
        }

        //log (note)
        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int LogNote(IntPtr L)
        {
            LogCommon(L, GM_TOOL.LOG_TYPE.Note);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int LogPerf(IntPtr L)
        {
            string strPerfName = LuaInterface.LuaDLL.lua_tostring(L, 1);
            using (new Waste.TinyPerf(strPerfName, true))
            {
                // Pushes the traceback handler, then copies the value that was on top before it
                // (the last argument) above the handler; CallFunction(0, 0) runs inside the
                // TinyPerf scope, which is disposed when it returns.
                LuaInterface.LuaDLL.lua_pushstdcallcfunction(L, LuaToAddonMgr.mBaseState.tracebackFunction, 0);
                LuaInterface.LuaDLL.lua_pushvalue(L, -2);
                LuaToAddonMgr.CallFunction(0, 0);
            }
            return 0;
        }

        #endregion
    }
}
