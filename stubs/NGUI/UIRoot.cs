// Stand-in for NGUI: UIRoot, the root of a UI whose virtual height is manualHeight.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    public int activeHeight { get { return manualHeight; } }

    // Virtual units per screen pixel.
    public float pixelSizeAdjustment { get { return (float)activeHeight / Screen.height; } }
}
