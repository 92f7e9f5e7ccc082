// Stand-in for NGUI's UISprite: a widget that draws a sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas;
    public string spriteName;

    public override Texture mainTexture
    {
        get { return atlas != null ? atlas.GetTexture() : base.mainTexture; }
        set { }
    }

    // Size follows the sprite's rect in the atlas (the whole texture when the atlas has no such sprite).
    public override void MakePixelPerfect()
    {
        UIAtlas.Sprite sp = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (sp == null)
        {
            base.MakePixelPerfect();
            return;
        }
        mWidth = sp.width;
        mHeight = sp.height;
    }
}
