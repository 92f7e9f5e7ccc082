/*
 * Works out a usable UI area from the UI camera's pixel rectangle and stores it, floored, in
 * rawWidth and rawHeight. One axis loses a fixed cutoff, the size is rescaled to UIRoot's active
 * height when the root adjusts pixel size, and the padding is subtracted. Listeners in onStretched
 * then run. Stretching happens in Start and again on screen resize, but resizes count only when
 * runOnlyOnce is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class StretchedSticker : MonoBehaviour
{
    public enum ShrinkUI : byte
    {
        None = 0,
        Landscape,
        Portrait,
    }

    public Camera uiCamera;
    /// <summary>
    /// Selects which axis loses the M5UI2DParent cutoff; None uses the full camera rectangle.
    /// </summary>
    public ShrinkUI kShrinkInt = ShrinkUI.Landscape;
    public bool runOnlyOnce = true;
    /// <summary>
    /// 水平方向和垂直方向额外要薄几个点。
    /// </summary>
    public UnityEngine.Vector2 borderPadding = Vector2.zero;

    //----------------------------------------
    #region Non-Input Data

    bool mStarted = false;

    [NonSerialized]
    GameObject mGo;
    [NonSerialized]
    Rect mPixelRect;
    [NonSerialized]
    UIRoot mRoot;

    #endregion

    #region Public Data

    List<EventDelegate> onStretched = new List<EventDelegate>();

    /// <summary>
    /// Reads as 2 until the first stretch runs.
    /// </summary>
    int mRawWidth = 2;
    int mRawHeight = 2;
    public int rawWidth { get { return mRawWidth; } }
    public int rawHeight { get { return mRawHeight; } }

    #endregion
    //----------------------------------------

    #region Awake/OnDestroy/ScreenSizeChanged

    void Awake()
    {
        mGo = this.gameObject;
        mPixelRect = new Rect();
        mStarted = false;
        // Subscribed in Awake and removed only in OnDestroy, so resizes still arrive after a
        // run-once sticker disables itself.
        UICamera.onScreenResize += this.ScreenSizeChanged;
    }

    void OnDestroy()
    {
        UICamera.onScreenResize -= this.ScreenSizeChanged;
    }

    void ScreenSizeChanged()
    {
        // mStarted keeps a resize before Start, when mRoot is not yet found, from stretching.
        if (mStarted && runOnlyOnce)
        {
            DoStretched();
        }
    }

    #endregion

    #region Start/DoStretched

    void Start()
    {
        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
        mStarted = true;

        DoStretched();
    }

    /// <summary>
    /// Remove all delegates associated with this listener.
    /// </summary>
    public void Clear()
    {
        onStretched.Clear();
    }

    public void SetOnStretched(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Set(onStretched, del).oneShot = oneShot;
    }
    public void AddOnStretched(EventDelegate.Callback del, bool oneShot)
    {
        EventDelegate.Add(onStretched, del, oneShot);
    }

    void DoStretched()
    {
        var pixelTuner = 1f;

        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        if (uiCamera != null)
        {

            mPixelRect = uiCamera.pixelRect;
            if (mRoot != null)
            {
                pixelTuner = mRoot.pixelSizeAdjustment;
            }
        }
        else
        {
            return;
        }

        float pixelWidth = 4f;
        float pixelHeight = 4f;

        if (kShrinkInt == ShrinkUI.None)
        {
            pixelWidth = mPixelRect.width;
            pixelHeight = mPixelRect.height;
        }
        else if (kShrinkInt == ShrinkUI.Landscape)
        {
            var shrinkPixelWidth = M5UI2DParent.LANDSCAPE_CUTOFF;
            pixelWidth = mPixelRect.width - shrinkPixelWidth;
            pixelHeight = mPixelRect.height;
        }
        else if (kShrinkInt == ShrinkUI.Portrait)
        {
            var shrinkPixelHeight = M5UI2DParent.PORTRAIT_CUTOFF;
            pixelWidth = mPixelRect.width;
            pixelHeight = mPixelRect.height - shrinkPixelHeight;
        }

        // "Desired On-the-Fly" scale.
        if(pixelTuner != 1f && pixelHeight > 1f)
        {
            // pixelTuner differs from 1 only when mRoot was found, so mRoot is set here. Example
            // in None mode: 1600x900 with activeHeight 720 gives scale 0.8 → 1280x720.
            var scale = (float)mRoot.activeHeight / pixelHeight;
            pixelWidth *= scale;
            pixelHeight *= scale;
        }

        // Subtract the border padding
        pixelWidth -= borderPadding.x;
        pixelHeight -= borderPadding.y;

        // Flooring happens after padding: 1280 - 10.5 = 1269.5 → 1269.
        mRawWidth = Mathf.FloorToInt(pixelWidth);
        mRawHeight = Mathf.FloorToInt(pixelHeight);
        

        // Broadcast all OnStretched events
        if (EventDelegate.IsValid(onStretched))
        {
            // Listeners run after the new raw sizes are stored, so they read the updated values.
            EventDelegate.Execute(onStretched);
        }
        if (runOnlyOnce && Application.isPlaying)
        {
            // Disabled only in play mode, so the component keeps working while the scene is
            // edited.
            enabled = false;
        }
    }
    #endregion

}
