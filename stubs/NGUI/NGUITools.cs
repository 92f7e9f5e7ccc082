// Stand-in for NGUI's NGUITools and NGUIMath: the helpers the project calls.
using UnityEngine;

public static class NGUITools
{
    // The T on the object or its nearest parent, active or not.
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T c = t.GetComponent<T>();
            if (c != null) return c;
        }
        return null;
    }

    // The camera that draws the layer: the first enabled one whose culling mask holds it.
    public static Camera FindCameraForLayer(int layer)
    {
        foreach (var cam in Camera.allCameras)
            if (cam.isActiveAndEnabled && (cam.cullingMask & (1 << layer)) != 0) return cam;
        return null;
    }

    public static bool GetActive(GameObject go)
    {
        return go && go.activeInHierarchy;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go) go.SetActive(state);
    }

    // A copy of prefab under parent, at the parent's origin and on its layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        Transform t = go.transform;
        t.SetParent(parent.transform, false);
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    // The widgets under go have a new parent: their draw calls are rebuilt.
    public static void MarkParentAsChanged(GameObject go)
    {
        if (go.GetComponentsInChildren<UIWidget>(true).Length > 0) UIDrawCall.Rebuild();
    }
}

public static class NGUIMath
{
    // The bounds of the widgets under trans, in trans's local space.
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        Matrix4x4 toLocal = trans.worldToLocalMatrix;
        bool any = false;
        var b = new Bounds(Vector3.zero, Vector3.zero);
        foreach (var w in trans.GetComponentsInChildren<UIWidget>())
            foreach (var c in w.localCorners)
            {
                Vector3 p = toLocal.MultiplyPoint3x4(w.transform.TransformPoint(c));
                if (!any) b = new Bounds(p, Vector3.zero);
                else b.Encapsulate(p);
                any = true;
            }
        return b;
    }
}
