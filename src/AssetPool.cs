/*
 * Caches Unity assets per asset type by uri, loading them through AssetBundleManager either at
 * once or in the background, and frees assets left unused too long. Pools register with the shared
 * ownerMgr when they are constructed, so AssetPoolManager.Init sets it before it creates the
 * standard pools. Background loads become CacheRequest records on the manager, whose Update
 * commits finished ones into their caches, while the CheckIdle coroutine walks each pool a slice
 * per frame to evict idle assets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Waste;

public class AssetPoolX<T> : AssetPool
{
	public AssetPoolX()
	{
		InitPool(typeof(T));
	}
}

public class AssetPool
{
	/// <summary>
	/// Nothing here moves a cache out of Fail, so the dictionary keeps returning it and loads of
	/// that uri give null until Mgr_Reset empties the dictionary.
	/// </summary>
	public enum CacheState
	{
		None,
		Fail,
		Done,
		Async,
	}

	[Serializable]
	public class Cache
	{
		[NonSerialized]
		public AssetPool pool;
		public UnityEngine.Object asset;
		public string fileUri;
		/// <summary>
		/// Last use in Environment.TickCount milliseconds; Mgr_CheckIdle empties a Done cache once
		/// it has gone unused longer than the pool's life, two minutes by default.
		/// </summary>
		public int tick;
		public CacheState state;

		public bool isDone { get { return state == CacheState.Done; } }
		public bool isNone { get { return state == CacheState.None; } }
		public bool isFail { get { return state == CacheState.Fail; } }
		public bool isAsync { get { return state == CacheState.Async; } }

		/// <summary>
		/// Returns true when an asset is available, loading it synchronously if absent, and
		/// refreshes tick so the idle countdown restarts.
		/// </summary>
		public bool Load()
		{
			if (isFail) return false;
			if (asset == null)
			{
				if (!pool.LoadCacheAsset(this))
					return false;
			}

			tick = Environment.TickCount;
			return true;
		}

		public void LoadAsync()
		{
			pool.LoadCacheAsync(this);
		}

		internal void Clear()
		{
			if (state == CacheState.Done)
			{
				state = CacheState.None;
				asset = null;
			}
		}
	}

	public static AssetPoolManager ownerMgr;

	public string poolName;
	public Transform poolRoot;
	public Type assetType;
	/// <summary>
	/// Both collections are filled together by NewCache; idle checks may drop Fail entries from the
	/// list while the dictionary keeps them.
	/// </summary>
	public Dictionary<string, Cache> cacheDict = new Dictionary<string, Cache>(20);
	public List<Cache> cacheList = new List<Cache>(20);
	public int life = 120000;

	public AssetPool()
	{
	}

	public virtual void Clear()
	{
		int count = cacheList.Count;
		for (int i = 0; i < count; ++i)
		{
			var cache = cacheList[i];
			cache.Clear();
		}
	}

	/// <summary>
	/// The entry is created on the first request for a uri, so even a uri that fails keeps a cache;
	/// null means the synchronous load failed.
	/// </summary>
	public Cache Load(string uri)
	{
		Cache cache = null;
		if (!cacheDict.TryGetValue(uri, out cache))
		{
			cache = NewCache(uri);
		}
		if (!cache.Load()) return null;
		return cache;
	}

	public Cache LoadAsync(string uri)
	{
		Cache cache = null;
		if (!cacheDict.TryGetValue(uri, out cache))
		{
			cache = NewCache(uri);
		}
		if (!LoadCacheAsync(cache)) return null;
		return cache;
	}

	public T LoadAsset<T>(string uri) where T : UnityEngine.Object
	{
		var cache = Load(uri);
		if (cache == null) return null;
		return cache.asset as T;
	}

	/// <summary>
	/// True means the asset is loaded or will arrive later, so callers poll isDone; false comes
	/// only from a Fail cache or a request that finished without an asset.
	/// </summary>
	private bool LoadCacheAsync(Cache cache)
	{
        switch (cache.state)
		{
			case CacheState.Fail:
				return false;

			case CacheState.Async:
				return true;

			case CacheState.Done:
				cache.tick = Environment.TickCount;
				return true;
		}

		if (ResetWeak(cache))
		{
            return true;
		}

		Waste.Request request = AssetBundleManager.LoadAsync(cache.fileUri, assetType);
        if (request == null)
        {
            request = AssetBundleManager.LoadAsync(cache.fileUri, assetType);
        }
        if (request.isDone)
        {
            return CommitAsset(cache, request.asset);
        }
        
        var freeRequests = ownerMgr.freeRequests;
		int count = freeRequests.Count;
		AssetPoolManager.CacheRequest cr;
		if (count > 0)
		{
			int last = count - 1;
			cr = freeRequests[last];
			freeRequests.RemoveAt(last);
		}
		else
		{
			cr = new AssetPoolManager.CacheRequest();
		}

		cr.pool = this;
		cr.cache = cache;
		cr.request = request;
		ownerMgr.requests.Add(cr);

		cache.state = CacheState.Async;
		return true;
	}

	/// <summary>
	/// A null asset marks the cache Fail; otherwise it is stored as Done with a fresh tick.
	/// </summary>
	public static bool CommitAsset(AssetPool.Cache cache, UnityEngine.Object asset)
	{
		if (asset == null)
		{
			cache.state = CacheState.Fail;
			return false;
		}

		cache.asset = asset;
		cache.state = CacheState.Done;
		cache.tick = Environment.TickCount;
		return true;
	}

	private Cache NewCache(string u)
	{
		Cache cache = new Cache { pool = this, fileUri = u };
		cacheList.Add(cache);
		cacheDict[u] = cache;
		return cache;
	}

	private bool ResetWeak(Cache cache)
	{
		UnityEngine.Object obj = AssetBundleManager.GetAsset<UnityEngine.Object>(cache.fileUri);
		if (obj != null)
		{
			cache.asset = obj;
			cache.state = CacheState.Done;
			cache.tick = Environment.TickCount;
			return true;
		}

		return false;
	}

	private bool LoadCacheAsset(Cache cache)
	{
		if (ResetWeak(cache))
		{
			return true;
		}

		cache.asset = DoLoadAsset(cache.fileUri);
		if (cache.asset == null)
		{
			cache.state = CacheState.Fail;
			FWDebugUtil.LogError("[AssetPool] failed load asset {0}", cache.fileUri);
			return false;
		}

		cache.state = CacheState.Done;
		return true;
	}

	private UnityEngine.Object DoLoadAsset(string u)
	{
		return AssetBundleManager.Load(u, assetType);
	}

	/// <summary>
	/// Scans from index, handling at most one eviction and at most 21 entries per call, and returns
	/// where to resume, or -1 at the end. A Fail entry is removed from the list and its own index
	/// returned, since the next entry slides into it; an expired Done entry is emptied and i + 1
	/// returned. Example: 30 unexpired entries give 21, then -1.
	/// </summary>
	internal int Mgr_CheckIdle(int index)
	{
		int count = cacheList.Count;
		if (count == 0)
			return -1;
		int checkedCount = 0;
		int now = Environment.TickCount;
		for (int i = index; i < count; ++i)
		{
			Cache cache = cacheList[i];
			switch (cache.state)
			{
				case CacheState.Fail:
					cacheList.RemoveAt(i);
					return i;
				case CacheState.Done:
					if (now - cache.tick > life)
					{
						cache.state = CacheState.None;
						cache.asset = null;
						return i + 1;
					}
					break;
			}

			if (++checkedCount > 20)
			{
				return i + 1;
			}
		}

		return -1;
	}

	internal virtual void Mgr_Reset()
	{
		cacheDict.Clear();
		cacheList.Clear();
		if (poolRoot)
		{
			UnityEngine.Object.DestroyImmediate(poolRoot.gameObject);
		}
		poolRoot = new GameObject(poolName).transform;
		poolRoot.parent = ownerMgr.transform;
	}

	protected void InitPool(Type type)
	{
		poolName = type.Name;
		assetType = type;

		Transform root = new GameObject(poolName).transform;
		root.parent = ownerMgr.transform;
		poolRoot = root;
		ownerMgr.pools.Add(this);
	}
}

public class AssetPoolManager : MonoBehaviour
{
	public static AssetPoolManager mInstance { get; private set; }
	public List<AssetPool> pools = new List<AssetPool>(10);
	public List<CacheRequest> requests = new List<CacheRequest>(20);
	public List<CacheRequest> freeRequests = new List<CacheRequest>(20);
	public static AssetPoolX<GameObject> mPrefabPool;
	public static AssetPoolX<Material> mMatsPool;
	public static AssetPoolX<AudioClip> mSoundsPool;
	public static AssetPool_Texture mTexturesPool;

	public class CacheRequest
	{
		public AssetPool pool;
		public AssetPool.Cache cache;
		public Waste.Request request;
	}

	/// <summary>
	/// ownerMgr is assigned before the pools are constructed because their constructors register
	/// with it; repeated calls return early.
	/// </summary>
	public static void Init()
	{
		if (mInstance != null) return;

		GameObject go = new GameObject("AssetPoolManager");
		mInstance = go.AddComponent<AssetPoolManager>();
		AssetPool.ownerMgr = mInstance;

		mInstance.StartCoroutine(mInstance.CheckIdle());
        mInstance.StartCoroutine(mInstance.CheckTexture());


        mPrefabPool = new AssetPoolX<GameObject>();
		mMatsPool = new AssetPoolX<Material>();
		mSoundsPool = new AssetPoolX<AudioClip>();
		mTexturesPool = new AssetPool_Texture();
	}

	/// <summary>
	/// Empties loaded assets in the material, sound and texture pools; the prefab pool is left as
	/// it is.
	/// </summary>
	public static void Clear()
	{
		mMatsPool.Clear();
		mSoundsPool.Clear();
		mTexturesPool.Clear();
	}

	void RemoveRequest(int index)
	{
		CacheRequest cr = requests[index];
		requests.RemoveAt(index);
		freeRequests.Add(cr);
		cr.pool = null;
		cr.cache = null;
		cr.request = null;
	}

	/// <summary>
	/// i only advances when a request is kept, because RemoveRequest shifts the next request into
	/// slot i.
	/// </summary>
	void Update()
	{
		for (int i = 0; i < requests.Count; )
		{
			CacheRequest cacheRequest = requests[i];
			var assetBundleRequest = cacheRequest.request;
			if (!assetBundleRequest.isDone)
			{
				++i;
				continue;
			}
			AssetPool.Cache cache = cacheRequest.cache;
			RemoveRequest(i);
			var asset = assetBundleRequest.asset;
			if (!asset)
			{
				cache.state = AssetPool.CacheState.Fail;
				continue;
			}
			cache.asset = asset;
			cache.state = AssetPool.CacheState.Done;
			cache.tick = Environment.TickCount;
		}
	}

	IEnumerator CheckTexture()
    {
        while (pools.Count == 0)
        {
            yield return new WaitForSeconds(30);
        }
        for(;;)
        {
            yield return CoroutineTool.waitForEndOfFrame;
            mTexturesPool.Tick();
        }
	}

	/// <summary>
	/// Waits in 30-second steps until a pool exists, then visits pools in turn, running one
	/// Mgr_CheckIdle slice per frame and skipping a pool's scan while SceneLoad.IsAssetUnsafe is
	/// set.
	/// </summary>
	IEnumerator CheckIdle()
	{
		while (pools.Count == 0)
		{
			yield return new WaitForSeconds(30);
		}

		int count = 0;
		var wait = default(WaitForSeconds);
		for (; ; )
		{
			for (int i = 0; i < pools.Count; ++i)
			{
				var pool = pools[i];
				for (int index = 0; ; )
				{
                    if (SceneLoad.IsAssetUnsafe)
                        break;
					index = pool.Mgr_CheckIdle(index);
					if (index < 0) break;
					yield return null;
				}

				if (count != pools.Count)
				{
					count = pools.Count;
					// Spreads a round over about a minute: 4 pools give 15 seconds, clamped to 10;
					// 12 pools give 5; 100 pools give 0.6, raised to 1.
					float seconds = 60f / count;
					if (seconds < 1) seconds = 1;
					else if (seconds > 10f) seconds = 10;
					wait = new WaitForSeconds(seconds);
				}

				yield return wait;
			}
		}
	}

	void ResetResource()
	{
		for (int i = 0, count = pools.Count; i < count; ++i)
		{
			pools[i].Mgr_Reset();
		}
		requests.Clear();
		freeRequests.Clear();
	}

	public static void Reset()
	{
		if (mInstance == null) return;
		mInstance.ResetResource();
	}
}
