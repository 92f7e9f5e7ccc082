using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using LuaInterface;
using Waste;

namespace GameMod
{
    /// <summary>
    /// Lua's HTTP: NetWWWRequest(url, post, fn) queues a request (a POST of the string post, or a
    /// GET) and returns its handle; when it ends, fn(ok, text, status) is called, unless the
    /// request was stopped with NetStopWWWRequest(handle). NetGetPing("ip:port"[, timeoutMs]) is
    /// the UDP round trip in ms, 0 when nothing answered.
    /// </summary>
    public static class LuaToHttpRequest
    {
        class Call
        {
            public LuaFunction func;
            public int handle;
        }

        static readonly HashSet<int> mStopped = new HashSet<int>();

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int NetWWWRequest(IntPtr L)
        {
            string url = LuaRgsHelper.Get<string>(1);
            string post = LuaRgsHelper.Get<string>(2);
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                LuaDLL.luaL_error(L, "bad url: " + url);
            }
            var call = new Call { func = LuaRgsHelper.Get<LuaFunction>(3) };
            call.handle = WWWWrapMgr.CreateHTTPRequest(url, post != null ? Encoding.UTF8.GetBytes(post) : null, call, null, OnFinish);
            LuaRgsHelper.Put(call.handle);
            return 1;
        }

        static void OnFinish(HTTPRequest www, object refdata)
        {
            var call = (Call)refdata;
            if (mStopped.Remove(call.handle) || call.func == null)
            {
                call.func?.Dispose();
                return;
            }
            HTTPResponse resp = www.Response;
            int top = call.func.BeginPCall();
            LuaRgsHelper.Put(www.State == HTTPRequestStates.Finished && resp.IsSuccess);
            LuaRgsHelper.Put(resp != null ? resp.DataAsText : null);
            LuaRgsHelper.Put(resp != null ? resp.StatusCode : 0);
            call.func.PCall(top, 3);
            call.func.EndPCall(top);
            call.func.Dispose();
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int NetStopWWWRequest(IntPtr L)
        {
            int handle = LuaRgsHelper.Get<int>(1);
            mStopped.Add(handle);
            WWWWrapMgr.StopHTTPRequest(handle);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int NetGetPing(IntPtr L)
        {
            string ipPort = LuaRgsHelper.Get<string>(1);
            int timeout = LuaRgsHelper.IsArg(2) ? LuaRgsHelper.Get<int>(2) : 1000;
            LuaRgsHelper.Put(xd_gameware.MyPingByUDP(ipPort, timeout));
            return 1;
        }
    }
}
