/*
 * Lets Lua turn input on or off for any Component by toggling a collider on its GameObject. Enable
 * and Disable check that argument 1 is a Component and take its GameObject. They then get or
 * attach an InteractableComponent through CheckArg and set interactable on it. That helper keeps
 * the colliders found at setup and prefers the 3D Collider over Collider2D when both exist.
 */
using System;
using LuaInterface;
using NGUI.ToLua;
using UnityEngine;

namespace NGUI.ToLua
{
	internal class InteractableComponent : MonoBehaviour
	{
		[NonSerialized]
		private GameObject mGo;

		[NonSerialized]
		private Collider mCollider;

		[NonSerialized]
		private Collider2D mCollider2D;

		private void Awake()
		{
			// Colliders are cached in Awake (and when CheckArg adds the component), so a collider
			// added or replaced later is not seen.
			this.mGo = base.gameObject;
			this.mCollider = GCOptimize.X_GetComponent<Collider>(base.gameObject);
			this.mCollider2D = GCOptimize.X_GetComponent<Collider2D>(base.gameObject);
		}

		public bool interactable
		{
			get
			{
				if (this.mCollider != null)
				{
					return this.mCollider.enabled;
				}
				// With no collider of either kind the object reads as not interactable.
				return !(this.mCollider2D == null) && this.mCollider2D.enabled;
			}
			set
			{
				// With neither collider the assignment is a no-op, so Enable on a collider-less
				// object changes nothing.
				if (this.mCollider != null)
				{
					this.mCollider.enabled = value;
				}
				else if (this.mCollider2D != null)
				{
					this.mCollider2D.enabled = value;
				}
			}
		}

		internal static InteractableComponent CheckArg(GameObject GO_self)
		{
			// An existing helper is reused, so each GameObject gets at most one through this path.
			InteractableComponent interactableComponent = GCOptimize.X_GetComponent<InteractableComponent>(GO_self);
			if (interactableComponent == null)
			{
				interactableComponent = GO_self.AddComponent<InteractableComponent>();
				// On an inactive object AddComponent runs no Awake; the colliders are needed now.
				interactableComponent.Awake();
			}
			return interactableComponent;
		}
	}

	internal class LuaToInteractable
	{
		public LuaToInteractable()
		{
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int Enable(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 1, "Usage: Enable(\"void\")");
			// Any Component passes, so a Button or DragDropItem can be handed in as well.
			if (LuaRgsHelper.CheckTypes(1, typeof(Component)))
			{
				GameObject go = LuaRgsHelper.GetGameObject(1);
				InteractableComponent interactableComponent = InteractableComponent.CheckArg(go);
				interactableComponent.interactable = true;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method Component:Enable");
			}
			return 0;
		}

		[MonoPInvokeCallback(typeof(LuaCSFunction))]
		public static int Disable(IntPtr L)
		{
			LuaRgsHelper.luaL_argcheck(L, 1, "Usage: Disable(\"void\")");
			if (LuaRgsHelper.CheckTypes(1, typeof(Component)))
			{
				GameObject go = LuaRgsHelper.GetGameObject(1);
				InteractableComponent interactableComponent = InteractableComponent.CheckArg(go);
				interactableComponent.interactable = false;
			}
			else
			{
				LuaDLL.luaL_error(L, "invalid arguments to method Component:Disable");
			}
			return 0;
		}
	}
}
