// Stand-in for NGUI's UIWidget: size, depth, alpha and the draw call of a visible widget with a texture.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;
    public Color color = Color.white;
    public Material material;
    public bool autoResizeBoxCollider;
    [System.NonSerialized] public UIDrawCall drawCall;

    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth == value) return;
            mDepth = value;
            if (drawCall) UIDrawCall.Rebuild();
        }
    }

    public float alpha { get { return color.a; } set { color.a = value; } }

    public int width
    {
        get { return mWidth; }
        // This stub enforces no minimum, unlike NGUI, which raises a width below the widget's
        // minimum width to that minimum.
        set
        {
            mWidth = value;
            if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            mHeight = value;
            if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
        }
    }

    public Transform cachedTransform { get { return transform; } }

    public void SetDimensions(int w, int h)
    {
        width = w;
        height = h;
    }

    public virtual Texture mainTexture
    {
        get { return material != null ? material.mainTexture : null; }
        // Assignment is ignored in this stub, unlike NGUI, whose base UIWidget setter throws
        // NotImplementedException.
        set { }
    }

    // The widget's corners in its local space (centred pivot): bottom-left, top-left, top-right, bottom-right.
    public Vector3[] localCorners
    {
        get
        {
            float x = mWidth * 0.5f, y = mHeight * 0.5f;
            return new[] { new Vector3(-x, -y), new Vector3(-x, y), new Vector3(x, y), new Vector3(x, -y) };
        }
    }

    // Size follows the texture: 1 unit a texel.
    public virtual void MakePixelPerfect()
    {
        var tex = mainTexture;
        if (tex == null) return;
        mWidth = tex.width;
        mHeight = tex.height;
    }

    protected virtual void OnEnable() { }

    protected virtual void LateUpdate()
    {
        drawCall = UIDrawCall.Refresh(drawCall, this, alpha > 0f ? mainTexture : null);
    }

    protected virtual void OnDisable()
    {
        drawCall = UIDrawCall.Refresh(drawCall, this, null);
    }
}
