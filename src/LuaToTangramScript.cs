/*
 * Exposes TangramScript and TangramShape to Lua through LuaRgsHelper. Each class is registered
 * inside a using block over its RgsClass handle, and members are declared within that scope. Each
 * callback reads its arguments by stack position, starting at 1, and returns how many values it
 * pushed.
 */
using System;

using LuaInterface;
using UnityEngine;

#region LuaToUnity
public class LuaToTangramScript
{
    public const string TypeOfTangramShape = "TangramShape";
    public const string TypeOfTangramScript = "TangramScript";

    public static void Register(IntPtr L)
    {
        using (var rgs = LuaRgsHelper.RgsClass<TangramScript, Component>(TypeOfTangramScript))
        {
            LuaRgsHelper.ClassType<TangramScript>();

            LuaRgsHelper.FunctionX("GetShapeSection", TangramScript_GetShapeSection);
        }

        using (var rgs = LuaRgsHelper.RgsClass<TangramShape, Component>(TypeOfTangramShape))
        {
            LuaRgsHelper.ClassType<TangramShape>();

            LuaRgsHelper.FunctionX("RotationZ", TangramShape_RotationZ);

            // GO_index reuses the generic GameObject accessors; GO_name gets a null setter, so Lua
            // can only read it.
            LuaRgsHelper.PropertyX("GO_index", LuaToGameObject.get_GO_gameId, LuaToGameObject.set_GO_gameId);
            LuaRgsHelper.PropertyX("GO_name", get_GO_name, null);
        }
    }

    #region Class Methods
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_GO_name(IntPtr L)
    {
        // Argument 1 is read as a GameObject, and its name is pushed as the one result.
        var one = LuaRgsHelper.GetGameObject(1);
        LuaRgsHelper.Put<string>(one.name);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TangramShape_RotationZ(IntPtr L)
    {
        var one = LuaRgsHelper.Get<TangramShape>(1);
        var angle = LuaRgsHelper.Get<float>(2);
        // The angle is added to the current local Z rotation, not set absolutely; nothing is
        // pushed.
        one.RotationZ(angle);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int TangramScript_GetShapeSection(IntPtr L)
    {
        var script = LuaRgsHelper.Get<TangramScript>(1);
        var shape = LuaRgsHelper.Get<TangramShape>(2);
        // Pushes the slot object of the first section holding all of the shape's polygon points,
        // or null when none does.
        GameObject slot = script.GetShapeSection(shape.Polygon);
        LuaRgsHelper.Put<GameObject>(slot);
        return 1;
    }
    #endregion

    static LuaCSFunction ECall_CS2LuaObject;
    static LuaCSFunction ECall_CS2LuaValue;
    static LuaCSFunction ECall_LuaObject2CS;
    static LuaCSFunction ECall_LuaValue2CS;
    static LuaCSFunction ECall_LuaObjectGen2CS;
}
#endregion
