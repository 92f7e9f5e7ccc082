// Stand-in for NGUI's UIAtlas with the project's lazy-unload members: the atlas texture is its material's.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public Material spriteMaterial;
    // The atlas may be unloaded when no draw call uses it.
    public bool mLazy;
    // Quiet frames to wait before this atlas is unloaded.
    public int mUnloadFrame = 450;
    // The sprites: named rects of the texture.
    public System.Collections.Generic.List<Sprite> spriteList = new System.Collections.Generic.List<Sprite>();

    [System.Serializable]
    public class Sprite
    {
        public string name;
        public int width, height;
    }

    public Sprite GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }

    // The loaded texture, or null; never loads.
    public Texture GetTexture()
    {
        return spriteMaterial != null ? spriteMaterial.mainTexture : null;
    }

    // Unloads unless a draw call still shows the texture; true when nothing is left loaded.
    public bool Unload()
    {
        Texture tex = GetTexture();
        if (tex == null) return true;
        if (UIDrawCall.CheckActiveTexture(tex)) return false;
        UnloadData();
        return true;
    }

    public void UnloadData()
    {
        if (spriteMaterial == null) return;
        Texture tex = spriteMaterial.mainTexture;
        spriteMaterial.mainTexture = null;
        if (tex != null) Resources.UnloadAsset(tex);
    }
}
