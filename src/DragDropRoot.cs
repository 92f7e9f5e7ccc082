using UnityEngine;

/// <summary>
/// Attach this script as a parent of your UI elements that want to have multiple sibling panels
/// animate at the same time (for example, multiple panels of a scrollable inventory).
/// Example script showing how items are reparented when dropped onto containers using DragDropItem class.
/// </summary>
[AddComponentMenu("NGUI/Examples/Drag and Drop Root")]
public class DragDropRoot : MonoBehaviour
{
	/// <summary>
	/// The transform of reference to reparent while dragging.
	/// </summary>
	public static Transform root;

	/// <summary>
	/// The last enabled root wins, since enabling overwrites the static reference.
	/// </summary>
	void OnEnable () { root = transform; }

	/// <summary>
	/// Only clears the reference if it still points here, so another enabled root stays registered.
	/// </summary>
	void OnDisable () { if (root == transform) root = null; }
}
