using System;
using UnityEngine;

/// <summary>
/// Holds the target slot colliders, one per child of "Sys", and matches shapes to them by their
/// vertices.
/// </summary>
public class TangramScript : MonoBehaviour
{
    private bool mIsSolved;
    private Transform mSysTrans;
    private PolygonCollider2D[] puzzleSections = new PolygonCollider2D[0];
    private int[] polyFill = new int[16];
    private GameObject[] puzzleObjects = new GameObject[0];

    void Awake()
    {
        // Needs a child named "Sys"; if it is missing, the next line throws.
        mSysTrans = transform.Find("Sys");

        int num_k = mSysTrans.childCount;
        puzzleObjects = new GameObject[num_k];
        puzzleSections = new PolygonCollider2D[num_k];
        for (int k = 0; k < num_k; k++)
        {
            var one = mSysTrans.GetChild(k).gameObject;
            puzzleObjects[k] = one;
            // The slot at index k stays paired with child k; GetMagnet depends on this.
            puzzleSections[k] = GCOptimize.X_GetComponent<PolygonCollider2D>(one);
        }

        Array.Clear(polyFill, 0, polyFill.Length);
    }

    public bool IsSolved
    {
        get { return mIsSolved; }
    }

    /// <summary>
    /// Tests if this shape is overlapping another shape
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="otherShape"></param>
    /// <returns></returns>
    private bool IsOverlappingOtherShape(TangramShape shape, TangramShape otherShape)
    {
        for (int i = 0; i < shape.Polygon.points.Length; i++)
        {
            var realVec = shape.cachedTransfrom.TransformPoint(shape.Polygon.points[i]);
            if (otherShape.Polygon.OverlapPoint(realVec))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks if the shape is contained within the puzzle
    /// </summary>
    /// <param name="shape"></param>
    /// <returns>True if the shape is contained</returns>
    public bool IsContained(TangramShape shape)
    {
        // The shape must lie inside one of the sections. With no sections it returns false.
        foreach (PolygonCollider2D section in puzzleSections)
        {
            if (this.IsContained(shape.Polygon, section))
            {
                return true;
            }
        }
        return false;
    }
    
    public GameObject GetShapeSection(PolygonCollider2D shape)
    {
        // Test the sections it fits in
        for (int k = 0, sectionCount = puzzleSections.Length; k < sectionCount; k++)
        {
            PolygonCollider2D section = puzzleSections[k];
            if (!this.IsContained(shape, section))
            {
                continue;
            }

            // Returns the object for the first section, in child order, that contains every vertex
            // of the shape.
            return GetMagnet(k);
        }

        return null;
    }
    
    GameObject GetMagnet(int index)
    {
        int len = puzzleObjects.Length;
        if (index >= 0 && index < len)
        {
            return puzzleObjects[index];
        }
        return null;
    }

    /// <summary>
    /// Check if the shape fits within a section of the puzzle
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="puzzleSection"></param>
    /// <returns>True if it fits into a section</returns>
    private bool IsContained(PolygonCollider2D shape, PolygonCollider2D puzzleSection)
    {
        // Only the vertices are tested in world space, so edges that cross out of the section
        // between vertices still count as contained.
        foreach (Vector2 point in shape.points)
        {
            Vector3 realVec = shape.transform.TransformPoint(point);
            if (!puzzleSection.OverlapPoint(realVec))
            {
                return false;
            }
        }
        return true;
    }
}
