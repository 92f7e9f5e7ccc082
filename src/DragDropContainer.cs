using UnityEngine;

/// <summary>
/// Example script showing how items are reparented when dropped onto containers using DragDropItem class.
/// </summary>
[AddComponentMenu("NGUI/Examples/Drag and Drop Container")]
public class DragDropContainer : MonoBehaviour
{
	/// <summary>
	/// Transform for reference of reparenting item.
	/// </summary>
	public Transform reparentTarget;

	/// <summary>
	/// Initialize container:
	/// * Set root transform as reparent reference if not assigned.
	/// </summary>
	protected virtual void Start ()
	{
		// Without an assigned target, items reparent under this container's own transform.
		if (reparentTarget == null)
			reparentTarget = transform;
	}
}
