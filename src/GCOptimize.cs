using UnityEngine;

/// <summary>
/// GetComponent helpers that give a real null when the component is missing.
/// </summary>
public static class GCOptimize
{
    public static T X_GetComponent<T>(this Component c) where T : Component
    {
        T r = c.GetComponent<T>();
        return r != null ? r : null;
    }

    public static T X_GetComponent<T>(this GameObject go) where T : Component
    {
        T r = go.GetComponent<T>();
        return r != null ? r : null;
    }
}
