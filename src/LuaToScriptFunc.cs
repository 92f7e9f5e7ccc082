/*
 * Lets Lua attach, look up and remove NGUI event callbacks on GameObjects. SetScript parses a
 * handler name into NGUIScriptHandler and fetches the component that owns that event:
 * NGUIScriptListener for click, press, tooltip and drag, or DragDropItem for drag-and-drop. It
 * then stores the LuaFunction under the name and wires the matching delegate to invoke it. A
 * stored function is disposed when it is replaced, when RemoveScript stores null in its place, or
 * when the listener is destroyed. The remaining bindings read a GameObject's name, or set
 * visibility, alpha, depth and aspect-locked size on NGUI components.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using LuaInterface;

public class NGUIScriptListener : UIEventListener
{
    /// <summary>
    /// Maps a handler name such as "OnClick" to the Lua function this listener owns. After a
    /// removal, an entry can hold null.
    /// </summary>
    Dictionary<string, LuaFunction> callbackFunc;

    public NGUIScriptListener()
    {
        callbackFunc = new Dictionary<string, LuaFunction>(10);
    }

    /// <summary>
    /// Reuses the listener already on the GameObject or adds one. SetScript always goes through
    /// here, so its callbacks for one object share this dictionary.
    /// </summary>
    public static NGUIScriptListener GetScript(GameObject go)
    {
        var script = GCOptimize.X_GetComponent<NGUIScriptListener>(go);

        if (script == null)
        {
            script = go.AddComponent<NGUIScriptListener>();
        }
        return script;
    }

    /// <summary>
    /// Replacing an existing key disposes the previous function before storing the new one. Passing
    /// null therefore disposes the old function and leaves the key mapped to null. A new key is
    /// added as given.
    /// </summary>
    public void SetScriptFunc(string k, LuaFunction func)
    {
        LuaFunction old_func = null;
        if (callbackFunc.TryGetValue(k, out old_func))
        {
            if (old_func != null)
            {
                old_func.Dispose();
                old_func = null;
            }

            callbackFunc[k] = func;
        }
        else
        {
            callbackFunc.Add(k, func);
        }
    }

    public LuaFunction GetScriptFunc(string k)
    {
        return callbackFunc.TryGetValue(k);
    }

    /// <summary>
    /// Disposes every non-null stored function, then empties the map. It is only called from
    /// OnDestroy.
    /// </summary>
    private void ClearScriptFunc()
    {
        var it = callbackFunc.GetEnumerator();

        while(it.MoveNext())
        {
            var func = it.Current.Value;

            if (func != null)
            {
                func.Dispose();
                func = null;
            }
        }

        callbackFunc.Clear();
    }

    /// <summary>
    /// Every inherited UIEventListener delegate is cleared first, so no delegate still refers to
    /// the Lua functions that ClearScriptFunc disposes afterwards.
    /// </summary>
    void OnDestroy()
    {
        onDoubleClick = null;

        onSelect = null;
        onScroll = null;
        onClick = null;
        onKey = null;
        onHover = null;
        onPress = null;
        onDragStart = null;
        onDragOver = null;
        onDragOut = null;
        onDragEnd = null;
        onDrag = null;
        onDrop = null;
        onTooltip = null;

        ClearScriptFunc();
    }
}

public class LuaToScriptObject
{
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetScript(IntPtr L)
    {
        // Stack layout: index 1 is the target GameObject, 2 the handler name string and 3 the Lua
        // function.
        LuaRgsHelper.luaL_argcheck(L, 3, "Usage: SetScript(\"type\", function)");

        GameObject gameObject = LuaRgsHelper.GetGameObject(1);

        if (gameObject == null)
        {
            LuaDLL.luaL_error(L, "invalid self to method: LuaToScriptObject:SetScript");
            return 0;
        }

        LuaTypes type = LuaDLL.lua_type(L, 3);

        if (type != LuaTypes.LUA_TFUNCTION)
        {
            LuaDLL.luaL_error(L, "Lua callback type must be LuaFunction!");
            return 0;
        }

        string type_str = LuaRgsHelper.Get<string>(2);
        // Enum.Parse is case-sensitive and throws on a name that is not an NGUIScriptHandler
        // member. For "OnClick", e_type becomes NGUIScriptHandler.OnClick and the function is
        // stored under that same string.
        var e_type = (NGUIScriptHandler)Enum.Parse(typeof(NGUIScriptHandler), type_str);

        // The function is taken from the stack only after the name is parsed. The default branch
        // must dispose it, because otherwise no listener owns it.
        LuaFunction func = LuaRgsHelper.Get<LuaFunction>(3);

        switch (e_type)
        {
            case NGUIScriptHandler.OnTooltip:
                {
                    // Storing the function first gives the listener ownership of it. The delegate
                    // wraps the same function, so a later SetScript for "OnTooltip" disposes it
                    // and rebinds onTooltip.
                    var script_lst = NGUIScriptListener.GetScript(gameObject);
                    script_lst.SetScriptFunc(type_str, func);
                    script_lst.onTooltip = LuaRgsHelper.MakeDelegateV<GameObject, bool>(func).Invoke;
                }
                break;
            case NGUIScriptHandler.OnClick:
                {
                    var script_lst = NGUIScriptListener.GetScript(gameObject);
                    script_lst.SetScriptFunc(type_str, func);
                    script_lst.onClick = LuaRgsHelper.MakeDelegateV<GameObject>(func).Invoke;
                }
                break;

            // OnPointerDown is routed to NGUI's onPress, whose handler also receives the pressed
            // flag as a bool.
            case NGUIScriptHandler.OnPointerDown:
        {
            var script_lst = NGUIScriptListener.GetScript(gameObject);
            script_lst.SetScriptFunc(type_str, func);
            script_lst.onPress = LuaRgsHelper.MakeDelegateV<GameObject, bool>(func).Invoke;
            break;
        }
            case NGUIScriptHandler.OnDragStart:
                {
                    var script_lst = NGUIScriptListener.GetScript(gameObject);
                    script_lst.SetScriptFunc(type_str, func);
                    script_lst.onDragStart = LuaRgsHelper.MakeDelegateV<GameObject>(func).Invoke;
                }
                break;

            case NGUIScriptHandler.OnDrag:
                {
                    var script_lst = NGUIScriptListener.GetScript(gameObject);
                    script_lst.SetScriptFunc(type_str, func);
                    // onDrag passes the drag delta as a Vector2, hence InvokeVector2.
                    script_lst.onDrag = LuaRgsHelper.MakeDelegateV<GameObject, Vector2>(func).InvokeVector2;
                }
                break;

            // OnDragStop binds NGUI's onDragEnd.
            case NGUIScriptHandler.OnDragStop:
                {
                    var script_lst = NGUIScriptListener.GetScript(gameObject);
                    script_lst.SetScriptFunc(type_str, func);
                    script_lst.onDragEnd = LuaRgsHelper.MakeDelegateV<GameObject>(func).Invoke;
                }
                break;

            case NGUIScriptHandler.OnDragDropStart:
                {
                    // Drag-and-drop names are stored on a DragDropItem rather than on
                    // NGUIScriptListener, so RemoveScript clears them on that component.
                    var dragDropItem = DragDropItem.GetScript(gameObject);
                    dragDropItem.SetScriptFunc(type_str, func);
                    dragDropItem.onDragDropStart = LuaRgsHelper.MakeDelegateV<GameObject>(func).Invoke;
                }
                break;

            case NGUIScriptHandler.OnDragDropRelease:
                {
                    var dragDropItem = DragDropItem.GetScript(gameObject);
                    dragDropItem.SetScriptFunc(type_str, func);
                    dragDropItem.onDragDropRelease = LuaRgsHelper.MakeDelegateV<GameObject, GameObject>(func).Invoke;
                }
                break;

            // A name that parses but has no case above binds nothing.
            default:
                if (func != null)
                {
                    func.Dispose();
                    func = null;
                }
                break;
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GetScript(IntPtr L)
    {
        LuaRgsHelper.luaL_argcheck(L, 2, "Usage: GetScript(\"type\")");

        GameObject gameObject = LuaRgsHelper.GetGameObject(1);
        // Only NGUIScriptListener is searched, so functions stored on DragDropItem are not
        // returned. A missing object or listener passes null to PutVarObject.
        var lstner = gameObject != null ? GCOptimize.X_GetComponent<NGUIScriptListener>(gameObject) : null;
        LuaRgsHelper.PutVarObject(lstner != null ? lstner.GetScriptFunc(LuaRgsHelper.Get<string>(2)) : null);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int RemoveScript(IntPtr L)
    {
        LuaRgsHelper.luaL_argcheck(L, 2, "Usage: RemoveScript(\"type\")");

        GameObject gameObject = LuaRgsHelper.GetGameObject(1);

        if (gameObject == null)
        {
            LuaDLL.luaL_error(L, "invalid self to method: LuaToScriptObject:RemoveScript");
            return 0;
        }

        // Argument 2 is the handler name, parsed the same way as in SetScript.
        string type_str = LuaScriptMgr.GetString(L, 2);
        var e_type = (NGUIScriptHandler)Enum.Parse(typeof(NGUIScriptHandler), type_str);

        // Each component is checked on its own, and each switch only touches the names that
        // component owns. A component that is absent is skipped. Storing null disposes the
        // previous function through SetScriptFunc before the delegate is cleared.
        var dragDropItem = GCOptimize.X_GetComponent<DragDropItem>(gameObject);

        if (dragDropItem != null)
        {
            switch (e_type)
            {
                case NGUIScriptHandler.OnDragDropStart:
                    dragDropItem.SetScriptFunc(type_str, null);
                    dragDropItem.onDragDropStart = null;
                    break;

                case NGUIScriptHandler.OnDragDropRelease:
                    dragDropItem.SetScriptFunc(type_str, null);
                    dragDropItem.onDragDropRelease = null;
                    break;

                default:
                    break;
            }
        }

        var lstner = GCOptimize.X_GetComponent<NGUIScriptListener>(gameObject);

        if (lstner != null)
        {
            switch (e_type)
            {
                case NGUIScriptHandler.OnTooltip:
                    lstner.SetScriptFunc(type_str, null);
                    lstner.onTooltip = null;
                    break;

                case NGUIScriptHandler.OnDragStart:
                    lstner.SetScriptFunc(type_str, null);
                    lstner.onDragStart = null;
                    break;

                case NGUIScriptHandler.OnClick:
                    lstner.SetScriptFunc(type_str, null);
                    lstner.onClick = null;
                    break;

                case NGUIScriptHandler.OnPointerDown:
                    lstner.SetScriptFunc(type_str, null);
                    lstner.onPress = null;
                    break;

                case NGUIScriptHandler.OnDrag:
                    lstner.SetScriptFunc(type_str, null);
                    lstner.onDrag = null;
                    break;

                case NGUIScriptHandler.OnDragStop:
                    lstner.SetScriptFunc(type_str, null);
                    lstner.onDragEnd = null;
                    break;

                default:
                    break;
            }
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GetName(IntPtr L)
    {
        LuaRgsHelper.luaL_argcheck(L, 1, "Usage: GetName()");

        GameObject gameObject = LuaRgsHelper.GetGameObject(1);

        // A missing object raises an error and pushes nil; otherwise the object's name is pushed
        // as the single result.
        if (gameObject == null)
        {
            LuaDLL.luaL_error(L, "invalid self to method: LuaToScriptObject:GetName");
            LuaRgsHelper.PutNil();
        }
        else
        {
            LuaRgsHelper.Put<string>(gameObject.name);
        }

        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetDrawAlpha(IntPtr L)
    {
        LuaRgsHelper.luaL_argcheck(L, 2, "Usage: SetDrawAlpha(bool)");

        if (LuaRgsHelper.CheckTypes(1, typeof(UIWidget)))
        {
            UIWidget widget = LuaRgsHelper.GetComponent<UIWidget>(1);

            // The second argument is read as a float and assigned as the widget's alpha.
            widget.alpha = LuaRgsHelper.Get<float>(2);
        }
        else
        {
            LuaDLL.luaL_error(L, "invalid arguments to method: Component:SetDrawAlpha");
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetDrawDepth(IntPtr L)
    {
        LuaRgsHelper.luaL_argcheck(L, 2, "Usage: SetDrawDepth(int)");

        if (LuaScriptMgr.CheckTypes(L, 1, typeof(UIWidget)))
        {
            UIWidget widget = LuaRgsHelper.GetComponent<UIWidget>(1);

            // The second argument is read as an int and becomes the widget's draw depth.
            widget.depth = LuaRgsHelper.Get<int>(2);
        }
        else
        {
            LuaDLL.luaL_error(L, "invalid arguments to method: Component:SetDrawDepth");
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetVisible(IntPtr L) 
    {
        LuaRgsHelper.luaL_argcheck(L, 2, "Usage: SetVisible(bool)");

        // The component and the flag are both type-checked before use. Activation goes through
        // M5UITools.SetActive on the component's GameObject.
        if (LuaRgsHelper.CheckTypes(1, typeof(Component), typeof(bool)))
        {
            Component obj = LuaRgsHelper.Get<Component>(1);

            bool active = LuaRgsHelper.Get<bool>(2);

            M5UITools.SetActive(obj.gameObject, active);
        }
        else
        {
            LuaDLL.luaL_error(L, "invalid arguments to method: Component:SetVisible");
        }
        
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetBaseOnWidth(IntPtr L)
    {
        if (LuaScriptMgr.CheckTypes(L, 1, typeof(UIWidget)))
        {
            UIWidget widget = LuaRgsHelper.GetComponent<UIWidget>(1);

            // BasedOnWidth makes NGUI derive the height from the width using the widget's aspect
            // ratio. Argument 2 then supplies the new width.
            widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;

            widget.width = LuaRgsHelper.Get<int>(2);
        }
        else
        {
            LuaDLL.luaL_error(L, "invalid arguments to method: Component:SetBaseOnWidth");
        }

        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int SetBaseOnHeight(IntPtr L)
    {
        if (LuaScriptMgr.CheckTypes(L, 1, typeof(UIWidget)))
        {
            UIWidget widget = LuaRgsHelper.GetComponent<UIWidget>(1);

            // BasedOnHeight makes NGUI derive the width from the height. Argument 2 supplies the
            // new height.
            widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;

            widget.height = LuaRgsHelper.Get<int>(2);
        }
        else
        {
            LuaDLL.luaL_error(L, "invalid arguments to method: Component:SetBaseOnHeight");
        }

        return 0;
    }
}
