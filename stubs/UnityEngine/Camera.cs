// Stand-in for the Unity engine: Camera (nothing is rendered).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float farClipPlane { get; set; } = 1000f;
    }
}
