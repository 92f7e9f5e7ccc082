using UnityEngine;

/// <summary>
/// Simple script showing how items are reparented when dropped onto containers using DragDropItem class.
/// </summary>
[AddComponentMenu("NGUI/Examples/Drag and Drop Surface")]
public class DragDropSurface : MonoBehaviour
{
	/// <summary>
	/// Drops do nothing here; DragDropItem reports the hovered surface through onDragDropRelease.
	/// </summary>
	void OnDrop (GameObject go) { }
}
