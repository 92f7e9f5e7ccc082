/*
 * Forwards NGUI press, drag and scroll events to an M3UIScrollView, either the assigned one or the
 * first one found in the parents at Start. Each event is dropped while this component is disabled,
 * the object is inactive or no scroll view exists.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Drag Scroll View Ex")]
public class M3UIDragScrollView : MonoBehaviour
{
    /// <summary>
    /// Reference to the scroll view that will be dragged by the script.
    /// </summary>
    public M3UIScrollView draggablePanel;

    // Legacy functionality
    M3UIScrollView mScroll;

    void Start()
    {
        if (draggablePanel == null)
        {
            draggablePanel = NGUITools.FindInParents<M3UIScrollView>(gameObject);
        }
        mScroll = draggablePanel;
    }

    void OnPress(bool pressed)
    {
        if (enabled && NGUITools.GetActive(gameObject) && mScroll != null)
        {
            mScroll.Press(pressed);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && mScroll != null)
        {
            // The drag delta is not passed on.
            mScroll.Drag();
        }
    }

    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && mScroll != null)
        {
            mScroll.Scroll(delta);
        }
    }


}
