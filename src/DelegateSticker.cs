using UnityEngine;

/// <summary>
/// Names the object whose StretchedSticker gives the screen-fitted area this object's widget
/// lives in.
/// </summary>
public class DelegateSticker : MonoBehaviour
{
    public GameObject widgetContainer;

    // Handed on to that sticker: the units it trims off its width (x) and height (y).
    public Vector2 borderPadding
    {
        set
        {
            StretchedSticker sticker = widgetContainer != null ? widgetContainer.GetComponent<StretchedSticker>() : null;
            if (sticker != null) sticker.borderPadding = value;
        }
    }
}
