using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Waste;

/// <summary>
/// Loads the scenes, one at a time, and keeps the assets preloaded for them until cleared.
/// </summary>
public static class SceneLoad
{
    static AsyncOperation mLoad;
    static readonly Dictionary<string, Request> mPreloads = new Dictionary<string, Request>();

    // Starts loading the scene: in place of the open one (closeOld), or added to it.
    public static void Load(string name, bool closeOld)
    {
        mLoad = SceneManager.LoadSceneAsync(name, closeOld ? LoadSceneMode.Single : LoadSceneMode.Additive);
    }

    // The progress of the last load, 0 to 1.
    public static float progress
    {
        get { return mLoad != null ? mLoad.progress : 0f; }
    }

    public static bool IsLoading
    {
        get { return mLoad != null && !mLoad.isDone; }
    }

    // Assets must not be unloaded while a scene changes.
    public static bool IsAssetUnsafe
    {
        get { return IsLoading; }
    }

    // Starts loading the asset; it is kept until PreloadClear.
    public static void Preload(string name)
    {
        if (!string.IsNullOrEmpty(name) && !mPreloads.ContainsKey(name))
        {
            mPreloads[name] = AssetBundleManager.LoadAsync<Object>(name);
        }
    }

    // The preloaded asset once it has loaded, else null.
    public static T GetPreloadAsset<T>(string name) where T : Object
    {
        Request r = mPreloads.TryGetValue(name);
        return r != null && r.isDone ? r.asset as T : null;
    }

    public static void PreloadClear()
    {
        mPreloads.Clear();
    }
}
