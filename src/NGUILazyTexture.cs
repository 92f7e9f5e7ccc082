using UnityEngine;

/// <summary>
/// A texture widget that loads its texture (fileUri) through the texture pool only while it is
/// shown, and hands it to the pool's unloader when it is hidden or changed.
/// </summary>
public class NGUILazyTexture : UIWidget
{
    // Load through an async request instead of at once.
    public bool mAsync;
    [SerializeField]
    string mFileUri;

    AssetPool.Cache mCache;
    Texture mTexture;

    public string fileUri
    {
        get { return mFileUri; }
        set
        {
            if (mFileUri == value)
            {
                return;
            }
            Release();
            mFileUri = value;
        }
    }

    public override Texture mainTexture
    {
        get { return mTexture; }
        set { }
    }

    protected override void LateUpdate()
    {
        var pool = AssetPoolManager.mTexturesPool;
        if (mTexture == null && !string.IsNullOrEmpty(mFileUri) && pool != null)
        {
            if (mCache == null)
            {
                mCache = mAsync ? pool.LoadAsync(mFileUri) : pool.Load(mFileUri);
            }
            if (mCache != null && mCache.isDone)
            {
                mTexture = mCache.asset as Texture;
            }
        }
        base.LateUpdate();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Release();
    }

    void Release()
    {
        if (mCache != null && AssetPoolManager.mTexturesPool != null)
        {
            AssetPoolManager.mTexturesPool.Add(mFileUri);
        }
        mCache = null;
        mTexture = null;
    }
}
