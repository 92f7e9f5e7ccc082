// Stand-in for the Unity engine: rays, planes, bounds, colliders and raycasts against the colliders of the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Direction;
        public Vector3 origin;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + m_Direction * distance; }
        public override string ToString() { return "Origin: " + origin + ", Dir: " + m_Direction; }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float d = Vector3.Dot(ray.direction, normal);
            float n = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Abs(d) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = n / d;
            return enter > 0f;
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = Vector3.Min(min, p), hi = Vector3.Max(max, p);
            center = (lo + hi) * 0.5f;
            extents = (hi - lo) * 0.5f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        // The hit of the ray with the collider's shape within maxDistance.
        public virtual bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            // No collider but BoxCollider is ever hit in this stub, unlike Unity, which casts
            // against each collider's shape.
            hit = default(RaycastHit);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // Slab test in the collider's local space, so the transform's rotation and scale count.
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default(RaycastHit);
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin), d = toLocal.MultiplyVector(ray.direction);
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            if (tmax < tmin || tmax < 0) return false;
            // A ray that starts inside the box hits at its own origin with distance 0; Unity's
            // Physics raycasts do not report a collider that contains the ray's origin.
            Vector3 p = transform.localToWorldMatrix.MultiplyPoint3x4(o + d * Mathf.Max(tmin, 0f));
            float dist = Vector3.Distance(ray.origin, p);
            if (dist > maxDistance) return false;
            hit = new RaycastHit { point = p, distance = dist, collider = this };
            return true;
        }
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider2D : Collider2D { }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // Every enabled collider of an active object in the layer mask that the ray hits, nearest first.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var go in EngineLoop.AllSceneObjects())
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (var c in go.m_Components)
                    if (c is Collider col && col.enabled && !col.m_Destroyed && col.Raycast(ray, out var hit, maxDistance))
                        hits.Add(hit);
            }
            // Hits come sorted nearest first here; Unity leaves the order of RaycastAll results
            // undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
    }
}
