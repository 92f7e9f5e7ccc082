/*
 * A Unity component exposed to Lua as LuaCSFrame, whose Lua method RegisterEvent ties an event
 * name to the frame. On Awake it takes a FrameStrataInt from a shared pool and fills it with this
 * object's panels, so strata and level calls re-depth those panels. BringToFront and BringToBack
 * move the frame along local z, scaled by the NGUI root's active height, and record whether it
 * sits in the background and when its fade-out began. DOFadeInDestroy returns the strata object to
 * the pool, after which the strata and level calls fall back to defaults.
 */
using LuaInterface;
using UnityEngine;

public class LuaCSFrame : LuaToVariables
{
    // The frame's Lua class: self.component:RegisterEvent(name) binds the frame to an event, so that
    // its OnEvent hears it.
    public static void Register(System.IntPtr L)
    {
        using (LuaRgsHelper.RgsClass<LuaCSFrame, Component>("LuaCSFrame"))
        {
            LuaRgsHelper.FunctionX("RegisterEvent", RegisterEvent);
        }
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int RegisterEvent(System.IntPtr L)
    {
        // Lua stack index 1 holds the calling frame (self) and index 2 holds the event name;
        // returning 0 pushes no results back to Lua.
        M5UI2DParent.BindEventAndFrame(LuaRgsHelper.Get<string>(2), LuaRgsHelper.Get<LuaCSFrame>(1));
        return 0;
    }

    /// <summary>
    /// Set to 1 by BringToBack and to 0 by BringToFront; BACKGROUND reads it.
    /// </summary>
    private int mDepthInBackground = 0;
    private FrameStrataInt   mStrata = null;
    /// <summary>
    /// Stays int.MaxValue while the frame is in front; BringToBack replaces it with the current
    /// game time.
    /// </summary>
    private int FadeOutTime = int.MaxValue;

    //标记这个frame是否已经创建成功
    public bool BeCreate { get; set; }

    public int GetFadeTime()
    {
        return FadeOutTime;
    }

    public bool BACKGROUND
    {
        get
        {
            return mDepthInBackground == 1;
        }
    }

    void Awake()
    {
        this.Init();
        // The strata object is taken and filled before CallOnLoadFunction, so strata or level
        // calls made during that call already reach the captured panels.
        mStrata = FrameStrataInt.GetStrata();
        mStrata.Init(this.gameObject);
        this.CallOnLoadFunction();
        
    }

    /// <summary>
    /// Set this frame's strata.
    /// </summary>

    public void SetFrameStrata(int frameStrata)
    {
        if (mStrata == null) return;
        mStrata.frameStrata = frameStrata;
    }

    /// <summary>
    /// Get this frame's strata value.
    /// </summary>

    public int GetFrameStrata()
    {
        // Before Awake or after DOFadeInDestroy there is no strata object, so the defaults are
        // strata 1 and level 0.
        if (mStrata == null) return 1;
        return mStrata.frameStrata;
    }

    /// <summary>
    /// Set this frame's level.
    /// </summary>

    public void SetFrameLevel(int depth)
    {
        if (mStrata == null) return;
        mStrata.frameLevel = depth;
    }

    /// <summary>
    /// Get this frame's level value.
    /// </summary>

    public int GetFrameLevel()
    {
        if (mStrata == null)
            return 0;
        return mStrata.frameLevel;
    }

    /// <summary>
    /// 将界面放在最前
    /// </summary>
    public void BringToFront(float val = 0)
    {
        BeDepthTweening(val);
        FadeOutTime = int.MaxValue;
        mDepthInBackground = 0;
    }

    /// <summary>
    /// 将界面放在最后
    /// </summary>
    public void BringToBack()
    {
        Camera c = M5UI2DParent.NGUICamera.cachedCamera;

        // Pushes the frame past the camera's far plane; for example, a far plane of 1000 with
        // height 640 gives z = 640 * 1001 * 0.5 = 320320.
        BeDepthTweening(c.farClipPlane + 1);

        // Marks the moment the frame went to the back, which GetFadeTime returns.
        FadeOutTime = xd_gameware.GetCurTime();
        mDepthInBackground = 1;
    }

    private void BeDepthTweening(float val)
    {
        // Falls back to 640 when no NGUI root is found.
        float height = 640f;
        UIRoot uiRoot = M5UI2DParent.GetNGUIRoot();
        if (uiRoot != null)
        {
            height = uiRoot.activeHeight;
        }

        // Each unit of val is half a screen height, so val 0 puts the frame at z 0.
        float target = height * val * 0.5f;

        Transform t = this.transform;
        // The frame's x and y are also reset to 0 here, not only z.
        t.localPosition = new Vector3(0, 0, target);
    }

    public void DOFadeInDestroy()
    {
        if (mStrata != null)
        {
            // The pooled object is cleared and may be handed to another frame, so the field is
            // nulled and later setters become no-ops.
            FrameStrataInt.PutStrata(mStrata);
            mStrata = null;
        }
    }
}
