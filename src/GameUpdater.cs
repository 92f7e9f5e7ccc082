using System;
using System.IO;
using System.Collections;
using UnityEngine;
using LuaInterface;
using UnityEngine.UI;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Waste.PkgTools;
using Waste;


public class GameUpdater : MonoBehaviour
{
    //刚开始GameUpdater.lua 下载不下来
    static byte[] scriptFile = null;

    static byte[] extraScript;
    static string extraScriptName;

    //保存更新资源ab包信息
    class GxWrapBundleInfo
    {
        public string uri;                 /// ab 文件路径
        public AssetBundle bundle;         /// ab 文件
        public AssetBundleRequest request; /// 异步请求asset资源函数
    }

    public static class NetworkProxy
    {
        private delegate NetworkReachability FuncGetNetworkType();
        private static FuncGetNetworkType getNetworkType;

        static NetworkProxy()
        {
            getNetworkType = getNetworkTypeFromApplication;
        }

        private static NetworkReachability getNetworkTypeFromApplication()
        {
            return Application.internetReachability;
        }

        public static NetworkReachability NetworkType
        {
            get
            {
                return getNetworkType();
            }
        }
    }

    class AsyncTask
    {
        public AsyncTask()
        {
            IsRunning = true;
            hasError = false;
        }

        public string errstr { get; protected set; }
        public bool IsRunning { get; protected set; }
        public bool hasError { get; protected set; }

        public void finished()
        {
            IsRunning = false;
            hasError = false;
        }

        public void fireError(string msg)
        {
            IsRunning = false;
            hasError = true;
            errstr = msg;
        }
    }

    private AsyncTask asynTask;

    public UnityEngine.UI.Text m_VersionLabel;
    public UnityEngine.UI.Text m_ProgressText;
	public UnityEngine.UI.Text m_PromptTitle;
	public UnityEngine.UI.Slider m_ProgressBar;
	public GameObject m_Dialog;
	public UnityEngine.UI.Text m_DialogText;
	public GameObject m_DialogButtons;
	public UnityEngine.UI.Button m_DialogButtonTemplate;
    public GameObject m_LogoImage_zh;
    public GameObject m_LogoImage_en;

    private static GameUpdater mInstance = null;
    private static LuaState m_luaState;

    class UpdateAuxFunc
    {
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int print(IntPtr L)
        {
            string msg = "LUA: " + DbgStrFormat(L);
            DbgNote(msg);
            return 0;
        }

        //获取指定文件夹中的所有文件列表
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int getFileList(IntPtr L)
        {
            string dir = LuaDLL.lua_tostring(L, 1);
            LuaDLL.lua_newtable(L);

            int i = 1;
            foreach (var f in Directory.GetFiles(dir))
            {
                LuaDLL.lua_pushinteger(L, i++);
                LuaDLL.lua_pushstring(L, f);
                LuaDLL.lua_settable(L, -3);
            }
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int startDownloadFile(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TSTRING)
            {
                var url = LuaDLL.lua_tostring(L, 1);
                var filepath = LuaDLL.lua_tostring(L, 2);
                int initSize = -1;

                if (LuaDLL.lua_gettop(L) >= 3
                    && LuaDLL.lua_type(L, 3) == LuaTypes.LUA_TNUMBER)
                {
                    initSize = (int)LuaDLL.lua_tonumber(L, 3);
                }

                DbgLog("download {0}", url);

                if (initSize <= 0 && File.Exists(filepath))
                    File.Delete(filepath);

                HttpWebRequest request = null;

                try
                {
                    int curLength = 0;
                    using (FileStream fs = new FileStream(filepath, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        curLength = (int)fs.Length;
                    }

                    if (initSize > 0 && curLength >= initSize)
                    {
                        mInstance.asynTask = StreamCopyHelper.instance;
                        mInstance.asynTask.finished();
                    }
                    else
                    {
                        request = WebRequest.Create(url) as HttpWebRequest;
                        request.AddRange(curLength);
                        mInstance.asynTask = new HttpTask(request, filepath);
                    }
                }
                catch (Exception ex)
                {
                    if (null != request)
                        request.Abort();
                    DbgLogErr("download got exception: ({0}){1}", ex.GetType(), ex.Message);
                    mInstance.asynTask = StreamCopyHelper.instance;
                    StreamCopyHelper.instance.fireError(ex.Message);
                }
            }
            else
            {
                FWDebugUtil.LogError("startDownloadFile parameters error.");
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int createCommonAsyncTask(IntPtr L)
        {
            mInstance.asynTask = new AsyncTask();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int setAsyncTaskFinished(IntPtr L)
        {
            mInstance.asynTask.finished();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int setAsyncTaskError(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var errstr = LuaDLL.lua_tostring(L, 1);
                mInstance.asynTask.fireError(errstr);
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int getLocaleText(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var text = LuaDLL.lua_tostring(L, 1);
                LuaDLL.lua_pushstring(L, GameAppVers.getLocaleText(text));
                return 1;
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int getConfig(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var key = LuaDLL.lua_tostring(L, 1);
                var jnode = GameAppVers.mRouteCfg;
                if (null != jnode)
                {
                    if (!jnode.ContainKey(key))
                    {
                        LuaDLL.lua_pushstring(L, string.Empty);
                        return 1;
                    }

                    var val = jnode[key].AsString;
                    if (!string.IsNullOrEmpty(val))
                    {
                        LuaDLL.lua_pushstring(L, val);
                        return 1;
                    }
                }
            }
            else
            {
                FWDebugUtil.LogError("getConfig parameters error");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int openUrl(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var url = LuaDLL.lua_tostring(L, 1);
                Application.OpenURL(url);
            }
            else
            {
                FWDebugUtil.LogError("openUrl parameters error");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int setVerInfo(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var message = LuaDLL.lua_tostring(L, 1);
                mInstance.m_VersionLabel.text = message;
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int getNetworkType(IntPtr L)
        {
#if UNITY_EDITOR
            LuaDLL.lua_pushstring(L, NetworkReachability.ReachableViaLocalAreaNetwork.ToString());
#else
            LuaDLL.lua_pushstring(L, NetworkProxy.NetworkType.ToString());
#endif
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int getFileMD5(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var filepath = LuaDLL.lua_tostring(L, 1);
                if (File.Exists(filepath))
                {
                    using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        MD5 md5 = new MD5CryptoServiceProvider();
                        byte[] retVal = md5.ComputeHash(fs);
                        string md5dat = BitConverter.ToString(retVal).Replace("-", "").ToLower();
                        LuaDLL.lua_pushstring(L, md5dat);
                    }
                }
                else
                {
                    LuaDLL.lua_pushnil(L);
                }
            }
            else
            {
                FWDebugUtil.LogError("getFileMD5 parameters error");
                LuaDLL.lua_pushnil(L);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int moveFile(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TSTRING)
            {
                string from = null, to = null;
                try
                {
                    from = LuaDLL.lua_tostring(L, 1);
                    to = LuaDLL.lua_tostring(L, 2);

                    if (File.Exists(to))
                        File.Delete(to);
                    File.Move(from, to);
                    LuaDLL.lua_pushboolean(L, true);
                }
                catch (Exception ex)
                {
                    FWDebugUtil.LogError("moveFile failed, {0} ({1} => {2})", ex.Message, from, to);
                    LuaDLL.lua_pushboolean(L, false);
                }
            }
            else
            {
                FWDebugUtil.LogError("moveFile parameters error");
                LuaDLL.lua_pushboolean(L, false);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int setVersion(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                string ver = null;
                try
                {
                    ver = LuaDLL.lua_tostring(L, 1);
                    PlayerPrefs.SetString(GameAppVers.mPrefsClientVer, ver);
                }
                catch (Exception ex)
                {
                    DbgLogErr("setVersion failed, {0}({1})", ver, ex.Message);
                }
            }
            else
            {
                FWDebugUtil.LogError("setVersion parameters error.");
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int fireProgress(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TNUMBER)
            {
                mInstance.SetProgress(LuaDLL.lua_tonumber(L, 2), LuaDLL.lua_tostring(L, 1));
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int readFile(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var filepath = LuaDLL.lua_tostring(L, 1);
                if (File.Exists(filepath))
                {
                    LuaDLL.lua_pushstring(L, File.ReadAllText(filepath));
                    return 1;
                }
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int deleteFile(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 1 && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING)
            {
                var filepath = LuaDLL.lua_tostring(L, 1);
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int copyFile(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TSTRING)
            {
                string from = null, to = null;
                try
                {
                    from = LuaDLL.lua_tostring(L, 1);
                    to = LuaDLL.lua_tostring(L, 2);
                    if (File.Exists(to))
                        File.Delete(to);
                    File.Copy(from, to);
                    LuaDLL.lua_pushboolean(L, true);
                }
                catch (Exception ex)
                {
                    DbgLogErr("copyFile failed, {0} ({1} => {2})", ex.Message, from, to);
                    LuaDLL.lua_pushboolean(L, false);
                }
            }
            else
            {
                FWDebugUtil.LogError("copyFile parameters error");
                LuaDLL.lua_pushboolean(L, false);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int applyPatch(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TSTRING)
            {
                string xpq3 = null;
                try
                {
                    xpq3 = LuaDLL.lua_tostring(L, 1);
                    var folder = LuaDLL.lua_tostring(L, 2);
                    if (File.Exists(xpq3))
                    {
                        using (var patcher = new Xpq3Updater(folder))
                        {
                            LuaDLL.lua_pushboolean(L, patcher.applyPatch(xpq3));
                        }
                    }
                    else
                    {
                        LuaDLL.lua_pushboolean(L, false);
                    }
                }
                catch (Exception ex)
                {
                    DbgLogErr("applyPatch failed, {0}({1})", xpq3, ex.Message);
                    LuaDLL.lua_pushboolean(L, false);
                }
            }
            else
            {
                FWDebugUtil.LogError("applyPatch parameters error");
                LuaDLL.lua_pushboolean(L, false);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int showDialog(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2 
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TTABLE)
            {
                var message = LuaDLL.lua_tostring(L, 1);
                var top = LuaDLL.lua_gettop(L);

                mInstance.m_DialogText.text = message;

                var btnTemplate = mInstance.m_DialogButtonTemplate;
                var parentTr = mInstance.m_DialogButtons.transform;

                var n = parentTr.childCount;
                for (int i = 0; i < n; ++i)
                {
                    var t = parentTr.GetChild(i);
                    UnityEngine.Object.Destroy(t.gameObject);
                }

                for (int i = 2; i <= top; ++i)
                {
                    LuaDLL.lua_getfield(L, i, "text");
                    var btnText = LuaDLL.lua_tostring(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    LuaDLL.lua_getfield(L, i, "func");
                    var btnCb = LuaDLL.lua_tostring(L, -1);
                    LuaDLL.lua_pop(L, 1);

                    var newBtn = UnityEngine.Object.Instantiate(btnTemplate);

                    var trBtn = newBtn.X_GetComponent<Transform>();
                    trBtn.SetParent(parentTr, false);
                    newBtn.GetComponent<ButtonCallLua>().luaFunction = btnCb;
                    trBtn.Find("Text").gameObject.GetComponent<UnityEngine.UI.Text>().text = btnText;
                    newBtn.gameObject.SetActive(true);
                }

                mInstance.m_Dialog.SetActive(true);
                mInstance.asynTask = new DialogTask();

                LuaDLL.lua_pushboolean(L, true);
            }
            else
            {
                FWDebugUtil.LogError("showDialog parameters error");
                LuaDLL.lua_pushboolean(L, false);
            }

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int closeDialog(IntPtr L)
        {
            mInstance.m_Dialog.SetActive(false);
            (mInstance.asynTask as DialogTask).close();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int getVersionCompare(IntPtr L)
        {
            if (LuaDLL.lua_gettop(L) >= 2
                && LuaDLL.lua_type(L, 1) == LuaTypes.LUA_TSTRING
                && LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TSTRING)
            {
                var verA = LuaDLL.lua_tostring(L, 1);
                var verB = LuaDLL.lua_tostring(L, 2);
                LuaDLL.lua_pushnumber(L, GameAppVers.checkVersionCompare(verA, verB));
                return 1;
            }

            FWDebugUtil.LogError("getVersionCompare parameters error");
            LuaDLL.lua_pushnumber(L, -1);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int PingByUDPAddr(IntPtr L)
        {
            var val = GameAppVers.PingByUDPAddr();
            LuaDLL.lua_pushboolean(L, val);
            return 1;
        }

        public static void Register(IntPtr L)
        {
            LuaDLL.lua_newtable(L);
            LuaDLL.lua_pushstring(L, "GetFileList");
            LuaDLL.lua_pushstdcallcfunction(L, getFileList);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "StartDownloadFile");
            LuaDLL.lua_pushstdcallcfunction(L, startDownloadFile);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "ShowDialog");
            LuaDLL.lua_pushstdcallcfunction(L, showDialog);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "CloseDialog");
            LuaDLL.lua_pushstdcallcfunction(L, closeDialog);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "GetFileMD5");
            LuaDLL.lua_pushstdcallcfunction(L, getFileMD5);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "MoveFile");
            LuaDLL.lua_pushstdcallcfunction(L, moveFile);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "CopyFile");
            LuaDLL.lua_pushstdcallcfunction(L, copyFile);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "SetVersion");
            LuaDLL.lua_pushstdcallcfunction(L, setVersion);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "FireProgress");
            LuaDLL.lua_pushstdcallcfunction(L, fireProgress);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "ReadFile");
            LuaDLL.lua_pushstdcallcfunction(L, readFile);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "DeleteFile");
            LuaDLL.lua_pushstdcallcfunction(L, deleteFile);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "ApplyPatch");
            LuaDLL.lua_pushstdcallcfunction(L, applyPatch);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "GetNetworkType");
            LuaDLL.lua_pushstdcallcfunction(L, getNetworkType);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "SetVerInfo");
            LuaDLL.lua_pushstdcallcfunction(L, setVerInfo);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "OpenUrl");
            LuaDLL.lua_pushstdcallcfunction(L, openUrl);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "CreateCommonAsyncTask");
            LuaDLL.lua_pushstdcallcfunction(L, createCommonAsyncTask);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "SetAsyncTaskFinished");
            LuaDLL.lua_pushstdcallcfunction(L, setAsyncTaskFinished);
            LuaDLL.lua_settable(L, -3);
            LuaDLL.lua_pushstring(L, "SetAsyncTaskError");
            LuaDLL.lua_pushstdcallcfunction(L, setAsyncTaskError);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "GetLocaleText");
            LuaDLL.lua_pushstdcallcfunction(L, getLocaleText);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "GetConfig");
            LuaDLL.lua_pushstdcallcfunction(L, getConfig);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "GetVersionCompare");
            LuaDLL.lua_pushstdcallcfunction(L, getVersionCompare);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "PingByUDPAddr");
            LuaDLL.lua_pushstdcallcfunction(L, PingByUDPAddr);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "appVer");
            LuaDLL.lua_pushstring(L, AssetBundleUri.appVersion);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "currentVer");
            LuaDLL.lua_pushstring(L, AssetBundleUri.currentVersion);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "updateDir");
            LuaDLL.lua_pushstring(L, AssetBundleUri.m_dir_update);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "versDir");
            LuaDLL.lua_pushstring(L, AssetBundleUri.m_dir_vers);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "platform");
            LuaDLL.lua_pushstring(L, AssetBundleUri.m_app_platform);
            LuaDLL.lua_settable(L, -3);

            LuaDLL.lua_pushstring(L, "appSign");
            LuaDLL.lua_pushstring(L, AssetBundleUri.m_app_sign);
            LuaDLL.lua_settable(L, -3);
        }

        public class StreamCopyHelper : AsyncTask, IDisposable
        {
            public static StreamCopyHelper instance { get; private set; }

            private Stream mInStream;
            private Stream mOutStream;
            private byte[] mBuff;

            public StreamCopyHelper()
                : base()
            {
                mInStream = null;
                mOutStream = null;
                mBuff = new byte[2048];
                IsRunning = false;
                hasError = false;
                instance = this;
            }

            public int countOfFinished { get; private set; }

            public void Dispose()
            {
                instance = null;
                IsRunning = false;
                if (null != mInStream)
                    mInStream.Close();
                if (null != mOutStream)
                    mOutStream.Close();
            }

            public void StartCopy(Stream ins, Stream os, int curCount)
            {
                mInStream = ins;
                mOutStream = os;
                countOfFinished = curCount;
                IsRunning = true;
                hasError = false;
                errstr = string.Empty;
                mInStream.BeginRead(mBuff, 0, mBuff.Length, DoRead, this);
            }

            void DoRead(IAsyncResult ar)
            {
                int count;

                try
                {
                    count = mInStream.EndRead(ar);
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("[StreamCopy]got error, {0}", ex.Message);
                    count = -100;
                }
                
                if (IsRunning)
                {
                    if (count > 0)
                    {
                        mOutStream.Write(mBuff, 0, count);
                        countOfFinished += count;
                        mInStream.BeginRead(mBuff, 0, mBuff.Length, DoRead, ar.AsyncState);
                    }
                    else if (count == 0)
                    {
                        mInStream.Close();
                        mOutStream.Close();
                        IsRunning = false;
                    }
                    else
                    {
                        mInStream.Close();
                        mOutStream.Close();
                        hasError = true;
                        IsRunning = false;
                    }
                }
            }

            public void Stop()
            {
                IsRunning = false;
            }
        }

        public class DialogTask : AsyncTask
        {
            public DialogTask()
                : base()
            {
                IsRunning = true;
                hasError = false;
            }

            public void close()
            {
                IsRunning = false;
            }
        }

        public class HttpTask : AsyncTask
        {
            private string mFilepath;
            private HttpWebRequest request;

            public HttpTask(HttpWebRequest req, string filePath)
                : base()
            {
                IsRunning = true;
                hasError = false;
                mFilepath = filePath;
                request = req;
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                req.BeginGetResponse(DoResult, this);
            }

            private static bool CheckValidationResult(System.Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
            {
                return errors == System.Net.Security.SslPolicyErrors.None;
            }

            void DoResult(IAsyncResult ar)
            {
                var task = ar.AsyncState as HttpTask;
                HttpWebResponse res = null;
                try
                {
                    res = task.request.EndGetResponse(ar) as HttpWebResponse;
                    if ((int)res.StatusCode >= 200 && (int)res.StatusCode < 300)
                    {
                        var instream = res.GetResponseStream();
                        //a 200 answer to a resumed download is the whole file, not the rest of it
                        var outFileStream = new FileStream(task.mFilepath, res.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create, FileAccess.Write);
                        var curCount = (int)outFileStream.Length;
                        StreamCopyHelper.instance.StartCopy(instream, outFileStream, curCount);
                        mInstance.asynTask = StreamCopyHelper.instance;
                    }
                    else if (res.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                    {
                        //416 Requested Range Not Satisfiable; file already exist
                        res.Close();
                        finished();
                    }
                    else
                    {
                        res.Close();
                        fireError(string.Format("http error:({0}){1}", res.StatusCode, res.StatusDescription));
                    }
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    //416 Requested Range Not Satisfiable comes as a WebException; file already exist
                    ex.Response.Close();
                    finished();
                }
                catch (WebException ex)
                {
                    fireError(ex.Message);
                    task.request.Abort();
                }
                catch (Exception ex)
                {
                    task.request.Abort();
                    fireError(ex.Message);
                    if (null != res)
                        res.Close();
                }
            }
        }
    }

    static AssetBundle mBundleUpdater = null;
    static int updaterLoadCount = 0;
    static GxWrapBundleInfo updateBundleInfo = null;

    //初始化
    public static void Init()
    {
        ++updaterLoadCount;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        CoroutineToolX.X_StartBoostCoroutine(GameApp.mInstance, "UpdaterWrap", DoUpdaterRoutine());
    }

    //开启异步更新流程
    static IEnumerator DoUpdaterRoutine()
    {
        if (updaterLoadCount > 1)
        {
            yield return CoroutineTool.SafeCoroutine("GameUpdater.UnloadAll",GameAppVers.UnloadAll());
        }

        if (null != updateBundleInfo)
        {
            //ab 文件异步请求完成
            var req = updateBundleInfo.request;
            if (null != req)
            {
                while (!req.isDone)
                {
                    yield return null;
                }
            }
        }

        //实例化 GameUpdater.prefab 脚本类
        if (!LoadUpdateAssets())
        {
            yield break;
        }

        if (mInstance != null)
        {
            mInstance.sendVoidOpRetryUpdate();
        }
    }

    //实例化更新脚本
    static bool LoadUpdateAssets()
    {
        //实例化gameupdater.prefab脚本
        GameObject updateGo;
        DoLoadUpdatePrefab(out updateGo);
        if (updateGo == null)
        {
            FWDebugUtil.LogError("[GameUpdateBundle]load update object failed.");
            return false;
        }

        //克隆一个gameupdate脚本
        var updater = GameObject.Instantiate(updateGo);
        updater.name = "GameUpdater";

        return true;
    }

    //获取 GameUpdater.prefab 脚本
    static void DoLoadUpdatePrefab(out GameObject updateGo)
    {
        updateGo = null;
        if (null == updateBundleInfo) return;

        var bi = updateBundleInfo;
        updateBundleInfo = null;

        var bundle = bi.bundle; //获取ab包
        if (bundle == null) return;

        updateGo = bundle.LoadAsset<GameObject>("GameUpdater.prefab");

        TextAsset lua = bundle.LoadAsset<TextAsset>("updateScript");
        if (lua != null)
        {
            scriptFile = lua.bytes;
        }

        lua = bundle.LoadAsset<TextAsset>("extraScriptName");
        if (lua != null)
        {
            extraScript = lua.bytes;
        }

        mBundleUpdater = bundle;
    }

    //加载更新ab包
    static void LoadUpdateBundle()
    {
        //如果为空 表示提前已加载ab包
        if (null != updateBundleInfo) return;

        updateBundleInfo = new GxWrapBundleInfo();

        var bundleName = AssetBundleManager.updateGameBundleName;

        var uri = AssetBundleUri.m_dir_update + bundleName;
        if (!File.Exists(uri))
        {
            uri = xd_gameware.dataPath + "!assets/" + bundleName;
        }
        updateBundleInfo.uri = uri;

        AssetBundle bundle = AssetBundle.LoadFromFile(uri);
        if (null == bundle)
        {
            FWDebugUtil.LogError("[GameUpdater]load update bundle failed. {0}",uri);
            return;
        }
        updateBundleInfo.bundle = bundle;
    }

    /**
	 * 对外提供，提前开始加载可能会用到的 bundle
	 */
    public static void PreloadUpdateBundle()
    {
        LoadUpdateBundle();

        var bundle = updateBundleInfo.bundle;
        if (null == bundle) return;

        //异步请求ab包中资源(直至请求成功)
        updateBundleInfo.request = bundle.LoadAllAssetsAsync();
    }

    IEnumerator doUpdate()
    {
        yield return null;

        var L = m_luaState.L;

        using (var helper = new UpdateAuxFunc.StreamCopyHelper())
        {
            while (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TFUNCTION)
            {
                if (LuaDLL.lua_pcall(L, 0, 0, -2) != 0)
                {
                    //update script api error
                    DbgError(LuaDLL.lua_tostring(L, -1));
                    break;
                }

                //process events ui/network
                yield return CoroutineTool.waitForFixedUpdate;

                while (null != asynTask && asynTask.IsRunning)
                {
                    yield return CoroutineTool.waitForSeconds_0_2;
                    if (asynTask == helper)
                    {
                        LuaDLL.lua_getglobal(L, "onProgress");
                        if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TFUNCTION)
                        {
                            LuaDLL.lua_pushnumber(L, helper.countOfFinished);
                            if (LuaDLL.lua_pcall(L, 1, 0, -3) != 0)
                            {
                                //update progress function api error
                                DbgError(LuaDLL.lua_tostring(L, -1));
                                LuaDLL.lua_pop(L, 1);
                            }
                        }
                        else
                        {
                            LuaDLL.lua_pop(L, 1);
                        }
                    }
                    else if (asynTask.GetType() == typeof(UpdateAuxFunc.DialogTask))
                    {
                        LuaDLL.lua_getglobal(L, "onDialogUpdate");
                        if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TFUNCTION)
                        {
                            if (LuaDLL.lua_pcall(L, 0, 0, -2) != 0)
                            {
                                //update progress function api error
                                DbgError(LuaDLL.lua_tostring(L, -1));
                                LuaDLL.lua_pop(L, 1);
                            }
                        }
                        else
                        {
                            LuaDLL.lua_pop(L, 1);
                        }
                    }
                }

                if (null != asynTask && asynTask.hasError)
                {
                    DbgError(asynTask.errstr);
                }

                LuaDLL.lua_getglobal(L, "onDownloadFinished");
                if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TFUNCTION)
                {
                    if (null != asynTask)
                    {
                        LuaDLL.lua_pushboolean(L, asynTask.hasError);
                        LuaDLL.lua_pushstring(L, asynTask.errstr);
                    }
                    else
                    {
                        LuaDLL.lua_pushnil(L);
                        LuaDLL.lua_pushnil(L);
                    }

                    if (LuaDLL.lua_pcall(L, 2, 1, -4) != 0)
                    {
                        //download finished callback function api error
                        DbgError(LuaDLL.lua_tostring(L, -1));
                    }
                }
            }
        }

        // 0 exit with start game
        // 1 exit wiht retry
        if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TNUMBER)
        {
            int updateResult = (int)LuaDLL.lua_tonumber(L, -1);
            if (updateResult == 0)
            {
                CoroutineToolX.X_StartBoostCoroutine(mInstance, "Waiting2Game", Waiting2Game());
            }
            else if (updateResult == 1)
            {
                CoroutineToolX.X_StartBoostCoroutine(mInstance, "Waiting2Retry", Waiting2Retry());
            }
            else
            {
                DbgLogErr("[GameUpdater] got update error, {0}", updateResult);
            }
        }
        else
        {
            DbgLogErr("[GameUpdater]got wrong exit type, {0}", LuaDLL.lua_type(L, -1));
        }
    }

    void Awake()
    {
        mInstance = this;
        DoInit();
    }

    void DoInit()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        ToLuaInject();
    }

    void ToLuaInject()
    {
        m_luaState = new LuaState();

        var L = m_luaState.L;
        LuaDLL.luaopen_cjson(L);
        LuaDLL.luaopen_cjson_safe(L);

        LuaDLL.lua_pushstdcallcfunction(L, UpdateAuxFunc.print);
        LuaDLL.lua_setfield(L, LuaIndexes.LUA_GLOBALSINDEX, "print");

        UpdateAuxFunc.Register(L);
        LuaDLL.lua_setfield(L, LuaIndexes.LUA_GLOBALSINDEX, "m6aux");
    }

    void OnDestroy()
    {
        if (m_luaState != null)
        {
            m_luaState.Dispose();
            m_luaState = null;
        }

        if (UpdateAuxFunc.StreamCopyHelper.instance != null)
        {
            UpdateAuxFunc.StreamCopyHelper.instance.Stop();
        }

        if (mBundleUpdater != null)
        {
            mBundleUpdater.Unload(true);
            mBundleUpdater = null;
        }

        mInstance = null;
    }

    void SetProgress(double percent)
	{
		//progress from 0 to 1.0
		m_ProgressBar.value = (float)percent;
	}

    void SetProgress(double percent, string text)
	{
		// if percent is < 0, just show the text
		int p = Mathf.FloorToInt((float)percent);
		if (p > -1)
		{
			m_ProgressBar.value = (float)percent;
		}
		m_PromptTitle.text = text;
	}

    public void OnProgressChange()
    {
        m_ProgressText.text = m_ProgressBar.value.ToString("P0");
    }

    #region **CALL Back FROM Lua**
    /*
	 *meathods call back functions 
	 */
    private static void DbgNote(string msg)
    {
        FWDebugUtil.LogNote(msg);
    }

    private static void DbgError(string msg)
    {
        if (string.IsNullOrEmpty(msg)) return;
        FWDebugUtil.LogError(msg);
    }

    public static void DbgLog(string msg, params object[] args)
    {
        var str = string.Format(msg, args);
        DbgNote(str);
    }

    private static void DbgLogErr(string msg, params object[] args)
    {
        var str = string.Format(msg, args);
        DbgError(str);
    }

    private static string DbgStrFormat(IntPtr L)
    {
        int n = LuaDLL.lua_gettop(L);
        StringBuilder sb = new StringBuilder();

        LuaDLL.lua_getglobal(L, "tostring");
        for (int i = 1; i <= n; i++)
        {
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_pushvalue(L, i);
            LuaDLL.lua_call(L, 1, 1);
            if (i > 1) sb.Append('\t');
            sb.Append(LuaDLL.lua_tostring(L, -1));
            LuaDLL.lua_pop(L, 1);
        }
        return sb.ToString();
    }
    #endregion

    #region **CALL FROM Lua**
    /*
	 *sendVoid functions call from lua
	 */
    void sendVoidOpSwitch2Game()
    {
        Destroy(mInstance.gameObject);

        if (GameGlobal.IsAppStarted)
            return;

        GameAppLoad.StartLoad();
    }

    /// <summary>
    /// 按机器设置判断语言
    /// 简体中文 我们都认为是 1
    /// 其余的都为是 英语
    /// </summary>
    public static int IsCN()
    {
        int isCN = 2;

        switch (Application.systemLanguage)
        {
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Chinese:
                isCN = 1;
                break;

            default:
                isCN = 2; // 默认2
                break;
        }

        return isCN;
    }

    void sendVoidOpRetryUpdate()
    {
        DbgLog("[GameUpdater] sendVoidOpRetryUpdate");

        int isCN = IsCN();

        m_VersionLabel.text = string.Empty;
        m_LogoImage_en.SetActive((isCN == 2));
        m_LogoImage_zh.SetActive((isCN == 1));

        //加载Lua-GameUpdate脚本
        DoLoadUpdate();

        CoroutineToolX.X_StartBoostCoroutine(this, "CoroutineGameUpdater", doUpdate());
    }

    bool DoLoadUpdate()
    {
        var L = m_luaState.L;

        //scriptFile 为 GameUpdater脚本
        if (scriptFile != null)
        {
            LuaDLL.lua_pushstdcallcfunction(L, LuaStatic.traceback);

            if (extraScript != null)
            {
                if (LuaDLL.luaL_loadbuffer(L, extraScript, extraScript.Length, "updater_extra") != 0)
                {
                    DbgLogErr("can't parse file: {0}", LuaDLL.lua_tostring(L, -1));
                    LuaDLL.lua_pop(L, 2);
                    return false;
                }

                if (LuaDLL.lua_pcall(L, 0, 0, -2) != 0)
                {
                    DbgError(LuaDLL.lua_tostring(L, -1));
                    LuaDLL.lua_pop(L, 2);
                    return false;
                }
            }

            if (LuaDLL.luaL_loadbuffer(L, scriptFile, scriptFile.Length, "updateScript") != 0)
            {
                DbgLogErr("can't parse file, {0}", LuaDLL.lua_tostring(L, -1));
                LuaDLL.lua_pop(L, 2);
                return false;
            }

            return true;
        }
        else
        {
            DbgError("load script error");
            return false;
        }
    }

    IEnumerator Waiting2Retry()
    {
        yield return CoroutineTool.waitForSeconds_0_5;
        SendMessage("sendVoidOpRetryUpdate");
    }

    IEnumerator Waiting2Game()
    {
        float val = m_ProgressBar.value;
        int s = Mathf.CeilToInt((1f - val) * 10);
        int n = 1;

        while (s > 0)
        {
            yield return CoroutineTool.waitForSeconds_0_05;
            m_ProgressBar.value = val + n * 0.1f;
            ++n;
            --s;
        }

        m_ProgressBar.value = 1f;
        m_ProgressText.text = "100%";
        yield return null;

        SendMessage("sendVoidOpSwitch2Game");
    }

    public static void DialogButtonClick(string functionName)
    {
        if (m_luaState != null)
        {
            var L = m_luaState.L;

            LuaDLL.lua_getglobal(L, "onDialogButtonClick");
            if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TFUNCTION)
            {
                LuaDLL.lua_pushstring(L, functionName);
                if (LuaDLL.lua_pcall(L, 1, 0, 0) != 0)
                {
                    LuaDLL.lua_pop(L, 1);
                }
            }
            else
            {
                LuaDLL.lua_pop(L, 1);
            }
        }
    }
    #endregion
}
