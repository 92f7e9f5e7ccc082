/*
 * Loads a text file through AssetBundleManager, parses it with LuaRgsXCode and registers the
 * result into the Lua table passed in, returning true to Lua on success and false otherwise.
 */
using System;
using UnityEngine;
using LuaInterface;
using Waste;

namespace GameMod
{
    public static class LuaToXCode
    {
        #region C# functions for service
        [MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int LoadXCode(IntPtr L)
        {
            LuaRgsTableX folder = LuaRgsHelper.Get<LuaRgsTableX>(1);
            System.String xcFile = LuaRgsHelper.Get<System.String>(2);
            if (folder == null || xcFile == null)
            {
                LuaRgsHelper.Put(false);
                return 1;
            }

            // A null text result returns false before any parsing or registration.
            string lines = AssetBundleManager.ABLoadText(xcFile, ".txt");
            if (lines == null)
            {
                LuaRgsHelper.Put(false);
                return 1;
            }

            LuaRgsXCode analyzer = new LuaRgsXCode();
            analyzer.Parse(lines);
            analyzer.Register(folder);

            LuaRgsHelper.Put(true);
            return 1;
        }
        #endregion
    }
}
