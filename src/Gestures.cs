/*
 * Keeps one static drag target inside bounds derived from a camera's view and a fixed board size,
 * and wires in the touch zoom component on mobile platforms. Init picks the provider: on Android
 * and iPhone the FGTouchInputProvider is kept for zoom, and elsewhere only its scale and camera
 * are copied. CorrectBounds must run before the Move methods, which clamp GestTarget's local
 * position between BottomLeft and TopRight.
 */
using UnityEngine;

public class Gestures : MonoBehaviour {

    delegate void F_onInputProviderProc(bool pressed);
    public bool adjustPixelScaleForRetinaDisplay = true;
    private static F_onInputProviderProc onInputProviderProc = Gestures_NoProc;
    private static FGTouchInputProvider GestTouch;
    //Touch触控版本
    public static Transform GestTarget;     //操作对象
    private static Transform GestScale = null;
    private static Camera GestCamera = null;
    //拖拽边界值
    private static Vector2 BottomLeft;
    private static Vector2 TopRight;
    //拖拽比例
    public static Vector2 BoardScale = new Vector2(750, 500);

    /// <summary>
    /// Used off mobile, where GestTouch stays null, so the parameterless CorrectBounds falls back
    /// to these fields.
    /// </summary>
    void Default()
    {
        FGTouchInputProvider touch = GetComponent<FGTouchInputProvider>();
        GestScale = touch.ScaleRef;
        GestCamera = touch.mycamera;
    }
    
    void InitInputProvider()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
		    case RuntimePlatform.IPhonePlayer:
            {
                GestTouch = GetComponent<FGTouchInputProvider>();
                onInputProviderProc = Gestures_TouchInputProviderProc;
                break;
            }
            default:
            {
                GestTouch = null;
                onInputProviderProc = Gestures_NoProc;
                Default();
                break;
            }
        }
    }

    public void Init()
    {
        if(adjustPixelScaleForRetinaDisplay)
            PixelDistanceScale = GetRetinaPixelScale();
        InitInputProvider();
    }

    public static float PixelDistanceScale
    {
        set
        {
            pixelDistanceScale = value;
        }
        get
        {
            return pixelDistanceScale;
        }
    }

    public static float GetAdjustedPixelDistance(float rawPixelDistance)
    {
        return PixelDistanceScale * rawPixelDistance;
    }

    private static float pixelDistanceScale = 1f;
    /// <summary>
    /// Returns 1, so the retina adjustment in Init leaves the scale unchanged.
    /// </summary>
    private static float GetRetinaPixelScale()
    {
        return 1;
    }

    private static void Gestures_NoProc(bool pressed)
    {
    }

    private static void Gestures_TouchInputProviderProc(bool pressed)
    {
    }

    /// <summary>
    /// Component-wise division; a zero component in b yields infinity or NaN.
    /// </summary>
    public static Vector3 DividePoint(Vector3 a, Vector3 b)
    {
        Vector3 point;
        point.x = a.x/b.x;
        point.y = a.y/b.y;
        point.z = a.z/b.z;
        return point;
    }

    public static void CorrectBounds(Camera boardCamera, Vector3 rootvector)
    {
        //ui坐标除以缩放
        Vector3 StardardUI_AR;
        StardardUI_AR = new Vector3(BoardScale.x / 2, BoardScale.y / 2, 0);

        //截取安全区偏移量
        float screenWidthOffset, screenHeightOffset;
        screenWidthOffset = 0;
        screenHeightOffset = 0;

        Vector3 screenPoint_TopRight;
        screenPoint_TopRight = new Vector3(Screen.width, Screen.height - screenWidthOffset, 0);

        Vector3 screenPoint_BottomLeft;
        screenPoint_BottomLeft = new Vector3(0, screenHeightOffset, 0);

        // Screen corners become world points divided by the root scale. With scale 1 and the view
        // spanning plus or minus a in x, TopRight.x is 375 - a and BottomLeft.x is a - 375, so the
        // target can move only while the 750-wide board still covers the view.
        TopRight = DividePoint(boardCamera.ScreenToWorldPoint(screenPoint_BottomLeft), rootvector) + StardardUI_AR;
        BottomLeft = DividePoint(boardCamera.ScreenToWorldPoint(screenPoint_TopRight), rootvector) - StardardUI_AR;
    }

    /// <summary>
    /// Init must have run first: without a touch provider this reads GestScale and GestCamera,
    /// which Default sets.
    /// </summary>
    public static void CorrectBounds()
    {
        Vector3 rootvector;

        //触控版本
        if (GestTouch != null)
        {
            rootvector = GestTouch.ScaleRef.localScale;
            CorrectBounds(GestTouch.mycamera, rootvector);

        }
        else
        {
            rootvector = GestScale.localScale;
            CorrectBounds(GestCamera, rootvector);
        }
    }

    /// <summary>
    /// GestTarget must be assigned before any move call; z passes through unchanged.
    /// </summary>
    public static void MoveAndKeepWithinBounds(Vector3 offset)
    {
        // Low bounds are applied before high ones, so if a range is inverted the target ends on
        // TopRight.
        Vector3 newPos =  GestTarget.localPosition + offset;
        //fromat target postion in stage boundary
        //左边界
        if(newPos.x < BottomLeft.x)
            newPos.x = BottomLeft.x;
        //下边界
        if (newPos.y < BottomLeft.y)
            newPos.y = BottomLeft.y;
        //右边界
        if (newPos.x > TopRight.x)
            newPos.x = TopRight.x;
        //上边界
        if (newPos.y > TopRight.y)
            newPos.y = TopRight.y;
        //store format X then Y
        GestTarget.localPosition = newPos;
    }

    public static void MoveKeepWithinBounds()
    {
        Vector3 newPos =  GestTarget.localPosition;
        //fromat target postion in stage boundary
        //左边界
        if(newPos.x < BottomLeft.x)
            newPos.x = BottomLeft.x;
        //下边界
        if (newPos.y < BottomLeft.y)
            newPos.y = BottomLeft.y;
        //右边界
        if (newPos.x > TopRight.x)
            newPos.x = TopRight.x;
        //上边界
        if (newPos.y > TopRight.y)
            newPos.y = TopRight.y;
        //store format X then Y
        GestTarget.localPosition = newPos;
    }

    //定位
    public static void PivotPosition(int X, int Y)
    {
        // Places the target at X, Y with z set to 0, then clamps it.
        Transform Root=GestTarget;
        Root.localPosition = new Vector3(X, Y, 0);
        MoveKeepWithinBounds();
    }

    public static void ResetKeepWithinBounds()
    {
        // Does nothing without the touch provider.
        if(GestTouch == null)return;
        GestTouch.ResetZoom();
    }

    public static void EnlargeBounds(bool inst)
    {
        if (GestTouch == null)
            return;
        // Disabling the component stops its Update, so pinch zoom is off while inst is false.
        GestTouch.enabled = inst;
    }
}
