/*
 * Static Lua-callable entry points into the TcpClient GM connection: connect or disconnect, read
 * and write string config entries by key, query connection state, attach TcpClient to the game's
 * root object, and test whether a string parses as an IP address. Each method reads its arguments
 * from the Lua stack and returns how many results it pushed, as the Lua C-function protocol
 * requires.
 */
using System;
using GM_TOOL;
using LuaInterface;
using System.Net;
using Object = UnityEngine.Object;

namespace GameMod
{
    public class LuaToGMConfig
    {
        public LuaToGMConfig()
        {
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GMReconnect(IntPtr L)
        {
            // A false first argument means connect to the address in argument 2; a true one only
            // drops an existing connection and never reconnects.
            bool isReconnect = LuaRgsHelper.Get<bool>(1);
            if (!isReconnect)
            {
                string ip = LuaRgsHelper.Get<string>(2);
                //if the ip format is correct
                IPAddress outIp;
                // An address that IPAddress.TryParse rejects returns with nothing pushed and
                // leaves the current connection untouched.
                if (!IPAddress.TryParse(ip, out outIp))
                {
                    return 0;
                }
                TcpClient.ReconnectServer(ip);
            }
            else
            {
                if (TcpClient.Connected)
                {
                    TcpClient.DisconnectServer();
                }
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetGMConfig(IntPtr L)
        {
            string key = LuaRgsHelper.Get<string>(1);
            string data = TcpClient.LoadConfig(key);
            LuaRgsHelper.Put(data);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetGMConfig(IntPtr L)
        {
            string key = LuaRgsHelper.Get<string>(1);
            string data = LuaRgsHelper.Get<string>(2);
            TcpClient.SaveConfig(key, data);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetGMConnected(IntPtr L)
        {
            LuaRgsHelper.Put(TcpClient.Connected);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GMLoad(IntPtr L)
        {
            // Dereferences GameApp.mInstance, so that instance must already exist when Lua calls
            // this.
            TcpClient.Load(GameApp.mInstance.gameObject);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int StrIsIP(IntPtr L)
        {
            string str = LuaDLL.lua_tostring(L, 1);
            IPAddress ip;
            if (!IPAddress.TryParse(str, out ip))
            {
                LuaDLL.lua_pushboolean(L, false);
            }
            else
            {
                LuaDLL.lua_pushboolean(L, true);
            }
            return 1;
        }
    }
}
