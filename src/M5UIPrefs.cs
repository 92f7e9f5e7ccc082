/*
 * Offers extension helpers that find a child by name or path under a Transform or GameObject and
 * return the child's Transform, GameObject, UILabel or UISprite, returning null whenever the start
 * object or the child is missing. The two Obvious setters show or hide a widget's GameObject
 * through M5UITools.SetActive, so showing one may also switch on its children.
 */
using UnityEngine;

public static class M5UIPrefs{

    public static void SetLabelObvious(UILabel s, bool b)
    {
        M5UITools.SetActive(s.gameObject,b);
    }
    public static void SetSpriteObvious(UISprite s, bool b)
    {
        M5UITools.SetActive(s.gameObject,b);
    }
    
    public static Transform FindCall(Transform Ts, string node)
    {
        // Transform.Find accepts a slash-separated path such as "a/b" as well as a direct child's
        // name.
        Transform child = Ts.Find(node);
        if (child == null)
        {
            return null;
        }
        return child;
    }
    public static GameObject GO_FindCall(Transform Ts, string node)
    {
        Transform child = Ts.Find(node);
        if (child == null)
        {
            return null;
        }
        return child.gameObject;
    }

    public static GameObject GO_FindCall_X(this GameObject s, string n)
    {
        if (s == null)
        {
            return null;
        }

        return GO_FindCall(s.transform, n);
    }
    
    public static UILabel FindCall_label(this GameObject s, string n)
    {
        if (s == null) { return null;}
        
        GameObject o = GO_FindCall(s.transform, n);
        if (o == null)
        {
            return null;
        }
        return o.X_GetComponent<UILabel>();
    }

    public static UISprite FindCall_sprite(this GameObject s, string n)
    {
        if (s == null) { return null; }

        GameObject o = GO_FindCall(s.transform, n);
        if (o == null)
        {
            return null;
        }
        return o.X_GetComponent<UISprite>();
    }
}
