// Stand-in for NGUI's UIButton: shows the normal, hover or pressed sprite on the target's UISprite as the pointer
// hovers and presses it; a disabled button's collider is off, so it gets no events.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public GameObject tweenTarget;
    public string hoverSprite;
    public string pressedSprite;
    [SerializeField] string mNormalSprite;

    bool mPressed, mHovered;

    public string normalSprite
    {
        get { return mNormalSprite; }
        set
        {
            mNormalSprite = value;
            UpdateSprite();
        }
    }

    public bool isEnabled
    {
        get
        {
            Collider c = GetComponent<Collider>();
            return enabled && c != null && c.enabled;
        }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            mPressed = mHovered = false;
            UpdateSprite();
        }
    }

    void OnHover(bool isOver)
    {
        mHovered = isOver;
        UpdateSprite();
    }

    void OnPress(bool isPressed)
    {
        mPressed = isPressed;
        UpdateSprite();
    }

    void UpdateSprite()
    {
        UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
        if (sprite == null) return;
        string name = mPressed ? pressedSprite : mHovered ? hoverSprite : null;
        sprite.spriteName = string.IsNullOrEmpty(name) ? mNormalSprite : name;
    }
}
