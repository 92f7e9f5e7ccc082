/*
 * Lookups that return default(V), or null for a Hashtable, when the key is absent, instead of
 * using an out parameter.
 */
using System.Collections.Generic;
using System.Collections;

//短路扩展
public static class ShortcutExtensionsDict10
{
    public static V TryGetValue<K, V>(this Dictionary<K, V> d, K k)
    {
        V v = default(V);
        d.TryGetValue(k, out v);
        return v;
    }

    public static object TryGetValue(this Hashtable d, object k)
    {
        if (!d.ContainsKey(k))
            return null;

        return d[k];
    }
}
