using UnityEngine;

/// <summary>
/// Names the object whose StretchedSticker gives the screen-fitted area this object's widget
/// lives in.
/// </summary>
public class DelegateSticker : MonoBehaviour
{
    public GameObject widgetContainer;
}
