using UnityEngine;

/// <summary>
/// Scene changes and preloads.
/// </summary>
public static class SceneLoad
{
    // True while a scene or its assets are being changed: the pools then release nothing.
    public static bool IsAssetUnsafe { get; set; }

    // A preloaded asset: one the loader has already loaded and still holds; never loads.
    public static T GetPreloadAsset<T>(string name) where T : Object
    {
        return Waste.AssetBundleManager.GetAsset<T>(name);
    }
}
