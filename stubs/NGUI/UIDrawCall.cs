// Stand-in for NGUI's UIDrawCall: one draw call per visible textured widget, kept in activeList in depth order.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, SoftClip = 3 }

    public static BetterList<UIDrawCall> activeList = new BetterList<UIDrawCall>();
    // Changes whenever draw calls are made, dropped or rebuilt.
    public static int drawIndex;

    public int renderQueue;
    internal UIWidget widget;
    Texture mTexture;

    public Texture drawTexture { get { return mTexture; } }

    // True while an active draw call renders tex.
    public static bool CheckActiveTexture(Texture tex)
    {
        if (tex == null) return false;
        for (int i = 0; i < activeList.size; i++)
            if (activeList[i] && activeList[i].mTexture == tex) return true;
        return false;
    }

    // The draw call of a widget that shows tex: made, changed or dropped (null tex).
    internal static UIDrawCall Refresh(UIDrawCall dc, UIWidget w, Texture tex)
    {
        if (tex == null)
        {
            if (dc)
            {
                activeList.Remove(dc);
                EngineLoop.DestroyNow(dc.gameObject);
                Rebuild();
            }
            return null;
        }
        if (!dc)
        {
            dc = new GameObject("_UIDrawCall [" + tex.name + "]", true).AddComponent<UIDrawCall>();
            dc.widget = w;
            activeList.Add(dc);
        }
        else if (dc.mTexture == tex) return dc;
        dc.mTexture = tex;
        Rebuild();
        return dc;
    }

    // Render queues follow widget depth, from 3000 up.
    internal static void Rebuild()
    {
        for (int i = activeList.size - 1; i >= 0; i--)
            if (!activeList[i]) activeList.Remove(activeList[i]);
        var list = new System.Collections.Generic.List<UIDrawCall>();
        for (int i = 0; i < activeList.size; i++) list.Add(activeList[i]);
        list.Sort((a, b) => a.widget.depth.CompareTo(b.widget.depth));
        for (int i = 0; i < list.Count; i++) list[i].renderQueue = 3000 + i;
        ++drawIndex;
    }
}
