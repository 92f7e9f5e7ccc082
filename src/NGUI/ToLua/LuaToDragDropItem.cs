/*
 * Registers DragDropItem as a Lua class named "DragDropItem" under Component, with script hooks,
 * two actions and four properties, one of them read-only. Most handlers fetch argument 1 as a
 * DragDropItem and raise a Lua error when it is null. The getters then still push false, so both
 * branches push one value. Property setters read the new value from argument 3, matching the
 * object, key, value order in which LuaToPrivedex.newindex calls setters; argument 2 is not read.
 */
using System;
using LuaInterface;
using NGUI.ToLua;
using UnityEngine;

namespace NGUI.ToLua
{
	public class LuaToDragDropItem
	{
		public const string TypeOfDragDropItem = "DragDropItem";

		public LuaToDragDropItem()
		{
		}

		public static void Register(IntPtr L)
		{
			using (LuaRgsHelper.RgsClass<DragDropItem, Component>(LuaToDragDropItem.TypeOfDragDropItem))
			{
				LuaRgsHelper.ClassType<DragDropItem>();
				LuaRgsHelper.FunctionX("SetScript", new LuaCSFunction(LuaToScriptObject.SetScript));
				LuaRgsHelper.FunctionX("GetScript", new LuaCSFunction(LuaToScriptObject.GetScript));
				LuaRgsHelper.FunctionX("RecycleStation", new LuaCSFunction(LuaToDragDropItem.DragDropItem_RecycleStation));
				LuaRgsHelper.FunctionX("SnapToStation", new LuaCSFunction(LuaToDragDropItem.DragDropItem_SnapToStation));
				LuaRgsHelper.PropertyX("interactable", new LuaCSFunction(LuaToDragDropItem.get_Interactable), new LuaCSFunction(LuaToDragDropItem.set_Interactable));
				LuaRgsHelper.PropertyX("StayWhenRelease", new LuaCSFunction(LuaToDragDropItem.get_StayWhenRelease), new LuaCSFunction(LuaToDragDropItem.set_StayWhenRelease));
				// Staying has no setter, so Lua can read it but has no handler to assign it.
				LuaRgsHelper.PropertyX("Staying", new LuaCSFunction(LuaToDragDropItem.get_Staying), null);
				LuaRgsHelper.PropertyX("StayDragFree", new LuaCSFunction(LuaToDragDropItem.get_StayDragFree), new LuaCSFunction(LuaToDragDropItem.set_StayDragFree));
				LuaRgsHelper.PropertyX("GO_index", new LuaCSFunction(LuaToGameObject.get_GO_gameId), new LuaCSFunction(LuaToGameObject.set_GO_gameId));
				LuaRgsHelper.PropertyX("GO_depth", new LuaCSFunction(LuaToGameObject.get_GO_depth), new LuaCSFunction(LuaToGameObject.set_GO_depth));
			}
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int get_StayDragFree(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.StayDragFree");
				LuaRgsHelper.Put<bool>(false);
			}
			else
			{
				LuaRgsHelper.Put<bool>(dragDropItem.StayDragFree);
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int set_StayDragFree(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.StayDragFree");
			}
			else
			{
				dragDropItem.StayDragFree = LuaRgsHelper.Get<bool>(3);
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int DragDropItem_RecycleStation(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.RecycleStation");
			}
			else
			{
				// RecycleStation takes no arguments from Lua beyond the item itself.
				dragDropItem.RecycleStation();
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int DragDropItem_SnapToStation(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.SnapToStation");
			}
			else
			{
				// Argument 2 is read as a Vector3 target position through LuaScriptMgr.
				Vector3 targetPos = LuaScriptMgr.GetVector3(L, 2);
				bool withoutAnim = false;
				// Argument 3 is optional; when it is absent, withoutAnim stays false. Example:
				// item:SnapToStation(pos) passes false, while item:SnapToStation(pos, true) passes
				// true.
				if (LuaRgsHelper.IsArg(3))
				{
					withoutAnim = LuaRgsHelper.Get<bool>(3);
				}
				// Both values go straight to DragDropItem.SnapToStation; no position check is made
				// here.
				dragDropItem.SnapToStation(targetPos, withoutAnim);
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int get_Staying(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.Staying");
				LuaRgsHelper.Put<bool>(false);
			}
			else
			{
				LuaRgsHelper.Put<bool>(dragDropItem.Staying);
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int get_StayWhenRelease(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.backWhenRelease");
				LuaRgsHelper.Put<bool>(false);
			}
			else
			{
				// Example: item.StayWhenRelease = true reaches set_StayWhenRelease with true at
				// argument 3, and a later read returns it here.
				LuaRgsHelper.Put<bool>(dragDropItem.StayWhenRelease);
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int set_StayWhenRelease(IntPtr L)
		{
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem == null)
			{
				LuaDLL.luaL_error(L, "invalid arguments to method: DragDropItem.backWhenRelease");
			}
			else
			{
				dragDropItem.StayWhenRelease = LuaRgsHelper.Get<bool>(3);
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int get_Interactable(IntPtr L)
		{
			// Unlike the other getters, a null item yields nil with no Lua error, so scripts can
			// test for nil.
			DragDropItem dragDropItem = LuaRgsHelper.Get<DragDropItem>(1);
			if (dragDropItem != null)
			{
				LuaRgsHelper.Put<bool>(dragDropItem.interactable);
			}
			else
			{
				LuaRgsHelper.PutNil();
			}
			return 1;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		private static int set_Interactable(IntPtr L)
		{
			// This setter resolves the item through the GameObject of argument 1 and GetComponent
			// instead of Get<DragDropItem>. A missing component is ignored silently and nothing is
			// raised.
			GameObject self = LuaRgsHelper.GetGameObject(1);
			DragDropItem dragDropItem = GCOptimize.X_GetComponent<DragDropItem>(self);
			if (dragDropItem != null)
			{
				bool interactable = LuaRgsHelper.Get<bool>(3);
				dragDropItem.interactable = interactable;
			}
			return 0;
		}
	}
}
