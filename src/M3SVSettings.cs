/*
 * Lays out a scroll list from a VerticalDisplay record. The static factories derive the start
 * offset and the hide-bar position from the clip size, item size and pad size. InitVertical or
 * InitHorizontal then applies these values to the tab, the hide bar, the sticker, the parent
 * panel's clip, the drag collider and the parent scroll view. The two Init methods differ only in
 * which axis carries the offsets and the bar length, and each skips any part whose reference is
 * null.
 */
using System.Collections.Generic;
using UnityEngine;

public class M3SVSettings:MonoBehaviour
{
    public DelegateSticker TopSticker;
    public UIWidget hideBarIn;
    /// <summary>
    /// Moved to the start offset. When set, it is also the object from which the parent panel and
    /// scroll view are found.
    /// </summary>
    public Transform tabGo;
    /// <summary>
    /// Resized to the clip size so it covers the panel's clip area; it is only touched when a
    /// parent panel is found.
    /// </summary>
    public BoxCollider dragInst;

    public static Dictionary<int, VerticalDisplay> cache = new Dictionary<int, VerticalDisplay>(20);

    public void InitVertical(VerticalDisplay de)
    {
        if (tabGo != null)
        {
            Vector3 itemStart = new Vector3(0, de.startPos, 0);
            tabGo.localPosition = itemStart;
            tabGo.localScale = Vector3.one;
        }

        if (hideBarIn != null)
        {
            // The bar sits at hideBarPos on y with hideBarInDepth as z, and is 2 wide by
            // hideBarSize tall, rounded down.
            Vector3 hideBarOut = new Vector3(0, de.hideBarPos, de.hideBarInDepth);
            hideBarIn.cachedTransform.localPosition = hideBarOut;
            hideBarIn.SetDimensions(2, Mathf.FloorToInt(de.hideBarSize));
        }
        if (TopSticker != null)
        {
            TopSticker.borderPadding = new Vector2(de.padLeft, de.padTop);
        }
        // The clip region is centered on the panel origin and sized to cr; the drag collider is
        // given the same size so drags register across the whole visible area.
        // Without a tab, the panel and the scroll view are looked for from this object.
        Transform tab = tabGo != null ? tabGo : transform;
        UIPanel panel = tab.GetComponentInParent<UIPanel>();
        if (panel != null)
        {
            Vector4 cr = new Vector4(0, 0, de.cr.x, de.cr.y);
            panel.baseClipRegion = cr;
            if (dragInst != null)
            {
                Vector2 dragInstSz = dragInst.size;
                dragInst.size = new Vector3(de.cr.x, de.cr.y, 0);
            }
        }
        M3UIScrollView sv = tab.GetComponentInParent<M3UIScrollView>();
        if (sv != null)
        {
            // Momentum is set to this fixed value whatever the display record holds.
            float scrollVal = 45f;
            sv.momentumAmount = scrollVal;
        }
    }

    /// <summary>
    /// Same steps as InitVertical with the axes swapped: offsets go on x and the hide bar is
    /// hideBarSize wide by 2 tall.
    /// </summary>
    public void InitHorizontal(VerticalDisplay de)
    {
        if (tabGo != null)
        {
            Vector3 itemStart = new Vector3(de.startPos, 0, 0);
            tabGo.localPosition = itemStart;
            tabGo.localScale = Vector3.one;
        }

        if (hideBarIn != null)
        {
            Vector3 hideBarOut = new Vector3(de.hideBarPos, 0, de.hideBarInDepth);
            hideBarIn.cachedTransform.localPosition = hideBarOut;
            hideBarIn.SetDimensions(Mathf.FloorToInt(de.hideBarSize), 2);
        }
        if (TopSticker != null)
        {
            TopSticker.borderPadding = new Vector2(de.padLeft, de.padTop);
        }
        // Without a tab, the panel and the scroll view are looked for from this object.
        Transform tab = tabGo != null ? tabGo : transform;
        UIPanel panel = tab.GetComponentInParent<UIPanel>();
        if (panel != null)
        {
            Vector4 cr = new Vector4(0, 0, de.cr.x, de.cr.y);
            panel.baseClipRegion = cr;
            if (dragInst != null)
            {
                Vector2 dragInstSz = dragInst.size;
                dragInst.size = new Vector3(de.cr.x, de.cr.y, 0);
            }
        }
        M3UIScrollView sv = tab.GetComponentInParent<M3UIScrollView>();
        if (sv != null)
        {
            float scrollVal = 45f;
            sv.momentumAmount = scrollVal;
        }
    }
    /// <summary>
    /// Centers the first item on the clip height. Example: clipRange (400, 600), itemSize 200 and
    /// padSize 100 give startPos floor(400*0.5)=200 and hideBarPos floor(50-200)=-150.
    /// </summary>
    public static VerticalDisplay MakeVDisplay(Vector2 clipRange, float itemSize, float padTop, float padLeft, float padSize)
    {
        VerticalDisplay d = new VerticalDisplay();
        d.cr = clipRange;
        d.itemSize = itemSize;
        d.padTop = padTop;
        d.padLeft = padLeft;
        d.startPos = Mathf.Floor((d.cr.y - itemSize) * 0.5f);
        d.hideBarPos = Mathf.Floor(padSize * 0.5f - d.startPos);
        d.hideBarSize = padSize;
        // Factory records get fullscreen 0, while a record built directly keeps the default 1.
        d.fullscreen = 0;
        return d;
    }
    /// <summary>
    /// Builds a HorizontalDisplay, uses the x clip size and negates both offsets. Example:
    /// clipRange.x 600, itemSize 200 and padSize 100 give startPos -200 and hideBarPos
    /// -floor(50-200)=150.
    /// </summary>
    public static VerticalDisplay MakeHDisplay(Vector2 clipRange, float itemSize, float padTop, float padLeft, float padSize)
    {
        HorizontalDisplay d = new HorizontalDisplay();
        d.cr = clipRange;
        d.itemSize = itemSize;
        d.padTop = padTop;
        d.padLeft = padLeft;
        d.startPos = -1f*Mathf.Floor((d.cr.x - itemSize) * 0.5f);
        d.hideBarPos = -1f*Mathf.Floor(padSize * 0.5f + d.startPos);
        d.hideBarSize = padSize;
        d.fullscreen = 0;
        return d;
    }

    /// <summary>
    /// Layout record shared by both orientations; hideBarInDepth defaults to 5 and is the only z
    /// applied to the hide bar.
    /// </summary>
    public class VerticalDisplay
    {
        public float startPos;
        public float itemSize;
        public float padTop;
        public float padLeft;
        public Vector2 cr; // clip range
        public float hideBarSize;
        public float hideBarPos;
        public int fullscreen = 1;
        public float hideBarInDepth = 5;
    }

    public class HorizontalDisplay : VerticalDisplay
    {
    }

}
