// Stand-in for NGUI's UIPanel: its depth orders the panel among the others; clipping and the offset
// that keeps bounds inside the clip region (nothing is drawn).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField] int mDepth;

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    // Clip region: centre x, y and size z, w, in the panel's local space.
    public Vector4 baseClipRegion;

    // The move that brings the rect min..max (panel local) inside the clip region.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 cr = finalClipRegion;
        float cx = cr.x, cy = cr.y, hx = cr.z * 0.5f, hy = cr.w * 0.5f;
        return new Vector3(Constrain(min.x, max.x, cx - hx, cx + hx), Constrain(min.y, max.y, cy - hy, cy + hy), 0f);
    }

    static float Constrain(float min, float max, float lo, float hi)
    {
        // A rect larger than the region only has to cover it.
        if (max - min > hi - lo)
        {
            float diff = max - min - (hi - lo);
            lo -= diff;
            hi += diff;
        }
        if (min < lo) return lo - min;
        if (max > hi) return hi - max;
        return 0f;
    }

    // Moves the clip region against the panel's own moves (scroll views), so that it stays in place.
    public Vector2 clipOffset;

    public Vector4 finalClipRegion
    {
        get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
    }
}
