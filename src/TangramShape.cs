/*
 * A draggable puzzle piece that caches its transform and the polygon collider found on
 * shapePolygon. TangramScript tests that polygon against the puzzle sections, and Lua rotates the
 * piece through RotationZ.
 */
using UnityEngine;

[RequireComponent(typeof(DragDropItem))]
public class TangramShape : MonoBehaviour
{
    public GameObject shapePolygon;

    private DragDropItem draggable;

    private PolygonCollider2D polygon;

    private Vector3 mStartPosition;
    private float mStartRotation;

    private Transform mTrans;
    private bool mIsFadingOutline = true;

    void Awake()
    {
        draggable = GCOptimize.X_GetComponent<DragDropItem>(this);
        // The collider comes from shapePolygon, not from this object, so that object must carry
        // the PolygonCollider2D.
        polygon = GCOptimize.X_GetComponent<PolygonCollider2D>(this.shapePolygon);

        mTrans = transform;
        mStartPosition = mTrans.localPosition;
        mStartRotation = mTrans.localRotation.eulerAngles.z;
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public Transform cachedTransfrom
    {
        get
        {
            return mTrans;
        }
    }

    public DragDropItem Draggable
    {
        get
        {
            return draggable;
        }
    }

    public PolygonCollider2D Polygon
    {
        get
        {
            return polygon;
        }
    }

    public float Rotation
    {
        // Euler Z is reported in the 0–360 range, so a -90 rotation reads 270.
        get { return mTrans.localRotation.eulerAngles.z; }
    }

    public void RotationZ(float angle)
    {
        var rot = mTrans.localRotation;
        // Post-multiplying adds the angle about local Z: 30 followed by 45 ends at 75.
        mTrans.localRotation = rot * Quaternion.Euler(0, 0, angle);
    }
}
