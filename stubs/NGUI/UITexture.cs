// Stand-in for NGUI's UITexture: a widget that draws one texture.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;

    public override Texture mainTexture
    {
        get { return mTexture != null ? mTexture : base.mainTexture; }
        set { mTexture = value; }
    }
}
