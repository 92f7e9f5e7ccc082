// Stand-in for NGUI's UISprite: a widget that draws a sprite of an atlas.
using UnityEngine;

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName;

    public override Texture mainTexture
    {
        get { return atlas != null ? atlas.GetTexture() : base.mainTexture; }
        set { }
    }
}
