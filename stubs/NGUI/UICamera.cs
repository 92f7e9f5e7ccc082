// Stand-in for NGUI: UICamera, the UI's event camera on a Camera's object.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public Camera cachedCamera { get { return GetComponent<Camera>(); } }
}
