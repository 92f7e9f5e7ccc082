using UnityEngine;

/// <summary>
/// A plain list on the tab of a scroll view: its active children, in order, `spacing` apart along
/// the scroll view's movement (downwards for a vertical list); the scroll view moves them all.
/// </summary>
public class M3UIScrollObjects : MonoBehaviour
{
    public int spacing = 100;

    M3UIScrollView mScroll;
    Vector3 mStartPos;

    public void Init()
    {
        mScroll = NGUITools.FindInParents<M3UIScrollView>(gameObject);
        if (mScroll != null)
        {
            mScroll.ForcePreAwake();
            mStartPos = mScroll.transform.localPosition;
        }
        RepositionNow();
    }

    public void RepositionNow()
    {
        bool vertical = mScroll == null || mScroll.movement != M3UIScrollView.Movement.Horizontal;
        int i = 0;
        foreach (Transform t in transform)
        {
            if (!t.gameObject.activeSelf) continue;
            float a = i++ * spacing;
            t.localPosition = vertical ? new Vector3(0f, -a, t.localPosition.z) : new Vector3(a, 0f, t.localPosition.z);
        }
    }

    // Scrolls back to the start: at once, or by the scroll view's spring when not instant.
    public void ResetPosition(bool instant)
    {
        if (mScroll == null) return;
        Vector3 back = mStartPos - mScroll.transform.localPosition;
        if (instant)
        {
            mScroll.MoveRelative(back);
        }
        else
        {
            mScroll.SpringBy(back);
        }
    }
}
