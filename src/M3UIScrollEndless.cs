using UnityEngine;

/// <summary>
/// An endless list on the tab of a scroll view: its ScrollSurface children are a pool of items,
/// `spacing` apart along the scroll view's movement (downwards for a vertical list), showing the
/// list entries gid = 0 .. Capa - 1. An item that the drag carries more than half the pool's length
/// away from the clip region's centre moves to the other end and shows the entry there (its gid
/// changes, so it calls the Lua OnScrollChanged).
/// </summary>
public class M3UIScrollEndless : MonoBehaviour
{
    public int spacing = 100;

    Transform mTrans;
    M3UIScrollView mScroll;
    ScrollSurface[] mItems = new ScrollSurface[0];
    int mCapa;

    public int Capa
    {
        get { return mCapa; }
    }

    bool Vertical
    {
        get { return mScroll == null || mScroll.movement != M3UIScrollView.Movement.Horizontal; }
    }

    // The position along the list of entry 1 less that of entry 0.
    float Step
    {
        get { return Vertical ? -spacing : spacing; }
    }

    float Axis(Vector3 v)
    {
        return Vertical ? v.y : v.x;
    }

    Vector3 AxisVector(float a)
    {
        return Vertical ? new Vector3(0f, a, 0f) : new Vector3(a, 0f, 0f);
    }

    public void ForceAwake()
    {
        mTrans = transform;
        mScroll = NGUITools.FindInParents<M3UIScrollView>(gameObject);
        if (mScroll != null)
        {
            mScroll.ForcePreAwake();
            mScroll.onDragScroll = OnDragScroll;
        }
    }

    public void Init()
    {
        mItems = GetComponentsInChildren<ScrollSurface>(true);
        ResetPosition();
        foreach (var item in mItems)
        {
            item.ResetItem();
        }
    }

    public ScrollSurface[] GetTab()
    {
        return mItems;
    }

    public void SetCapacity(int n)
    {
        mCapa = n;
        foreach (var item in mItems)
        {
            NGUITools.SetActive(item.gameObject, item.gid >= 0 && item.gid < mCapa);
        }
    }

    public void ResetPosition()
    {
        Place(0, 0f);
    }

    // Items show the entries first.. on, the list moved by shift along its axis.
    void Place(int first, float shift)
    {
        for (int i = 0; i < mItems.Length; i++)
        {
            ScrollSurface item = mItems[i];
            item.gid = first + i;
            item.transform.localPosition = AxisVector((first + i) * Step + shift) + new Vector3(0f, 0f, item.transform.localPosition.z);
            NGUITools.SetActive(item.gameObject, item.gid < mCapa);
        }
    }

    // Brings the entry to the clip region's centre (the scroll view springs the list back inside).
    public void SetCenterOnIndex(int index)
    {
        float centre = Axis(mScroll.panel.finalClipRegion) - Axis(mTrans.localPosition);
        int first = Mathf.Clamp(index - mItems.Length / 2, 0, Mathf.Max(0, mCapa - mItems.Length));
        Place(first, centre - index * Step);
        mScroll.SetDirtyWithinBounds();
    }

    public void SetDragScroll(float v)
    {
        mScroll.dragScroll = v;
    }

    public void SetDragSvGap(float v)
    {
        mScroll.momentumAmount = v;
    }

    public void OnDragScroll(Vector3 delta)
    {
        float centre = Axis(mScroll.panel.finalClipRegion) - Axis(mTrans.localPosition);
        float extents = mItems.Length * spacing * 0.5f;
        foreach (var item in mItems)
        {
            Transform t = item.transform;
            t.localPosition += delta;
            for (float d = Axis(t.localPosition) - centre; d > extents || d < -extents; d = Axis(t.localPosition) - centre)
            {
                // Over the far edge by more than half the pool: to the other end, n entries on.
                int dir = d > 0f ? 1 : -1;
                int gid = item.gid - dir * (Vertical ? -1 : 1) * mItems.Length;
                if (gid < 0 || gid >= mCapa) break;
                t.localPosition -= AxisVector(dir * mItems.Length * spacing);
                item.gid = gid;
            }
        }
    }
}
