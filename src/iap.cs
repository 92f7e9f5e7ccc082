/*
 * Bridges the game to a native plugin through text commands. Init creates one "iap_apple"
 * GameObject, adds the iap_apple component as the shared instance and runs DoInit, which gives the
 * plugin the object name and "CallbackFromPlugin" as its reply target. Requests go through do_cmd
 * as a command word plus a parameter string. The base class only logs them, and iap_apple forwards
 * them to the current Android activity. Replies arrive in CallbackFromPlugin as "word payload" and
 * update device_id and tokenisok or raise UI events.
 */
using UnityEngine;

public class iap : MonoBehaviour
{
    public static string device_id = "PCUUID FOR TST";
    public static string obj_name = string.Empty;
    public static string method_name = "CallbackFromPlugin";
    public static string device_token;
    public static bool sdkisok;

    protected virtual int do_init(string obj, string method) { FWDebugUtil.Log("null func: do_init"); return 0; }

    protected virtual int do_setcallback(string obj, string method) { FWDebugUtil.Log("null func: do_setcallback"); return 0; }

    public virtual int do_cmd(string cmd, string param) { FWDebugUtil.Log("null func: do_cmd:" + cmd); return 0; }

    public static string GetDevToken() { return device_id; }

    static public void GenTstUUID()
    {
        string file_name = xd_gameware.GetCachePath() + "dev_id.txt";
        try
        {
            // An id saved by an earlier run is reused. If reading fails, a "PC" plus current-time
            // id is made and written to the same file so later runs read it back, and a failure of
            // that write is not caught here.
            device_id = System.IO.File.ReadAllText(file_name);
        }
        catch (System.Exception e)
        {
            FWDebugUtil.Exception(e);
            device_id = "PC" + xd_gameware.GetCurTime();
            System.IO.File.WriteAllText(file_name, device_id);
        }
        FWDebugUtil.Log("GenTstUUID:{0}", device_id);
    }
    void DoInit()
    {
        if (Application.isEditor)
        {
            GenTstUUID();
            FWDebugUtil.Log("in API start, device_id:{0}", device_id);
        }

        obj_name = gameObject.name;
        // This must run before any do_cmd, because in iap_apple it sets jo, which do_cmd uses;
        // clearAllNotification just below depends on that order.
        do_init(gameObject.name, "CallbackFromPlugin");
        FWDebugUtil.Log("do_init in device");
        OnAppRun();
        clearAllNotification();
        
        // Runs last, so it replaces the editor id from GenTstUUID.
        device_id = xd_gameware.DeviceIdForAdmob;
    }

    public static iap instance { get; private set; }
    public static void Init()
    {
        if (instance != null)
        {
            return;
        }

        GameObject payGo = new GameObject("iap_apple");
        if(GameApp.mInstance != null)
        {
            payGo.transform.parent = GameApp.mInstance.transform;
        }

        instance = payGo.AddComponent<iap_apple>();
        instance.DoInit();
    }

    public bool tokenisok = false;
    void Update()
    {
        if (!tokenisok) 
        {
        }
    }

    public string getGUID()
    {
        return System.Guid.NewGuid().ToString();

    }
    public void getDebug()
    {
        do_cmd("getDebug", string.Empty);
    }

    public void CallbackFromPlugin(string str)
    {
        // Splits at the first space only, so the payload may contain spaces. A message without a
        // space yields one element, so the branches that read ss[1] need a payload.
        string[] ss = str.Split(" ".ToCharArray(), 2);
        if (ss[0] == "prompt")
        {
        }
        else if (ss[0] == "buy_err")
        {
            FWDebugUtil.Log("IAP err:{0}", ss[1]);
            M5UI2DParent.CallOnEvent("IAP_RST_ERR", ss[1]);
        }
        else if (ss[0] == "buy_rst")
        {
            FWDebugUtil.Log("IAP rst:{0}", ss[1]);
            // Both AddBill's result and the raw payload go to the UI with IAP_RST_OK.
            string outstr = xd_gameware.AddBill(ss[1]);
            M5UI2DParent.CallOnEvent("IAP_RST_OK", outstr, ss[1]);
        }
        else if (ss[0] == "uuid")
        {
            bool isok = true;
            FWDebugUtil.Log("uuid rst:{0}", ss[1]);
            // "null" falls back to GetDevToken, which returns the current device_id, so the id
            // stays unchanged and tokenisok stays false only when that id is null.
            if (ss[1] == "null")
            {
                string tmp = GetDevToken();
                if (tmp == null) { isok = false; }
                else { device_id = tmp; }
            }
            else
            {
                device_id = ss[1];
            }
            if (isok)
            {
                FWDebugUtil.Log("**** final device_id:[{0}]", device_id);
                tokenisok = true;
            }
        }
        else if (ss[0] == "lang")
        {
            if (ss[1] == "zh-Hans")
            {
            }
            else if (ss[1] == "zh-Hant")
            {
            }
        }
        else if (ss[0] == "debug")
        {
            if (ss[1] == "0")
            {
            }
            else if (ss[1] == "1")
            {
            }
        }
        else if (ss[0] == "head")
        {
            if (ss[1] != "fail")
            {
                FWDebugUtil.Log("head ok: {0}",ss[1]);
            }
            else
            {
                FWDebugUtil.Log("head fail!!!");
            }
        }
        else
        {
            FWDebugUtil.Log("unknown rst:{0}", str);
        }
    }
    public void StartLogin()
    {
        do_cmd("login", string.Empty);
    }
    public void clearAllNotification()
    {
        do_cmd("cancelalert", string.Empty);
    }
    public void AlertMsg(int sec, string msg)
    {
        // A delay of zero or less sends nothing. The parameter is "seconds message".
        if (sec > 0)
            do_cmd("alert", sec.ToString() + " " + msg);
    }

    public void SwitchAccount()
    {
        do_cmd("switch", string.Empty);
    }

    public void BuyItem(string itemName)
    {
        do_cmd("buy", itemName + " " + 0 + " " + 0);
    }

    public void Restore()
    {
        do_cmd("restore", string.Empty);
    }

    public void ShowShop()
    {
        // Each call sends a new GUID as the parameter.
        do_cmd("shop", getGUID());
    }


    public static void OnAppRun()
    {
    }
    void OnApplicationPause(bool pause)
    {
    }

    void OnDestroy()
    {
    }
}

public class iap_apple : iap
{
    AndroidJavaObject jo;

    /// <summary>
    /// Stores the current activity in jo for all later do_cmd calls and passes the object and
    /// method names to its init_google.
    /// </summary>
    protected override int do_init(string obj, string method)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("init_google", obj, method);

        return 0;
    }

    protected override int do_setcallback(string obj, string method)
    {
        return 0;
    }

    public override int do_cmd(string cmd, string param)
    {
        return jo.Call<int>("cmd_google", cmd, param);
    }
}
