// Stand-in for the Unity engine: Camera with real orthographic and perspective projection (the screen is Screen.width x height).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        // The viewport, in parts of the screen.
        public Rect rect = new Rect(0, 0, 1, 1);

        public static Camera[] allCameras
        {
            get
            {
                s_Cameras.RemoveAll(c => !c);
                return s_Cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public Camera() { s_Cameras.Add(this); }

        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public float aspect { get { var r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

        // The view looks along the camera's forward (+z); the transform's scale does not count.
        Matrix4x4 ToWorld { get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one); } }

        // Half the view's size at distance z, in world units.
        Vector2 HalfExtent(float z)
        {
            float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        // A screen point (x, y pixels; z distance along the view) in the world.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Rect r = pixelRect;
            Vector2 half = HalfExtent(p.z);
            float nx = (p.x - r.x) / r.width * 2f - 1f, ny = (p.y - r.y) / r.height * 2f - 1f;
            return ToWorld.MultiplyPoint3x4(new Vector3(nx * half.x, ny * half.y, p.z));
        }

        // A world point on the screen (pixels); z is its distance along the view.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = ToWorld.inverse.MultiplyPoint3x4(p);
            Rect r = pixelRect;
            Vector2 half = HalfExtent(c.z);
            return new Vector3(r.x + (c.x / half.x + 1f) * 0.5f * r.width, r.y + (c.y / half.y + 1f) * 0.5f * r.height, c.z);
        }

        // The ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, dir);
        }
    }
}
