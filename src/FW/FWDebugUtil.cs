global using FWDebugUtil = FW.FWDebugUtil;
using System;
using UnityEngine;

namespace FW
{
    /// <summary>
    /// The game's logger. A message without arguments is logged as it is, so text holding
    /// braces (Lua output) is never run through string.Format.
    /// </summary>
    public static class FWDebugUtil
    {
        static string Format(string fmt, object[] args)
        {
            return args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
        }

        public static void Log(string fmt, params object[] args)
        {
            Debug.Log(Format(fmt, args));
        }

        public static void LogNote(string fmt, params object[] args)
        {
            Debug.Log(Format(fmt, args));
        }

        public static void LogWarning(string fmt, params object[] args)
        {
            Debug.LogWarning(Format(fmt, args));
        }

        public static void LogError(string fmt, params object[] args)
        {
            Debug.LogError(Format(fmt, args));
        }

        public static void Exception(Exception e)
        {
            Debug.LogException(e);
        }
    }
}
