/*
 * Passes a button click to GameUpdater, along with the Lua function name stored on this component.
 */
using UnityEngine;

public class ButtonCallLua : MonoBehaviour
{
    [System.NonSerialized]
    public string luaFunction;

    public void onClick()
    {
        GameUpdater.DialogButtonClick(luaFunction);
    }

}
