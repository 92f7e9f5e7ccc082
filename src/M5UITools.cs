/*
 * Gathers static GameObject helpers: activation that can spread to children, destruction that
 * works both in play mode and in the editor, a component search up the parent chain, and saving
 * and loading byte files under Application.persistentDataPath. SetActive hands off to Activate or
 * Deactivate, and Activate recurses through children only in compatibility mode.
 */
using UnityEngine;

public class M5UITools
{
	[System.Diagnostics.DebuggerHidden]
	[System.Diagnostics.DebuggerStepThrough]
	static public bool GetActive (GameObject go)
	{
		// Unity's bool conversion makes a null or destroyed object count as inactive; otherwise
		// the object and every parent must be active.
		return go && go.activeInHierarchy;
	}

	[System.Diagnostics.DebuggerHidden]
	[System.Diagnostics.DebuggerStepThrough]
	static public void SetActiveSelf (GameObject go, bool state) { go.SetActive(state); }

	static private void Activate (Transform t) { Activate(t, false); }

	/// <summary>
	/// Recursively activate the specified game object and its children.
	/// </summary>

	static private void Activate (Transform t, bool compatibilityMode)
	{
		SetActiveSelf(t.gameObject, true);

		// In compatibility mode the children are switched on only when none of them is already
		// active; for a parent whose children are A (inactive) and B (active), only the parent is
		// activated.
		if (compatibilityMode)
		{
            for (int ix = 0; ix < t.childCount; ++ix)
            {
                Transform node = t.GetChild(ix);
                if (node.gameObject.activeSelf)
                {
                    return;
                }
            }

			// Each child repeats the same check on its own children.
			for (int ix = 0; ix < t.childCount; ++ix)
			{
                Transform node = t.GetChild(ix);
				Activate(node, true);
			}
		}
	}

	/// <summary>
	/// Deactivate the specified game object.
	/// </summary>

	static private void Deactivate (Transform t) { SetActiveSelf(t.gameObject, false); }

	/// <summary>
	/// Set the active state of the specified game object and its children.
	/// </summary>

	static public void SetActive (GameObject go, bool state) { SetActive(go, state, true); }

	/// <summary>
	/// Set the active state of the object.
	/// </summary>

	static public void SetActive (GameObject go, bool state, bool compatibilityMode)
	{
		if (go)
		{
			if (state)
			{
				Activate(go.transform, compatibilityMode);
			}
			else
			{
				// Only the object itself is switched off; its children keep their own flags but
				// stop being active in the hierarchy.
				Deactivate(go.transform);
			}
		}
	}

	static public void DestroyGameObject (UnityEngine.Object obj)
	{
		if (obj)
		{
			// A Transform cannot be destroyed on its own, so its whole GameObject is destroyed
			// instead.
			if (obj is Transform)
			{
				var t = obj as Transform;
				var o = t.gameObject;
				if (Application.isPlaying)
                {
                    // Unparenting first removes the object from the hierarchy at once, because
                    // Destroy is deferred to the end of the frame.
                    t.parent = null;
					MonoBehaviour.Destroy(o);
				}
				else
				{
					GameObject.DestroyImmediate(o);
				}
			}
			else if (obj is GameObject)
			{
				var o = obj as GameObject;
                Transform t = o.transform;
				if (Application.isPlaying)
                {
                    t.parent = null;
					MonoBehaviour.Destroy(o);
				}
				else
				{
					GameObject.DestroyImmediate(o);
				}
            }
			else
			{
				if (Application.isPlaying)
				{
					MonoBehaviour.Destroy(obj);
				}
				else
				{
					GameObject.DestroyImmediate(obj);
				}
			}
        }
    }

    static public T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;
		// The object's own component wins; otherwise the nearest ancestor that has one, or null if
		// none does.
		T comp = go.GetComponent<T>();

		if (comp == null)
		{
			Transform t = go.transform.parent;

			while (t != null && comp == null)
			{
				comp = t.gameObject.GetComponent<T>();
				t = t.parent;
			}
		}
		return comp;
	}

	static public bool fileAccess { get { return true; } }


    static public bool Save(string fileName, byte[] bytes)
    {
		if (!fileAccess) return false;

        string path = Application.persistentDataPath + "/" + fileName;

        // Null bytes mean delete: any existing file is removed, and true is returned even when
        // there was no file.
        if (bytes == null)
        {
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            return true;
        }

		System.IO.FileStream file = null;

		// File.Create overwrites an existing file; only a failure to open it is caught and turned
		// into false, while an error during Write propagates.
		try { file = System.IO.File.Create(path); }
		catch (System.Exception ex) { Debug.LogError(ex.Message); return false; }

		file.Write(bytes, 0, bytes.Length);
        file.Close();
        return true;
	}

	static public byte[] Load(string fileName)
    {
		if (!fileAccess) return null;

        string path = Application.persistentDataPath + "/" + fileName;

        if (System.IO.File.Exists(path))
        {
            // A missing file gives null.
            return System.IO.File.ReadAllBytes(path);
        }
		return null;
	}
}
