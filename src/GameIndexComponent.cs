using UnityEngine;

/// <summary>
/// An index that Lua keeps on an object (the property GO_index).
/// </summary>
public class GameIndexComponent : MonoBehaviour
{
    public int gameId;

    // The object's component, added when it has none.
    public static GameIndexComponent CheckArg(GameObject go)
    {
        var comp = GCOptimize.X_GetComponent<GameIndexComponent>(go);
        if (comp == null)
        {
            comp = go.AddComponent<GameIndexComponent>();
        }
        return comp;
    }
}
