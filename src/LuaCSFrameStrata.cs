/*
 * Pooled helpers that shift the depth of every UIPanel under a GameObject. Init captures the
 * panels and their starting depths; each change to frameStrata or frameLevel rewrites every
 * panel's depth as starting depth plus strata plus level. GetStrata pops the most recently
 * returned item or makes a new one, and PutStrata clears an item and pushes it back.
 */
using System.Collections.Generic;
using UnityEngine;

public static class FrameStrataExtensions
{
    /// <summary>
    /// Shared zero-length arrays let a cleared item loop zero times in Transition without
    /// allocating.
    /// </summary>
    public static UIPanel[] EmptyPanel = new UIPanel[0];
    public static int[] EmptyInt = new int[0];
}

public class FrameStrataInt
{
    /// <summary>
    /// 200 is only the starting capacity; the list grows without limit as items are returned.
    /// </summary>
    static List<FrameStrataInt> cachedItems = new List<FrameStrataInt>(200);

    UIPanel[] arrayPanel = FrameStrataExtensions.EmptyPanel;
    int[] SavedFrameLevel = FrameStrataExtensions.EmptyInt;

    int mFrameStrata = 0;
    int mFrameLevel = 0;

    public FrameStrataInt()
    {  
    }

    public static FrameStrataInt GetStrata()
    {
        FrameStrataInt item;
        int count = cachedItems.Count;

        if (count > 0)
        {
            int index = count - 1;
            item = cachedItems[index];
            cachedItems.RemoveAt(index);

            return item;
        }
       
        // Create a new item
        item = new FrameStrataInt();
        return item;
    }

    public static void PutStrata(FrameStrataInt p)
    {
        p.Clear();
        cachedItems.Add(p);
    }

    void Clear()
    {
        arrayPanel = FrameStrataExtensions.EmptyPanel;
        SavedFrameLevel = FrameStrataExtensions.EmptyInt;
        mFrameStrata = 0;
        mFrameLevel = 0;
    }




    /// <summary>
    /// Init：
    /// when user call "GetStrata" API
    /// in "LuaCSFrame Awake"
    /// </summary>

    public void Init(GameObject go)
    {
        //Get total panels in go.
        arrayPanel = go.GetComponentsInChildren<UIPanel>(true);
        // The true argument also collects panels on inactive children; SavedFrameLevel is a
        // parallel array indexed like arrayPanel.
        int uiPanelsLen = arrayPanel.Length;
        SavedFrameLevel = new int[uiPanelsLen];

        //Get Depth of all panels in go.
        for (int i = 0; i < uiPanelsLen; ++i)
            SavedFrameLevel[i] = arrayPanel[i].depth;
    }


    void Transition()
    {
        int strata = mFrameStrata;
        int len = arrayPanel.Length;
        for (int j = 0; j < len; ++j)
        {
            int savedDepth = SavedFrameLevel[j];
            // Always computed from the saved depth, so changes don't accumulate; a saved depth of
            // 5 with strata 100 and level 3 gives 108.
            arrayPanel[j].depth = savedDepth + strata + mFrameLevel;
        }
    }

    public int frameStrata
    {
        get { return mFrameStrata; }
        // Only a changed value triggers Transition; after Clear both are 0, so setting 0 on a
        // reused item rewrites no depths.
        set { if (value != mFrameStrata) { mFrameStrata = value; Transition(); } }
    }

    public int frameLevel
    {
        get { return mFrameLevel; }
        set { if (value != mFrameLevel) { mFrameLevel = value; Transition(); } }
    }
}
