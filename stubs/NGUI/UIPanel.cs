// Stand-in for NGUI's UIPanel: clipping and the offset that keeps bounds inside the clip region.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    // Clip region: centre x, y and size z, w, in the panel's local space.
    public Vector4 baseClipRegion;
    public int depth;

    // The move that brings the rect min..max (panel local) inside the clip region.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        float cx = baseClipRegion.x, cy = baseClipRegion.y, hx = baseClipRegion.z * 0.5f, hy = baseClipRegion.w * 0.5f;
        return new Vector3(Constrain(min.x, max.x, cx - hx, cx + hx), Constrain(min.y, max.y, cy - hy, cy + hy), 0f);
    }

    static float Constrain(float min, float max, float lo, float hi)
    {
        if (max - min > hi - lo) return (lo + hi) * 0.5f - (min + max) * 0.5f;
        if (min < lo) return lo - min;
        if (max > hi) return hi - max;
        return 0f;
    }
}
