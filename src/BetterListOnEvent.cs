/*
 * Keeps a list of LuaCSFrame targets for one event with no duplicates: adding a target already
 * present does nothing, and so does removing an absent one.
 */
using UnityEngine;
using System.Collections.Generic;

public class BetterListOnEvent
{
    public BetterList<LuaCSFrame> list = new BetterList<LuaCSFrame>(false, 0);

    public void AddCheck(LuaCSFrame target)
    {
        if( !list.Contains( target ) )
        {
            list.Add( target );
        }
    }

    public void RemoveCheck(LuaCSFrame target)
    {
        if( list.Contains(target) )
        {
            list.Remove( target );
        }
    }
}
