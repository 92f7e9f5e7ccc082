/*
 * Keeps a static, name-keyed registry of the LuaCSFrame UI frames created under ParentCanvas, plus
 * a map from event names to the frames bound to them. GetOrCreateFrame instantiates a prefab once
 * per name and caches its frame. DestroyCSFrame and gc drop a frame from both maps before
 * destroying its GameObject. CallOnEvent forwards an event to the frames bound to that name.
 * AdaptNGUILandscape works out how many pixels of a wide screen lie beyond the reference aspect
 * ratio.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



public static class M5UI2DParent
{
    /// <summary>
    /// Pixels of screen width beyond REFERENCE_RATIO; AdaptNGUILandscape overwrites it, and sets it
    /// to 0 when the screen is not wider than that ratio.
    /// </summary>
    public static int LANDSCAPE_CUTOFF = 4;
    public static int PORTRAIT_CUTOFF = 4;
    /// <summary>
    /// Width over height of the reference layout, about 16:9.
    /// </summary>
    public static float REFERENCE_RATIO = 1.7778f;
    public static int DEPTH_OFFSET = 1;

    public static UICamera NGUICamera = null;
	public static GameObject ParentCanvas = null;

    private static Dictionary<string, LuaCSFrame> childsCSFrame;
    private static Dictionary<string, BetterListOnEvent> eventsCSFrame;
    static List<LuaCSFrame> childsInLabor;

    /// <summary>
    /// Comparer and scratch list shared by gc and refilled on each call.
    /// </summary>
    static FadeOutLowToHighComparer fnFrameSecsSorted = new FadeOutLowToHighComparer();
	static List<LuaCSFrame> gcFrames = new List<LuaCSFrame>();

    private class FadeOutLowToHighComparer : System.Collections.Generic.IComparer<LuaCSFrame>
    {
		public FadeOutLowToHighComparer() {}
        public int Compare(LuaCSFrame x, LuaCSFrame y)
        {
            // Sorts by ascending fade time, so the frame with the smallest value comes first.
            return x.GetFadeTime() - y.GetFadeTime();
        }
    };
    
    static M5UI2DParent()
    {
        childsCSFrame = new Dictionary<string, LuaCSFrame>(10);
        eventsCSFrame = new Dictionary<string, BetterListOnEvent>(10);
        childsInLabor = new List<LuaCSFrame>(5);
    }

    public static UIRoot GetNGUIRoot()
    {
        if (ParentCanvas == null)
        { return null; }

        return ParentCanvas.X_GetComponent<UIRoot>();
	}

    public static void AdaptNGUILandscape(UIRoot ScrGo)
    {
        float h = System.Convert.ToSingle(Screen.height);
        float w = System.Convert.ToSingle(Screen.width);

        float ratio = w / h;
        float factor = h / ScrGo.activeHeight;
        float ratio_pixel_factor = ScrGo.pixelSizeAdjustment;
        // A 2400x1080 screen has ratio 2.22, maxUsableWidth is floor(1.7778 * 1080) = 1920, so the
        // cutoff is 480; 1920x1080 has ratio 1.77777, which is not above 1.7778, so the cutoff is
        // 0.
        if (ratio > REFERENCE_RATIO)
        {
            float maxUsableWidth = Mathf.FloorToInt(REFERENCE_RATIO * h);
            LANDSCAPE_CUTOFF = Mathf.CeilToInt(w - maxUsableWidth);
        }
        else
        {
            LANDSCAPE_CUTOFF = 0;
        }
    }
    
    public static void AdaptNGUIPortrait(UIRoot ScrGo)
    {
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
		GameObject go = GameObject.Instantiate(prefab);

        if (go != null && parent != null)
        {
            Transform t = go.transform;
            // Passing false keeps the prefab's local values, which are then reset so the child
            // sits exactly on its parent.
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

	public static string TypeName<T>() where T : MonoBehaviour { 
		return typeof(T).Name;
	}

	public static LuaCSFrame GetLuaCSFrame(string name)
	{
		LuaCSFrame s = null;
		if (childsCSFrame.TryGetValue(name, out s))
		{
			// BeCreate false tells the caller the frame already existed.
			s.BeCreate = false;
			return s;
		}
		return null;
	}

	public static LuaCSFrame GetOrCreateFrame(string name, GameObject prefab, GameObject sROOT = null)
	{
		LuaCSFrame s = null;
		if (childsCSFrame.TryGetValue(name, out s))
		{
			s.BeCreate = false;
			return s;
		}

		if (sROOT == null)
		{
			sROOT = M5UI2DParent.ParentCanvas;
		}

		GameObject newObj =  M5UI2DParent.AddChild(sROOT, prefab);
		if (newObj == null)
			return null;
		
		newObj.name = name;
		// If the prefab has no LuaCSFrame, the new object stays in the scene but null is returned
		// and nothing is cached.
		s = newObj.X_GetComponent<LuaCSFrame>();

		if (s != null)
		{
			s.BeCreate = true;
			s.BringToBack();
		    childsCSFrame.Add(name, s);
		}
		return s;
	}

    public static void Clear()
    {
        // Only forgets frames and bindings; no GameObject is destroyed.
        childsCSFrame.Clear();
        eventsCSFrame.Clear();
    }


    public static void DestroyCSFrame(string frameName)
	{
		LuaCSFrame s = null;
		childsCSFrame.TryGetValue(frameName, out s);
		if (s != null)
		{
			s.DOFadeInDestroy();
		    // The frame leaves the registry and every event list before its GameObject is
		    // destroyed, so later lookups and events no longer reach it.
		    childsCSFrame.Remove(frameName);

			ClearEventAndFrame(s);
			DestroyGameObject(s.gameObject);
		}
	}


    public static void DestroyGameObject(UnityEngine.Object obj)
    {
        if (obj != null)
        {
			if( obj is GameObject )
			{
				var go = obj as GameObject;
                Transform t = go.transform;
				if (Application.isPlaying)
                {
                    // Unparenting drops it from the hierarchy at once, since Destroy only takes
                    // effect at the end of the frame; outside play mode Destroy is not allowed, so
                    // DestroyImmediate is used.
                    t.parent = null;
					MonoBehaviour.Destroy(go);
				}
				else
				{
					GameObject.DestroyImmediate(go);
				}
            }
			else
			{
				if (Application.isPlaying)
				{
					MonoBehaviour.Destroy(obj);
				}
				else
				{
					GameObject.DestroyImmediate(obj);
				}
			}
        }
    }

    public static void BindEventAndFrame(string eventName, LuaCSFrame target)
    {
        // A null result means the event has no list yet, so one is created and stored.
        var list = eventsCSFrame.TryGetValue(eventName);
        if (list == null)
        {
            list = new BetterListOnEvent();
            eventsCSFrame.Add(eventName, list);
        }
        list.AddCheck(target);
    }

    public static void RemoveEventAndFrame(string eventName, LuaCSFrame target)
    {
        var list = eventsCSFrame.TryGetValue(eventName);
        if (list != null)
        {
            list.RemoveCheck(target);
        }
    }

    public static void ClearEventAndFrame(LuaCSFrame target)
    {
        foreach (var i in eventsCSFrame.Values)
        {
            i.RemoveCheck(target);
        }
    }

    public static void CallOnEvent(string eventName, params object[] args)
    {
        var list = eventsCSFrame.TryGetValue(eventName);
        if (list == null)
        {
            return;
        }

        // The frames bound before the loop hear the event; one that a handler unbinds or destroys
        // meanwhile is skipped.
        int count = list.list.size;
        var targets = new LuaCSFrame[count];
        // BetterList's buffer can be longer than its size, so only the first count entries are
        // copied.
        System.Array.Copy(list.list.buffer, targets, count);
        for (int ix = 0; ix < count; ++ix)
        {
            var target = targets[ix];
            if (list.list.Contains(target))
                target.CallOnEvent(eventName, args);
        }
    }

    //垃圾回收策略:将超过15秒未使用的后台框架销毁释放; 每次最多移除一个框架
    public static void gc()
    {
        if (childsCSFrame.Count < 1)
        { return; }

		gcFrames.Clear();
        var iter = childsCSFrame.GetEnumerator();
        while (iter.MoveNext())
        {
            gcFrames.Add(iter.Current.Value);
        }

		// After sorting, only the first frame, the one with the smallest fade time, is examined.
		gcFrames.Sort(fnFrameSecsSorted);

        var oldest = gcFrames[0];
        int now = xd_gameware.GetCurTime();
        int idleSeconds = now - oldest.GetFadeTime();
        // With a fade time of 100, at time 116 the idle count is 16 and the frame is destroyed; at
        // 115 it is kept.
        if (oldest.BACKGROUND && idleSeconds > 15)
        {
            oldest.DOFadeInDestroy();
            ClearEventAndFrame(oldest);
            // Removal goes by GameObject name, which GetOrCreateFrame set to the registry key.
            childsCSFrame.Remove(oldest.name);
            DestroyGameObject(oldest.gameObject);
        }
    }
}
