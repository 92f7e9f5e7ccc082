/// <summary>
/// The Lua timer queue of a GameObject: a Lua table that lives as long as the object.
/// </summary>
public class LuaTimerQueue : UnityEngine.MonoBehaviour
{
    [System.NonSerialized]
    public LuaRgsTableX table = new LuaRgsTableX(LuaToAddonMgr.m_L);

    void OnDestroy()
    {
        table.Dispose();
    }
}
