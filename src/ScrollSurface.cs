/*
 * Keeps an item index and, in LateUpdate, calls the Lua scroll-changed callback once for any frame
 * in which the index changed or ResetItem was called. It passes the component's own Lua self
 * reference.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScrollSurface : LuaToVariables
{
    private int index;

    void Awake()
    {
        Init();

        CallOnLoadFunction();
    }

    public bool changed { get; private set; }

    public int gid
    {
        get
        {
            return index;
        }

        set
        {
            // Assigning the same value keeps a pending change, which LateUpdate notifies once.
            changed = changed || index != value;
            index = value;
        }
    }

    public void ResetItem()
    {
        changed = true;
    }

    void LateUpdate()
    {
        if (changed)
        {
            // Cleared before the call, so a callback that sets gid again is notified on the next
            // frame.
            changed = false;

            var L = LuaToAddonMgr.m_L;
            var luaref = LuaToAddonMgr.m_ref_OnScrollChanged;

            if(LuaToAddonMgr.CallCheck(mLuaModule, luaref))
            {
                // retrive self
                LuaInterface.LuaDLL.lua_rawgeti(L, LuaInterface.LuaIndexes.LUA_REGISTRYINDEX, m_ref_self);

                // One argument, the self value pushed just above, and no results.
                LuaToAddonMgr.CallFunction(1, 0);
            }
        }
    }
}
