/*
 * Turns an NGUI UITexture into a paint surface backed by a TextureDrawingAux. A mask texture named
 * by fileUri is loaded from the shared texture pool, either at once or across frames, through the
 * Dirty, Async and Done states. When loading reaches Done, Update repaints: the mask goes to the
 * aux and to the material as _DoodleTex, and the aux texture is shown on the widget. Touch input
 * then draws into the aux. OnPress maps the touch to canvas coordinates and applies the current
 * mode at one point. OnDragStart locks the fill area for stroke modes, and OnDrag draws segments
 * from the last point to the current one.
 */
using UnityEngine;

public class PaintingCanvas : MonoBehaviour
{
    public enum Mode
    {
        /// <summary>
        /// Values start at 1 and also serve as indices into auxOfThreshold.
        /// </summary>
        Pencil = 1,
        Eraser,
        FloodFill,
        PatternFill,
        TextureFill,
    }


    /// <summary>
    /// Indexed by the raw mode int, so index 0 belongs to no Mode; SetDrawingMode accepts values 0
    /// to 5 from this table.
    /// </summary>
    private static int[] auxOfThreshold = new int[] {
		144,
		160,
		128,
		160,
		144,
		128,
	};

    private TextureDrawingAux textureDrawingAux;
    private Mode drawingMode = Mode.FloodFill;
    private int drawingSize = 12;
    private Color32 drawingColor = new Color32( 251, 249, 239, 255 );
    private Color eraseColor = new Color32( 251, 249, 239, 255 );

    /// <summary>
    /// The aux is created at construction, so it exists before Awake and before any public setter
    /// runs.
    /// </summary>
    private PaintingCanvas()
        : base()
    {
        textureDrawingAux = new TextureDrawingAux();
    }

    private Vector2 pencilFrom;
    private Vector2 pencilTo;

    [HideInInspector][SerializeField] protected string mUri;
    /// <summary>
    /// When false, the mask is loaded synchronously on the first check.
    /// </summary>
    [HideInInspector][SerializeField] protected bool mAsync = false;
    [HideInInspector][SerializeField] protected UITexture mTexture;

    private Vector2 mLastPos;
    private float mPixelSizeAjustment = 1f;
    /// <summary>
    /// The value -100 means no touch owns the drag. OnDragStart takes the first touch ID, and
    /// release resets it.
    /// </summary>
    private int mDragID = -100;

    private bool mIsDragging = false;
    private bool mPressed = false;
    [System.NonSerialized] private GameObject mGo;
    [System.NonSerialized] private Transform mTrans;
    [System.NonSerialized] private StretchedSticker mPixelSticker;

    private void Awake()
    {
        mGo = gameObject;
        mTrans = GCOptimize.X_GetComponent<Transform>(this);

        if ( mTexture == null )
        {
            mTexture = GCOptimize.X_GetComponent<UITexture>(this);
        }
    }

    private void Start()
    {
        mGo = gameObject;
        mTrans = GCOptimize.X_GetComponent<Transform>(this);

        // Without a DelegateSticker widget container, mPixelSticker stays null and touches are
        // mapped without the half-size shift.
        mPixelSizeAjustment = UIRoot.GetPixelSizeAdjustment(mGo);

        if ( mPixelSticker == null )
        {
            GameObject widgetContainer = null;
            DelegateSticker delegateSticker = GCOptimize.X_GetComponent<DelegateSticker>(this);
            if ( delegateSticker != null )
            {
                widgetContainer = delegateSticker.widgetContainer;
            }
            mPixelSticker = widgetContainer == null ? null : GCOptimize.X_GetComponent<StretchedSticker>(widgetContainer);
        }
    }

    private enum State
    {
        Dirty,
        Async,
        Done,
    }

    /// <summary>
    /// Starts as Dirty, the enum default, so a serialized mUri is loaded on the first Update.
    /// </summary>
    [System.NonSerialized] private State mState;

    public string fileUri
    {
        get
        {
            return mUri;
        }

        set
        {
            // Assigning the same URI is a no-op, so it triggers no reload.
            if (mUri == value)
            {
                return;
            }
            mUri = value;
            mState = State.Dirty;
        }
    }

    public Texture maskTexture
    {
        get
        {
            // Reading this property can advance loading, because GetMaskTexture calls
            // VerifyMaskTexture while the state is not Done.
            var texture = GetMaskTexture();
            if (texture != null)
            {
                return texture;
            }
            return null;
        }

        set
        {
        }
    }

    public Texture2D drawTexture
    {
        get
        {
            if ( textureDrawingAux == null )
            {
                return null;
            }
            return textureDrawingAux.Texture;
        }
    }

    [System.NonSerialized] private AssetPool.Cache mCache;

    public int depth 
    { 
        get
        {
            if ( mTexture != null )
            {
                return mTexture.depth;
            }
            return 0;
        }

        set
        {
            if ( mTexture != null )
            {
                mTexture.depth = value;
            }
        }
    }

    private void Update()
    {
        if (mState != State.Done)
        {
            VerifyMaskTexture();
            // The repaint is flagged on the frame that loading finishes, whether it succeeded or
            // failed; MarkRepaint returns early when no Texture2D mask is present.
            if (mState == State.Done)
            {
                mLazyMarkRepaint = true;
            }
        }

        if (mLazyMarkRepaint)
        {
            MarkRepaint();
        }
    }

    [System.NonSerialized] private bool mLazyMarkRepaint = false;

    private void MarkRepaint()
    {
        // Cleared first, so a repaint that finds no mask is not retried each frame.
        mLazyMarkRepaint = false;

        var maskTexture = GetMaskTexture() as Texture2D;
        if (maskTexture == null)
        {
            return;
        }

        // Mask data reaches the aux before its texture becomes the widget's main texture and the
        // material receives the same mask.
        textureDrawingAux.PrepareMaskData( maskTexture );

        if ( mTexture != null )
        {
            mTexture.mainTexture = textureDrawingAux.Texture;
            mTexture.MakePixelPerfect();
            var mat = mTexture.material;
            if ( mat != null )
            {
                mat.SetTexture( "_DoodleTex", maskTexture );
            }
        }
    }

    private void VerifyMaskTexture()
    {
        // With no URI, the state finishes at once with no cache, so GetMaskTexture returns null.
        if (mUri == null || mUri.Length == 0)
        {
            mState = State.Done; 
            mCache = null;
            return;
        }

        // The synchronous path reaches Done in a single call.
        if (!mAsync)
        {
            mState = State.Done; 
            var pool = AssetPoolManager.mTexturesPool;
            if (pool != null)
            {
                mCache = pool.Load(mUri);
            }
            return;
        }
        else if (mState == State.Dirty)
        {
            mState = State.Async;
            var pool = AssetPoolManager.mTexturesPool;
            if (pool != null)
            {
                mCache = pool.LoadAsync(mUri);
            }
        }

        if (mCache == null)
        {
            mState = State.Done;
            return;
        }

        // None starts the cache loading, and Done or Fail ends the wait. Any other state stays
        // Async and is polled again on the next Update.
        switch (mCache.state)
        {
            case AssetPool.CacheState.None:
                mCache.LoadAsync();
                break;
            case AssetPool.CacheState.Done:
            case AssetPool.CacheState.Fail:
                mState = State.Done;
                break;
        }
    }

    private Texture GetMaskTexture()
    {
        // Once Done, mCache.Load() runs before the asset is read. While loading is still in
        // progress, the asset is returned as is and may be null.
        if (mState == State.Done)
        {
            if (mCache == null)
            {
                return null;
            }

            mCache.Load();
            return mCache.asset as Texture;
        }
        else
        {
            VerifyMaskTexture();
            if (mState == State.Done)
            {
                mLazyMarkRepaint = true;
            }
            if (mCache == null)
            {
                return null;
            }
            return mCache.asset as Texture;
        }
    }

    public void SetDrawingColor( Color32 color )
    {
        drawingColor = color;
    }

    public void SetDrawingMode( int m )
    {
        // The int is cast without a check and also picks the threshold. For example, 3 (FloodFill)
        // selects auxOfThreshold[3], and an m above 5 throws IndexOutOfRangeException.
        drawingMode = (Mode)m;
        textureDrawingAux.Threshold = auxOfThreshold[m];
    }

    public void SetPatternTexture( string file )
    {
		Texture2D tex = Waste.AssetBundleManager.Load<Texture2D>( file );
		// A missing asset returns without touching the aux.
		if ( tex == null )
		{
			return;
		}

        textureDrawingAux.PreparePatternData( tex );
    }

    public void SetSoftTexture( string file )
    {
		Texture2D tex = Waste.AssetBundleManager.Load<Texture2D>( file );
		if ( tex == null )
		{
			return;
		}

        textureDrawingAux.PreparePencilSoft( tex );
    }

    public void SetStampTexture( string file )
    {
		Texture2D tex = Waste.AssetBundleManager.Load<Texture2D>( file );
		if ( tex == null )
		{
			return;
		}

        // Only stored here; presses in TextureFill mode stamp it centred on the touch.
        mTextureFill = tex;
    }

    public void LoadTextureRawData( string file, int w, int h )
    {
        if ( textureDrawingAux == null )
        {
            return;
        }

        // The path is relative to persistentDataPath, and a missing file returns silently.
        string fileUri = Waste.AssetBundleUri.persistentDataPath + "/" + file;
        if ( !System.IO.File.Exists( fileUri ) )
        {
            return;
        }

        using ( System.IO.FileStream fs = new System.IO.FileStream( fileUri, System.IO.FileMode.Open ) )
        {
            byte[] buffer = new byte[fs.Length];
            fs.Read( buffer, 0, buffer.Length );
            fs.Close();

            // The whole file is read into one buffer and handed to the aux together with w and h.
            textureDrawingAux.PrepareDrawData( buffer, w, h );
        }
    }

    public void DOEraseCanvas()
    {
        if ( textureDrawingAux == null )
        {
            return;
        }

        // Fills the drawing with eraseColor; SetEraseColor changes the colour used by later clears
        // and by erasing.
        textureDrawingAux.Clear( eraseColor );
    }

    public void SetEraseColor( Color c )
    {
        eraseColor = c;
    }

    [System.NonSerialized] private Texture2D mTextureFill;

    private void OnPress( bool isPressed )
    {
		// Touch IDs -2 and -3 are ignored here, in OnDragStart and in OnDrag.
		if ( UICamera.currentTouchID == -2 ||
			UICamera.currentTouchID == -3 )
		{
			return;
		}

        if ( isPressed )
        {
            // Only the first press counts until release, so a second finger does not draw.
            if ( !mPressed )
            {
                mPressed = true;
                if ( mTexture != null )
                {
                    Vector2 topleftToCenter = Vector2.zero;
                    if ( mPixelSticker != null )
                    {
                        // Half the sticker's raw size, truncated to a whole number: rawWidth 301
                        // gives 150.
                        topleftToCenter.x = (int)(mPixelSticker.rawWidth / 2.0f);
                        topleftToCenter.y = (int)(mPixelSticker.rawHeight / 2.0f);
                    }
                    var posCornerAtTopLeft = mTexture.localCorners;
                    var mainPosAtTopLeft = (Vector2)(mTrans.localPosition + posCornerAtTopLeft[0]);
                    var mainPosAtCenter = mainPosAtTopLeft + topleftToCenter;
					Vector2 touchPosAtCenter = new Vector2( 0, -2 );
					float pixelSize = mPixelSizeAjustment;
					Vector2 stickerOffset = new Vector2( M5UI2DParent.LANDSCAPE_CUTOFF / 2, 0 );
					// Example: with touch (500,300), LANDSCAPE_CUTOFF 100, pixel size 1 and
					// mainPosAtCenter (-200,-150), the calculation is
					// ((0,-2)+(450,300))*1-(-200,-150), which gives (650,448).
					mLastPos = ( touchPosAtCenter + ( UICamera.currentTouch.pos - stickerOffset ) ) * pixelSize - mainPosAtCenter;
                    int tx = Mathf.RoundToInt( mLastPos.x );
                    int ty = Mathf.RoundToInt( mLastPos.y );
                    if ( drawingMode == Mode.Pencil )
                    {
                        textureDrawingAux.DrawCircleFill( tx, ty, drawingSize, drawingColor );
                    }
                    else if ( drawingMode == Mode.Eraser )
                    {
                        textureDrawingAux.DrawCircleFill( tx, ty, drawingSize, eraseColor, true );
                    }
                    else if ( drawingMode == Mode.PatternFill )
                    {
                        textureDrawingAux.DrawPatternFill( tx, ty, drawingSize );
                    }
                    else if ( drawingMode == Mode.FloodFill )
                    {
                        textureDrawingAux.DrawFloodFill( tx, ty, drawingColor );
                    }
                    else if ( drawingMode == Mode.TextureFill )
                    {
                        if ( mTextureFill == null )
                        {
                            // Without a stamp texture, TextureFill erases a circle as Eraser does.
                            textureDrawingAux.DrawCircleFill( tx, ty, drawingSize, eraseColor, true );
                        }
                        else
                        {
                            // Centres the stamp on the touch: a 64×64 stamp at (100,80) is drawn
                            // from (68,48).
                            int x = tx - mTextureFill.width / 2;
                            int y = ty - mTextureFill.height / 2;
                            textureDrawingAux.DrawTexture( x, y, mTextureFill );
                        }
                    }
                }
            }
        }
        else if ( mPressed )
        {
            mPressed = false;
            // Release frees the drag owner for the next touch.
            mDragID = -100;
        }
        // Every press or release ends any drag, so OnDragStart must follow a fresh press to draw
        // strokes.
        mIsDragging = false;
    }

    private void OnDragStart()
    {
		if ( UICamera.currentTouchID == -2 ||
			UICamera.currentTouchID == -3 )
		{
			return;
		}

        if ( !enabled || !mPressed )
        {
            return;
        }

        // The first touch to start dragging becomes the owner; OnDrag and OnDragEnd ignore any
        // other touch.
        if ( mDragID == -100 )
        {
            mDragID = UICamera.currentTouchID;
        }

        if ( !mIsDragging )
        {
            mIsDragging = true;

            // The area is locked at the press point before strokes begin; FloodFill and
            // TextureFill act only on press.
            if ( drawingMode == Mode.Pencil || drawingMode == Mode.Eraser || drawingMode == Mode.PatternFill )
            {
                int tx = Mathf.RoundToInt( mLastPos.x );
                int ty = Mathf.RoundToInt( mLastPos.y );
                textureDrawingAux.LockAreaFillWithThresholdMaskOnly( tx, ty );
            }
        }
    }

    private void OnDrag( Vector2 delta)
    {
		if ( UICamera.currentTouchID == -2 ||
			UICamera.currentTouchID == -3 )
		{
			return;
		}

        if ( !enabled || mDragID != UICamera.currentTouchID )
        {
            return;
        }

        // Lets NGUI decide by movement distance whether the release still counts as a click.
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

        if ( ( mIsDragging ) && ( mTexture != null ) )
        {
            Vector2 topleftToCenter = Vector2.zero;
            if ( mPixelSticker != null )
            {
                topleftToCenter.x = mPixelSticker.rawWidth * 0.5f;
                topleftToCenter.y = mPixelSticker.rawHeight * 0.5f;
            }
            var posCornerAtTopLeft = mTexture.localCorners;
            var mainPosAtTopLeft = (Vector2)(mTrans.localPosition + posCornerAtTopLeft[0]);
            var mainPosAtCenter = mainPosAtTopLeft + topleftToCenter;

			Vector2 touchPosAtCenter = new Vector2( 0, -2 );
			float pixelSize = mPixelSizeAjustment;
			Vector2 stickerOffset = new Vector2( M5UI2DParent.LANDSCAPE_CUTOFF / 2, 0 );
			// Each segment starts at the previous end point, so consecutive segments join into one
			// stroke.
			pencilFrom = mLastPos;
            pencilTo = ( touchPosAtCenter + ( UICamera.currentTouch.pos - stickerOffset ) ) * pixelSize - mainPosAtCenter;

            if ( drawingMode == Mode.Pencil )
            {
                textureDrawingAux.DrawPencil( pencilFrom, pencilTo, drawingSize, drawingColor );
            }
            else if ( drawingMode == Mode.Eraser )
            {
                textureDrawingAux.DrawPencil( pencilFrom, pencilTo, drawingSize, eraseColor, true );
            }
            else if ( drawingMode == Mode.PatternFill )
            {
                textureDrawingAux.DrawPencilPattern( pencilFrom, pencilTo, drawingSize );
            }
            // Updated even in fill modes, where OnDrag draws nothing.
            mLastPos = pencilTo;
        }
    }

    protected virtual void OnDragEnd()
    {
        if ( !enabled || mDragID != UICamera.currentTouchID )
        {
            return;
        }
        // Only the owning touch ends the drag; mDragID stays set until release in OnPress.
        StopDragging(UICamera.hoveredObject);
    }

    public void StopDragging(GameObject go = null)
    {
        // Clears only the dragging flag; the drag owner is reset on release.
        if ( mIsDragging )
        {
            mIsDragging = false;
        }
    }
}
