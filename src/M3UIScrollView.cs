using UnityEngine;

/// <summary>
/// A scroll view on the clipping UIPanel: drags (M3UIDragScrollView hands them on), the momentum
/// after a release and the scroll wheel move the content along `movement`, and a release springs
/// it back inside the clip region. The content is the scroll view's own transform (the panel's
/// clip offset moves against it), unless onDragScroll is set: then every move is handed to it and
/// the content moves itself (recycling lists).
/// </summary>
public class M3UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
    }

    public Movement movement = Movement.Vertical;
    public float momentumAmount = 35f;
    public float scrollWheelFactor = 0.25f;
    // Content moves by the pointer's move times this.
    public float dragScroll = 1f;
    public bool restrictWithinPanel = true;

    [System.NonSerialized]
    public System.Action<Vector3> onDragScroll;

    Transform mTrans;
    UIPanel mPanel;
    bool mPressed;
    bool mDirtyBounds;
    Vector2 mLastPos;
    // Moves still to come: the momentum of a release or wheel, and the spring back into the clip.
    Vector3 mMomentum;
    Vector3 mSpring;

    public UIPanel panel
    {
        get
        {
            ForcePreAwake();
            return mPanel;
        }
    }

    void Awake()
    {
        ForcePreAwake();
    }

    public void ForcePreAwake()
    {
        if (mTrans == null)
        {
            mTrans = transform;
            mPanel = GetComponent<UIPanel>();
        }
    }

    // The content's widgets in the scroll view's space.
    public Bounds bounds
    {
        get { return NGUIMath.CalculateRelativeWidgetBounds(mTrans); }
    }

    Vector3 Constrain(Vector3 v)
    {
        if (movement == Movement.Horizontal) v.y = 0f;
        else if (movement == Movement.Vertical) v.x = 0f;
        v.z = 0f;
        return v;
    }

    public void MoveRelative(Vector3 relative)
    {
        if (onDragScroll != null)
        {
            onDragScroll(relative);
            return;
        }
        mTrans.localPosition += relative;
        mPanel.clipOffset -= new Vector2(relative.x, relative.y);
    }

    // Moves the content inside the clip region (at once, or by a spring); false when it was inside.
    public bool RestrictWithinBounds(bool instant)
    {
        ForcePreAwake();
        Bounds b = bounds;
        Vector3 constraint = Constrain(mPanel.CalculateConstrainOffset(b.min, b.max));
        mSpring = Vector3.zero;
        if (constraint.sqrMagnitude < 0.01f) return false;
        mMomentum = Vector3.zero;
        if (instant) MoveRelative(constraint);
        else mSpring = constraint;
        return true;
    }

    // Moves the content by relative over the next frames.
    public void SpringBy(Vector3 relative)
    {
        mMomentum = Vector3.zero;
        mSpring = relative;
    }

    // The content was moved from outside: it is pulled back inside the clip region in the next frame.
    public void SetDirtyWithinBounds()
    {
        mDirtyBounds = true;
    }

    public void Press(bool pressed)
    {
        ForcePreAwake();
        mPressed = pressed;
        if (pressed)
        {
            mMomentum = mSpring = Vector3.zero;
            mLastPos = UICamera.currentTouch.pos;
        }
        else if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None)
        {
            RestrictWithinBounds(false);
        }
    }

    // The pointer's move since the last drag (or the press), in the content's space.
    public void Drag()
    {
        if (!mPressed || UICamera.currentTouch == null || UICamera.currentCamera == null) return;
        Camera cam = UICamera.currentCamera;
        Vector2 pos = UICamera.currentTouch.pos;
        float z = cam.WorldToScreenPoint(mTrans.position).z;
        Vector3 a = mTrans.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(mLastPos.x, mLastPos.y, z)));
        Vector3 b = mTrans.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, z)));
        mLastPos = pos;
        Vector3 offset = Constrain(b - a) * dragScroll;
        mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
        MoveRelative(offset);
    }

    // The wheel: up (positive) moves a vertical list's content down and a horizontal list's content right.
    public void Scroll(float delta)
    {
        if (!enabled || scrollWheelFactor == 0f) return;
        mSpring = Vector3.zero;
        float move = delta * scrollWheelFactor * 100f;
        mMomentum += Constrain(movement == Movement.Vertical ? new Vector3(0f, -move, 0f) : new Vector3(move, 0f, 0f));
    }

    void LateUpdate()
    {
        if (mPressed)
        {
            // Held: the momentum dies down as it would after a release, without moving the content.
            mMomentum *= Mathf.Exp(-9f * Time.deltaTime);
            return;
        }
        if (mMomentum.sqrMagnitude > 0.01f)
        {
            Vector3 step = mMomentum * (1f - Mathf.Exp(-9f * Time.deltaTime));
            mMomentum -= step;
            MoveRelative(step);
            mDirtyBounds = true;
        }
        else
        {
            mMomentum = Vector3.zero;
        }
        // Content carried out of the clip region stops and springs back.
        if (mDirtyBounds && restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None)
        {
            if (RestrictWithinBounds(false) || mMomentum == Vector3.zero) mDirtyBounds = false;
        }
        if (mSpring.sqrMagnitude > 0.01f)
        {
            Vector3 step = mSpring.sqrMagnitude > 1f ? mSpring * (1f - Mathf.Exp(-13f * Time.deltaTime)) : mSpring;
            mSpring -= step;
            MoveRelative(step);
        }
    }
}
