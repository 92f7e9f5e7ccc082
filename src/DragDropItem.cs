using UnityEngine;
using LuaInterface;
using System.Collections.Generic;

/// <summary>
/// Attach this script to an object that you want to be draggable and droppable into containers.
/// </summary>
[AddComponentMenu("NGUI/Examples/Drag and Drop Item")]
public class DragDropItem : MonoBehaviour
{
	/// <summary>
	/// Delegate use to post dragging activity.
	/// Based on delegate funcitons of UIPopupList.
	/// </summary>
	public delegate void ObjectDelegate (GameObject go, GameObject obj);
	public delegate void VoidDelegate (GameObject go);

	/// <summary>
	/// Whether the icon will scale back once drag pressed.
	/// Based on UIWidget.cs.
	/// </summary>
	public bool smoothDragStart = true;

	/// <summary>
	/// Called back when this "dragging" stops.
	/// Based on delegate funcitons of UIPopupList.
	/// </summary>
	public ObjectDelegate onDragDropRelease;

    public VoidDelegate onDragDropStart;

	/// <summary>
	/// Set this instance or not. If it's set, this instance will stay instead of moving back.
	/// </summary>
	/// <value><c>true</c> is stay and <c>false</c> move back.</value>
	public bool StayWhenRelease { get; set;}

	/// <summary>
	/// Continue End/Release Drag action. don't reset it. don't reparent it.
    /// 自由拖动到范围外，停靠在自由拖动的位置上
	/// </summary>
	/// <value><c>true</c> is stay and <c>false</c> move back.</value>
	public bool StayDragFree { get; set;}

	/// <summary>
	/// Local position under the original parent, where the item returns on release.
	/// </summary>
	[System.NonSerialized]
	protected Vector3 mBasedStation = Vector3.zero;

	/// <summary>
	/// Items that are currently being dragged.
	/// 当前正在拖动的对象.
	/// </summary>
	public static List<DragDropItem> draggedItems = new List<DragDropItem>();

	/// <summary>
	/// Whether this instance is stay (not move back once release drag).
	/// Also mean whether it had reparent to root container.
	/// </summary>
	/// <value><c>true</c> if staying; otherwise, <c>false</c>.</value>
	public bool Staying { get { return DragDropRoot.root == mTrans.parent; } }

	// current pointer id
	int mDragID = -100;

	/// <summary>
	/// Cached transform.
	/// </summary>
	Transform mTrans;
	bool mIsDragging = false;
	bool mPressed = false;
	Transform mParent;
	Plane mPlane;
	Vector2 mDragStartOffset = Vector2.zero;
	Vector3 mLastPos;

	[System.NonSerialized]
	protected GameObject mGo;
	[System.NonSerialized]
	protected Collider mCollider;
	[System.NonSerialized]
	protected Collider2D mCollider2D;

	/// <summary>
	/// Whether it's interactable.
	/// Collider.enabled = false.
	/// And remain state while dragging.(Back and remain it interactable once release.)
	/// 是否可拖拽的.
	/// </summary>
	/// <value><c>true</c> if interactable; otherwise, <c>false</c>.</value>
	public bool interactable
	{
		get
		{
			// A 3D collider takes precedence; with no collider this reads false and setting does
			// nothing.
			if (mCollider != null)
				return mCollider.enabled;
			if (mCollider2D != null)
				return mCollider2D.enabled;
			return false;
		}
		set
		{
			if (mCollider != null)
			{
				mCollider.enabled = value;
			}
			else if (mCollider2D != null)
			{
				mCollider2D.enabled = value;
			}
		}
	}
	/// <summary>
	/// Holds the stored Lua functions, which are disposed on replacement and on destroy.
	/// </summary>
	private Dictionary<string, LuaFunction> callbackFunc = new Dictionary<string, LuaFunction>(5);
	protected virtual void Awake ()
	{
		mGo = gameObject;
		mTrans = transform;
        StayWhenRelease = false;
        StayDragFree = false;

		// Fetch from the get-go. OnDrop called on objects that don't have colliders causing trouble.
		mCollider = GCOptimize.X_GetComponent<Collider> ( this.gameObject );
		mCollider2D = GCOptimize.X_GetComponent<Collider2D> ( this.gameObject );
	}

	protected virtual void OnEnable () {}
	protected virtual void OnDisable ()
	{
		// Ends the drag on disable so the collider is re-enabled and the item leaves draggedItems.
		if (mIsDragging)
			StopDragging(UICamera.hoveredObject);
	}

    private void Start()
    {
		mGo = gameObject;
		mTrans = transform;
    }

	/// <summary>
	/// Record the offset between first press position and item's position.
	/// </summary>
	/// <param name="isPressed">If set to <c>true</c> this method is about pressed. Otherwise is released.</param>
	void OnPress (bool isPressed)
	{
		// Touch IDs -2 and -3 never press, start or move a drag.
		if ( UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 ) {
			return;
		}
        if (isPressed)
        {
            if (!mPressed)
            {
                mPressed = true;
                mLastPos = UICamera.lastHit.point;
                // The plane passes through the hit point and faces along the item's rotation, so
                // drags move the item within its own plane.
                mPlane = new Plane(mTrans.rotation * Vector3.back, mLastPos);
            }
        }
        else if (mPressed)
        {
            mPressed = false;
            // -100 means no pointer owns the drag; StartDragging claims the ID only then, so a
            // second finger cannot take over.
            mDragID = -100;
        }

		// Any press or release clears the flag, so dragging resumes only through OnDragStart.
		mIsDragging = false;
	}

	/// <summary>
	/// Start drag only when this method's OnDrag method is fired.
	/// </summary>
	protected virtual void OnDragStart ()
	{
		if ( UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 ) {
			return;
		}
		if ( !enabled || !mPressed ) {
			return;
		}
		StartDragging();
	}
	/// <summary>
	/// 开始拖动
	/// </summary>
	public virtual void StartDragging()
	{
		// Save the pressed camera's position.
		if (smoothDragStart) mDragStartOffset = UICamera.currentTouch.totalDelta;

		// Mark this item as being dragged.
		if (mDragID == -100) mDragID = UICamera.currentTouchID;

		// Reset dragging.
		if (!mIsDragging)
		{
			mIsDragging = true;
			OnDragDropStart();
		}
	}
	/// <summary>
	/// Actual dragging implementation.
	/// </summary>
	/// <param name="delta">Pointer delta.</param>
	void OnDrag (Vector2 delta)
	{
		if ( UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3 ) {
			return;
		}
		if (!enabled || mDragID != UICamera.currentTouchID)
			return;
		// Suppresses the click that would otherwise fire when the drag ends.
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;

		if (mIsDragging)
		{
			Vector2 currentCameraPos = UICamera.currentTouch.pos;
			// Subtracting the delta accumulated before the drag began keeps the item from jumping
			// by that distance.
			Ray currentRay = smoothDragStart ?
				UICamera.currentCamera.ScreenPointToRay(currentCameraPos - mDragStartOffset) :
				UICamera.currentCamera.ScreenPointToRay(currentCameraPos);

			float dist = 0f;

			if (mPlane.Raycast(currentRay, out dist))
			{
				Vector3 currentPos = currentRay.GetPoint(dist);
				Vector3 offset = currentPos - mLastPos;
                mLastPos = currentPos;


				if (offset.x != 0f || offset.y != 0f)
				{
					// Convert the world offset into the parent's local space (the root's, once
					// reparented to it; the original parent's when no root is set).
					Transform root = mTrans.parent;
					// Converting both the offset and the origin as points and then subtracting
					// cancels the root's translation but keeps its rotation and scale. With a root
					// world scale of 0.5, a world offset of (1,0,0) becomes a local offset of
					// (2,0,0).
					Vector3 localOffset = root.InverseTransformPoint(offset);
					Vector3 localOrigin = root.InverseTransformPoint(Vector3.zero);
					offset = localOffset - localOrigin;
				}

				mTrans.localPosition += offset;
			}
		}
	}

	protected virtual void OnDragEnd ()
	{
		if (!enabled || mDragID != UICamera.currentTouchID) return;
		StopDragging (UICamera.hoveredObject);
	}

	/// <summary>
	/// 终止拖动
	/// </summary>
	public void StopDragging(GameObject go = null)
	{
		// Stop the dragging process.
		if (mIsDragging)
		{
			mIsDragging = false;
			OnDragDropRelease(go);
		}
	}

	/// <summary>
	/// If it's drag-able (between gameobjects that had this script attached with box collider set)
	/// Reparent it to root (if it is not staying already)
	/// </summary>
	void OnDragDropStart ()
	{
		// Guards against duplicate entries if StartDragging runs twice.
		if ( !DragDropItem.draggedItems.Contains(this) ) {
			DragDropItem.draggedItems.Add (this);
		}
		// With the collider off, pointer raycasts reach what lies beneath, so the hovered object
		// on release is the drop surface.
		if ( mCollider != null ) {
			mCollider.enabled = false;
		}
		else if ( mCollider2D != null ) {
			mCollider2D.enabled = false;
		}

		// An item already under the root keeps its first recorded parent and station rather than
		// recording the root as home.
		if ( !Staying ) {
			//Remember parent choice (in case it'll return back)
			mParent = mTrans.parent;
			mBasedStation = mTrans.localPosition;
			if (DragDropRoot.root != null) {
				// Reparent to the dragging layer.
				mTrans.parent = DragDropRoot.root;
			}
		}

		// Flattens z so the item sits on the root's plane.
		Vector3 po = mTrans.localPosition;
		po.z = 0f;
		mTrans.localPosition = po;

        if(onDragDropStart != null)
            onDragDropStart(mGo);
		// Notify likely parents that the parent has been changed.
		NGUITools.MarkParentAsChanged ( this.gameObject );
	}

	/// <summary>
	/// If it's drag-able (between gameobjects that had this script attached with box collider set)
	/// Reparent it back (if StayWhenRelease is set to false, or do nothing)
	/// </summary>
	/// <param name="surface">Surface.</param>
	void OnDragDropRelease ( GameObject surface )
	{
		// Re-enabled before the release callback runs, so handlers see the item as interactable.
		if ( mCollider != null ) {
			mCollider.enabled = true;
		}
		else if ( mCollider2D != null ) {
			mCollider2D.enabled = true;
		}
        if (surface != null)
        {
            // Item has been dropped onto a new surface.
            if (onDragDropRelease != null)
                onDragDropRelease(mGo, surface);
        }
        else if(surface == null && StayDragFree)
        {
            // The station moves only if the parent has a clipping panel; otherwise it keeps its
            // old value.
            SnapToStation(mTrans.position,true);
        }

        // With StayWhenRelease set, the item stays under the drag root where it was dropped.
        if (!StayWhenRelease)
        {
            mTrans.parent = mParent;//维护正确的hirechy
			Vector3 mb = mBasedStation;
			mb.z = 0f;
            mTrans.localPosition = mb;
            mTrans.localRotation = Quaternion.identity;
        }

		NGUITools.MarkParentAsChanged ( this.gameObject );

		OnDragDropEnd();
	}

	/// <summary>
	/// Sends the item home even if StayWhenRelease was set.
	/// </summary>
	public void RecycleStation()
	{
		StayWhenRelease = false;
		if (!StayWhenRelease)
		{
			mTrans.parent = mParent;
			Vector3 mb = mBasedStation;
			mb.z = 0f;
			mTrans.localPosition = mb;
			mTrans.localRotation = Quaternion.identity;
		}
		
		NGUITools.MarkParentAsChanged ( this.gameObject );
	}
	public void SnapToStation (Vector3 worldPos, bool constraint)
	{
		// Does nothing until a drag has recorded a parent.
		if (mParent != null) {
			Matrix4x4 parentMatrix = mParent.worldToLocalMatrix;
			Vector3 stationPos = parentMatrix.MultiplyPoint3x4 ( worldPos );
            if(!constraint)
            {
                mBasedStation = stationPos;
            }
            else
            {
                UIPanel panel = GCOptimize.X_GetComponent<UIPanel>(mParent);
                if(panel != null && panel.clipping != UIDrawCall.Clipping.None)
                {
                    // The item's own bounds are re-centred on the station, so the offset keeps the
                    // whole widget inside the clip area.
                    Bounds b = NGUIMath.CalculateRelativeWidgetBounds(mTrans);
                    b.center = stationPos;
                    Vector3 constrainOffset = panel.CalculateConstrainOffset(b.min, b.max);
                    mBasedStation = stationPos + constrainOffset;
                }
            }
        }
	}

	/// <summary>
	/// Remove this item from the list of currently dragged items on drag release.
	/// </summary>
	void OnDragDropEnd () { DragDropItem.draggedItems.Remove (this); }

	protected void OnApplicationFocus (bool focus)
	{
		// Losing focus ends the drag with no surface, so no drop callback fires.
		if (!focus) StopDragging (null);
	}

    private void OnDestroy()
    {
        onDragDropStart = null;
        onDragDropRelease = null;
        ClearScriptFunc();
    }
    /// <summary>
    /// Adds the component if it is missing, so a valid object never yields null.
    /// </summary>
    public static DragDropItem GetScript(UnityEngine.GameObject go)
    {	
        DragDropItem comp = GCOptimize.X_GetComponent<DragDropItem>(go);
        if ( comp == null ){
            comp = go.AddComponent<DragDropItem>();
        }
        return comp;
    }
    public void SetScriptFunc(string k,LuaFunction func)
    {
        LuaFunction temp = null;
        // Disposes the function previously stored under the key before storing the new one.
        if(callbackFunc.TryGetValue(k,out temp))
        {
            if (temp != null)
            {
                temp.Dispose();
                temp = null;
            }
            callbackFunc[k] = func;
        }
        else
            callbackFunc.Add(k,func);
    }
    private void ClearScriptFunc()
    {
        var ie = callbackFunc.GetEnumerator();
        while (ie.MoveNext())
        {
            LuaFunction temp = ie.Current.Value;
            if (temp != null)
            {
                temp.Dispose();
                temp = null;
            }
        }
        callbackFunc.Clear();
    }
}
