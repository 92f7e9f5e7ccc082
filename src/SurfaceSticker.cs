/*
 * Sizes this object's collider, widget and optional scroll view from the StretchedSticker on
 * widgetContainer. Awake registers DoSticker as a lasting listener, so every stretch calls it.
 * DoSticker scales the raw size by the container's local scale and adds 8, then applies the result
 * to the box collider (when enabled) and to the UIWidget. With M3SVSettings present, the scroll
 * view clip along the constraint axis follows the unscaled raw size instead.
 */
using System;
using UnityEngine;

public class SurfaceSticker : MonoBehaviour
{
    public enum Constraint
    {
        None = 0,
        Horizontal,
        Vertical,
    }

    /// <summary>
    /// Selects the clip axis that follows the raw size; None leaves the scroll view untouched.
    /// </summary>
    public Constraint kConstraint;
    /// <summary>
    /// 一定需要 StretchedSticker 组件在这个对象上的，除非已经复杂化的SurfaceSticker.
    /// </summary>
    public GameObject widgetContainer;
    public bool autoResizeBoxCollider;

    //----------------------------------------
    #region Non-Input Data

    [NonSerialized]
    GameObject mGo;
    [NonSerialized]
    UIWidget mWidget;
    [NonSerialized]
    BoxCollider mCollider;
    [NonSerialized]
    BoxCollider2D mCollider2D;
    [NonSerialized]
    M3SVSettings mSvSettings;
    [NonSerialized]
    StretchedSticker mSticker;

    #endregion

    #region Awake/Start/OnEnable/OnDisable

    void Awake()
    {
        mGo = this.gameObject;
        // Components are looked up once; any that are absent stay null, and their step in
        // DoSticker is skipped.
        mCollider = GCOptimize.X_GetComponent<BoxCollider>(mGo);
        mCollider2D = GCOptimize.X_GetComponent<BoxCollider2D>(mGo);
        mWidget = GCOptimize.X_GetComponent<UIWidget>(mGo);
        mSvSettings = GCOptimize.X_GetComponent<M3SVSettings>(mGo);

        if(widgetContainer != null)
        {
            mSticker = GCOptimize.X_GetComponent<StretchedSticker>(widgetContainer);
            if(mSticker != null)
            {
                // Kept for every stretch: a run-once sticker stretches again on a screen resize.
                mSticker.AddOnStretched(this.DoSticker, false);
            }
        }
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {

    }

    void Start()
    {

    }

    #endregion

    public void DoSticker()
    {
        if(mSticker == null)
        {
            // Falls back to a lookup when Awake found no sticker; a sticker found here is used but
            // not subscribed.
            mSticker = widgetContainer == null ? null : GCOptimize.X_GetComponent<StretchedSticker>(widgetContainer);
        }

        int sizeX = 2, sizeY = 2;
        if(widgetContainer != null && mSticker != null)
        {
            var trans = widgetContainer.transform;
            Vector3 scale = trans.localScale;
            float x1 = mSticker.rawWidth;
            float y1 = mSticker.rawHeight;

            // Example: raw 1269x720 with scale 0.5 gives 8 + RoundToInt(634.5) = 8 + 634 = 642,
            // and 8 + 360 = 368.
            sizeX = 8 + Mathf.RoundToInt(x1 * scale.x);
            sizeY = 8 + Mathf.RoundToInt(y1 * scale.y);
        }
        else
        {
            return;
        }

        if (autoResizeBoxCollider && mCollider != null)
        {
            // The two-argument Vector3 leaves the collider's depth at 0.
            mCollider.size = new Vector3(sizeX, sizeY);
        }

        if (mWidget != null)
        {
            // The widget's own collider resizing is turned off, so only the flag above decides the
            // collider size.
            mWidget.autoResizeBoxCollider = false;
            mWidget.width = sizeX;
            mWidget.height = sizeY;
        }

        if (mSvSettings != null)
        {
            SetConstraintScroll(mSticker.rawWidth, mSticker.rawHeight, kConstraint);
        }
    }

    /// <summary>
    /// Keeps the other clip dimension from the current region, rounded up, and centres the region
    /// at 0,0. For example, a horizontal constraint with clip height 300.4 gives (0, 0, rawWidth,
    /// 301). The drag area and the hide bar are matched to the same size.
    /// </summary>
    void SetConstraintScroll(int rawWidth, int rawHeight, Constraint constraint)
    {
        if(mSvSettings.tabGo == null) return;
        M3UIScrollView scrollView = mSvSettings.tabGo.GetComponentInParent<M3UIScrollView>();
        if(scrollView != null)
        {
            if(constraint == Constraint.Horizontal)
            {
                int clipHeight = Mathf.CeilToInt(scrollView.panel.baseClipRegion.w);
                var vec4 = new Vector4(0, 0, rawWidth, clipHeight);

                scrollView.panel.baseClipRegion = vec4;
                if(mSvSettings.dragInst != null)
                {
                    mSvSettings.dragInst.size = new Vector3(rawWidth, clipHeight, 0);
                }
                if(mSvSettings.hideBarIn != null)
                {
                    // The bar is set to the raw width and is 2 thick on the other axis.
                    mSvSettings.hideBarIn.SetDimensions(rawWidth, 2);
                }
                if (mSvSettings.tabGo != null)
                {
                    // Re-clamps the content to the new clip region straight after resizing.
                    scrollView.RestrictWithinBounds(false);
                }
            }
            else if(constraint == Constraint.Vertical)
            {
                int clipWidth = Mathf.CeilToInt(scrollView.panel.baseClipRegion.z);
                var vec4 = new Vector4(0, 0, clipWidth, rawHeight);

                scrollView.panel.baseClipRegion = vec4;
                if(mSvSettings.dragInst != null)
                {
                    mSvSettings.dragInst.size = new Vector3(clipWidth, rawHeight, 0);
                }
                if(mSvSettings.hideBarIn != null)
                {
                    // The bar is set to the raw height and is 2 wide.
                    mSvSettings.hideBarIn.SetDimensions(2, rawHeight);
                }
                if (mSvSettings.tabGo != null)
                {
                    scrollView.RestrictWithinBounds(false);
                }
            }
        }
    }
}
