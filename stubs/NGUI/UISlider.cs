// Stand-in for NGUI's UISlider: a value from 0 to 1, set by pressing or dragging along the slider's box collider
// (its left edge is 0, its right edge 1).
using UnityEngine;

public class UISlider : MonoBehaviour
{
    [SerializeField] float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); }
    }

    void OnPress(bool isPressed)
    {
        if (isPressed) SetFromPointer();
    }

    void OnDrag(Vector2 delta)
    {
        SetFromPointer();
    }

    void SetFromPointer()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        Camera cam = UICamera.currentCamera;
        if (box == null || cam == null || UICamera.currentTouch == null) return;
        Vector2 pos = UICamera.currentTouch.pos;
        Vector3 world = cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, cam.WorldToScreenPoint(transform.position).z));
        value = (transform.InverseTransformPoint(world).x - box.center.x) / box.size.x + 0.5f;
    }
}
