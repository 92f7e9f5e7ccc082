// Stand-in for the Unity engine: PolygonCollider2D, a polygon in the object's local x-y plane.
namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        // The corners in local space, in order.
        public Vector2[] points = new Vector2[0];

        // The world point lies inside the polygon or on its edges (even-odd rule, in local space).
        public bool OverlapPoint(Vector2 point)
        {
            Vector3 p3 = transform.InverseTransformPoint(point);
            Vector2 p = new Vector2(p3.x, p3.y);
            int n = points.Length;
            float size = 0f;
            foreach (var v in points) size = Mathf.Max(size, Mathf.Max(Mathf.Abs(v.x), Mathf.Abs(v.y)));
            float eps = size * 1e-4f;
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                Vector2 a = points[j], b = points[i], ab = b - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
                if ((a + ab * t - p).magnitude <= eps) return true;
                if ((a.y > p.y) != (b.y > p.y) && p.x < a.x + (p.y - a.y) / (b.y - a.y) * ab.x) inside = !inside;
            }
            return inside;
        }
    }
}
