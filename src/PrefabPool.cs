/*
 * Keeps instances of prefabs for each file path so they can be reused instead of created again.
 * Each Cache holds one path's loaded prefab, the items made for it in spawnedObjects and the
 * recycled ones in freeObjects. Spawn finds or creates the cache, takes a free item or builds one,
 * then activates it; Recycle hides the item under the pool's shared section. Async pools queue the
 * load with PrefabManager and hand out an empty holder first, which CheckCommit fills later; async
 * and shared-recycle pools keep emptied holders for reuse across paths. CheckCacheIdle and Clear
 * release prefabs and items.
 */
using UnityEngine;
using Waste;
using System.Collections.Generic;
using System;

/// <summary>
/// root is the object that is parented and toggled. For plain items it is the instance itself
/// (mGo); for holder items the instance is a child of it.
/// </summary>
public class PrefabItem
{
	[System.NonSerialized]
	public PrefabPool.Cache cache;
	[System.NonSerialized]
	public GameObject root;
	[System.NonSerialized]
	public GameObject mGo;
	/// <summary>
	/// Cleared on the first Recycle.
	/// </summary>
	public bool bIsNew = true;
	public bool bIsLoaded;
	public bool bIsNewGo;
	public bool bUsed;
	/// <summary>
	/// TickCount at the last recycle, compared with itemLife.
	/// </summary>
	public int tick;
	/// <summary>
	/// Counts how many times this item has been spawned.
	/// </summary>
	public int nIndex;

	public object data;

    public void GreenRecycle()
	{
		// Needs a cache; FreeItem and PutSharedItem set it to null.
		cache.pool.Recycle(this);
	}

	/// <summary>
	/// Detaches the item from both lists without touching its GameObjects.
	/// </summary>
	public void Remove()
	{
		if (cache == null)
		{
			return;
		}
		cache.freeObjects.Remove(this);
		cache.spawnedObjects.Remove(this);
	}
}
public class PrefabPool
{
	public enum CacheState
	{
		None,
		Fail,
		Done,
		Async,
	}

	/// <summary>
	/// Must be set by PrefabManager.Init before any pool is constructed, since the constructors use
	/// it.
	/// </summary>
	public static PrefabManager ownerMgr = null;
	public static Renderer[] EmptyRenderers = new Renderer[0];
	public static ParticleSystem[] EmptyParticles = new ParticleSystem[0];
	public static Animator[] EmptyAnimators = new Animator[0];
	/// <summary>
	/// Parent for new and recycled items; it sits under the manager's object.
	/// </summary>
	protected Transform poolSharedSection;
	protected string prefabTypeName;
	
	protected bool mIsSharedRecycle = false;
	protected bool mIsAsync = false;
	protected List<PrefabItem> sharedObjects = new List<PrefabItem>(50);
	protected Type prefabType;
	public Dictionary<string, Cache> cacheDict = new Dictionary<string, Cache>(20);
	public List<Cache> cacheList = new List<Cache>(20);

	/// <summary>
	/// Both values are in milliseconds of Environment.TickCount: 30 seconds for a free item to sit
	/// unused, and 3 minutes since a cache last instantiated before its prefab is released.
	/// </summary>
	public int itemLife = 30000;
	public int cacheLife = 180000;

	public PrefabPool(string name)
	{
		ownerMgr.pools.Add(this);
		prefabTypeName = name;
		this.prefabType = typeof(GameObject);
		this.poolSharedSection = (new GameObject(name)).transform;
		this.poolSharedSection.parent = ownerMgr.transform;
	}
	public PrefabPool(Type prefabType)
	{
		ownerMgr.pools.Add(this);
		prefabTypeName = prefabType.Name;
		this.prefabType = prefabType;
		this.poolSharedSection = (new GameObject(prefabTypeName)).transform;
		this.poolSharedSection.parent = ownerMgr.transform;
	}
	/// <summary>
	/// state moves from None to Async or to Done/Fail; None means the prefab is not loaded or has
	/// been released.
	/// </summary>
	public class Cache
	{
		[System.NonSerialized]
		public PrefabPool pool;
		public string file;
		public int tick;
		public bool permanent;
		public CacheState state;
		[System.NonSerialized]
		public GameObject asset;
		[System.NonSerialized]
		public List<PrefabItem> freeObjects = new List<PrefabItem>(10);
		[System.NonSerialized]
		public List<PrefabItem> spawnedObjects = new List<PrefabItem>(10);

		public bool IsDone
		{
			get
			{
				return state == CacheState.Done;
			}
		}
		public bool IsFail
		{
			get
			{
				return state == CacheState.Fail;
			}
		}
	}

	public PrefabItem Spawn(string file)
	{
		Cache cache = null;
		if (!cacheDict.TryGetValue(file, out cache))
		{
			cache = LoadCache(file);
		}

		// A failed cache stays in cacheDict, so later spawns of that path return null without
		// loading again.
		if (cache == null || cache.IsFail)
		{
			return null;
		}

		PrefabItem item = LoadItem(cache);

		if (item == null)
		{
			return null;
		}

		item.nIndex += 1;
		item.root.SetActive(true);
		item.bUsed = true;

		this.PrefabPool_OnSpawnItem(item);

		// The load hook runs once per instance. A holder with no instance yet is retried on a
		// later spawn.
		RetryGamePrefabLoad(item);

		return item;
	}

	protected virtual void PrefabPool_OnSpawnItem(PrefabItem newItem)
	{
	}

	void RetryGamePrefabLoad(PrefabItem newItem)
	{
		if (newItem.bIsLoaded)
		{
			return;
		}

		if (null == newItem.mGo)
		{
			return;
		}

		newItem.bIsLoaded = true;

		this.PrefabPool_PrefabItemLoad(newItem);
	}

	protected virtual void PrefabPool_PrefabItemLoad(PrefabItem newItem)
	{
	}

	public void Recycle(PrefabItem itemSpawned)
	{
		Cache cache = itemSpawned.cache;
        // A second Recycle of the same item is ignored. The item stays in spawnedObjects while it
        // is free.
        if(cache.freeObjects.Contains(itemSpawned)){
            return;
        }
		itemSpawned.tick = System.Environment.TickCount;
		itemSpawned.bUsed = false;
		itemSpawned.bIsNew = false;
		itemSpawned.bIsNewGo = false;
		itemSpawned.root.SetActive(false);
		itemSpawned.root.transform.parent = poolSharedSection;
		cache.freeObjects.Add(itemSpawned);
	}

	void RequestCache(Cache cache)
	{
		// An Async cache is already queued, so it is not queued twice.
		if (cache.state == CacheState.Async)
			return;
		List<PrefabManager.CacheRequest> freeRequests = ownerMgr.freeRequests;
		int nfc = freeRequests.Count;
		PrefabManager.CacheRequest request;
		if (nfc > 0)
		{
			int nlt = nfc - 1;
			request = freeRequests[nlt];
			freeRequests.RemoveAt(nlt);
		}
		else
		{
			request = new PrefabManager.CacheRequest();
		}
		request.pool = this;
		request.cache = cache;
		// A load starts only when there is no prefab yet; otherwise the request only schedules
		// instantiation of waiting items.
		if (cache.asset == null)
		{
			request.request = AssetBundleManager.LoadAsync<GameObject>(cache.file);
		}
		ownerMgr.requests.Add(request);
		cache.state = CacheState.Async;
	}
	bool LoadAsset(Cache cache)
	{

		cache.asset = LoadAsset(cache.file);
		if (cache.asset == null)
		{
			cache.state = CacheState.Fail;
			FWDebugUtil.LogError("[PrefabPool] failed load asset {0}", cache.file);
			return false;
		}
		cache.state = CacheState.Done;
		return true;
	}
	static GameObject LoadAsset(string file)
	{
		return AssetBundleManager.Load<GameObject>(file);
	}

	protected virtual Cache OnCreateCache(string filePath)
	{
		Cache cache = new Cache()
		{
			pool = this,
			file = filePath,
			tick = System.Environment.TickCount
		};
		return cache;
	}
	/// <summary>
	/// The cache is registered before loading, so a failed load is remembered.
	/// </summary>
	Cache LoadCache(string file)
	{
		Cache cache = OnCreateCache(file);
		cacheList.Add(cache);
		cacheDict[file] = cache;
		if (mIsAsync)
		{
			RequestCache(cache);
			return cache;
		}
		LoadAsset(cache);
		return cache;
	}

	/// <summary>
	/// Tries the most recently recycled item first, then an async holder, then a loaded prefab as a
	/// holder with a child instance or as a plain instance.
	/// </summary>
	PrefabItem LoadItem(Cache cache)
	{
		List<PrefabItem> freeObjects = cache.freeObjects;
		int nfc = freeObjects.Count;
		if (nfc > 0)
		{
			int nlt = nfc - 1;
			PrefabItem item = freeObjects[nlt];
			freeObjects.RemoveAt(nlt);
			return item;
		}

		if (mIsAsync)
		{
			RequestCache(cache);
			// In async pools the item may come back with no instance; CheckCommit adds it after
			// the load finishes.
			return GetSharedItem(cache);
		}

		if (cache.asset == null)
		{
			if (!LoadAsset(cache))
			{
				return null;
			}
		}

		if (mIsSharedRecycle)
		{
			PrefabItem shared = GetSharedItem(cache);
			InstantiateItem(shared, shared.root.transform);
			return shared;
		}

		// 新创建一个
		PrefabItem created = OnCreatePrefabItem(cache);
		InstantiateItem(created, poolSharedSection);
		created.root = created.mGo;
		return created;
	}

	PrefabItem OnCreatePrefabItem(Cache cache)
	{
		PrefabItem item = new PrefabItem();
		item.cache = cache;
		cache.spawnedObjects.Add(item);
		return item;
	}

	/// <summary>
	/// When m_abnote_enable is set, instantiations that take more than 10 ms are logged with their
	/// duration and name.
	/// </summary>
	static GameObject InstantiateObject(GameObject asset)
	{
		if (AssetBundleUri.m_abnote_enable)
		{
			int t = System.Environment.TickCount;
			GameObject go = GameObject.Instantiate(asset);
			t = System.Environment.TickCount - t;
			if (t > 10)
			{
				FWDebugUtil.LogNote("[Big Instantiate]{0}, {1}", t, asset.name);
			}
			return go;
		}
		return GameObject.Instantiate(asset);
	}

	/// <summary>
	/// Drops all bookkeeping and destroys the shared section with every object still under it, then
	/// creates a new section.
	/// </summary>
	public virtual void RebuildPool()
	{
		cacheDict.Clear();
		cacheList.Clear();
		sharedObjects.Clear();
		if (poolSharedSection != null)
		{
			GameObject obj = poolSharedSection.gameObject;
			GameObject.DestroyImmediate(obj);
		}
		this.poolSharedSection = (new GameObject(prefabTypeName)).transform;
		this.poolSharedSection.parent = ownerMgr.transform;
	}

	/// <summary>
	/// Instantiates waiting items (those with no mGo) up to count and returns what is left of the
	/// budget: count 3 with two waiting gives 1. A missing prefab marks the cache Fail and returns
	/// count unchanged.
	/// </summary>
	public int CheckCommit(Cache cache, int count)
	{
		GameObject prefab = cache.asset;
		if (prefab == null)
		{
			cache.state = CacheState.Fail;
			return count;
		}
		List<PrefabItem> spawnedObjects = cache.spawnedObjects;
		int max = spawnedObjects.Count;
		for (int i = 0; i < max; ++i)
		{
			PrefabItem item = spawnedObjects[i];
			if (item.mGo != null)
			{
				continue;
			}

			InstantiateItem(item, item.root.transform);
			if (--count <= 0)
				break;
		}
		return count;
	}

	/// <summary>
	/// Reuses an emptied holder from any path, attaching it to this cache.
	/// </summary>
	PrefabItem GetSharedItem(Cache cache)
	{
		int nfc = sharedObjects.Count;
		if (nfc > 0)
		{
			int nlt = nfc - 1;
			PrefabItem item = sharedObjects[nlt];
			sharedObjects.RemoveAt(nlt);
			item.cache = cache;
			cache.spawnedObjects.Add(item);
			return item;
		}

		// 新创建一个
		PrefabItem created = OnCreatePrefabItem(cache);
		created.root = new GameObject(cache.file);
		created.root.transform.parent = poolSharedSection;
		return created;
	}
	void PutSharedItem(PrefabItem itemSpawned)
	{
		GameObject go = itemSpawned.root;
		if (go == null)
			return;
		GameObject asset = itemSpawned.mGo;
		itemSpawned.mGo = null;
		// A plain instance is destroyed outright; a holder has its children destroyed and is kept,
		// renamed, for reuse.
		if (go == asset)
		{
			GameObject.Destroy(go);
			itemSpawned.root = null;
			return;
		}

		if (asset != null)
			GameObject.DestroyImmediate(asset);
		Transform trans = go.transform;
		for (int i = trans.childCount; i > 0; --i)
		{
			GameObject child = trans.GetChild(i - 1).gameObject;
			GameObject.DestroyImmediate(child);
		}
		go.name = "shared";
		itemSpawned.cache = null;
		sharedObjects.Add(itemSpawned);

		PrefabPool_PrefabItemFree(itemSpawned);
	}

	protected virtual void PrefabPool_PrefabItemFree(PrefabItem item)
	{
	}

	/// <summary>
	/// Walks the caches from the end. Loaded permanent caches are only taken out of cacheList and
	/// skip the free-item step; other loaded caches drop their prefab reference and go back to
	/// None.
	/// </summary>
	public void Clear()
	{
		int nc = cacheList.Count;
		while (nc > 0)
		{
			Cache cache = cacheList[--nc];
			if (cache.state == CacheState.Done)
			{
				if (cache.permanent)
				{
					cacheList.RemoveAt(nc);
					continue;
				}
				cache.state = CacheState.None;
				if (cache.asset)
				{
					cache.asset = null;
				}
			}
			// Free items are released; items still in use are left alone.
			List<PrefabItem> freeObjects = cache.freeObjects;
			int nt = freeObjects.Count;
			while (nt > 0)
			{
				PrefabItem item = freeObjects[--nt];
				freeObjects.RemoveAt(nt);
				FreeItem(item);
			}
		}
		int ni = sharedObjects.Count;
		while (ni > 0)
		{
			PrefabItem item = sharedObjects[--ni];
			if (item.root)
			{
				GameObject.Destroy(item.root);
			}
		}
		sharedObjects.Clear();
	}

	/// <summary>
	/// A scan that can be resumed: it returns the index where it released one free item, or where
	/// it removed a permanent cache, so the caller continues from there; otherwise it returns -1. A
	/// free item recycled 31000 ms ago on cache 2 is freed, and the call returns 2.
	/// </summary>
	public int CheckCacheIdle(int index)
	{
		int nc = cacheList.Count;
		if (nc == 0)
			return -1;

		int now = System.Environment.TickCount;
		for (int i = index; i < nc; ++i)
		{
			Cache cache = cacheList[i];
			if (cache.state == CacheState.Done)
			{
				// A loaded cache is left alone until cacheLife has passed since its tick.
				int t = now - cache.tick;
				if (t > cacheLife)
				{
					if (cache.permanent)
					{
						cacheList.RemoveAt(i);
						return i;
					}
					cache.state = CacheState.None;
					if (cache.asset)
					{
						cache.asset = null;
					}
				}
			}
			List<PrefabItem> freeObjects = cache.freeObjects;
			int nt = freeObjects.Count;
			while (nt > 0)
			{
				PrefabItem item = freeObjects[--nt];
				int tick = now - item.tick;
				if (tick > itemLife)
				{
					freeObjects.RemoveAt(nt);
					cache.spawnedObjects.Remove(item);
					FreeItem(item);
					return i;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Async and shared-recycle pools keep the emptied holder; other pools destroy the root and
	/// detach it from the item.
	/// </summary>
	void FreeItem(PrefabItem itemSpawned)
	{
		Cache cache = itemSpawned.cache;
		cache.spawnedObjects.Remove(itemSpawned);
		if (mIsAsync)
		{
			PutSharedItem(itemSpawned);
			return;
		}
		if (mIsSharedRecycle)
		{
			PutSharedItem(itemSpawned);
			return;
		}

		GameObject go = itemSpawned.root;
		if (go != null)
		{
			itemSpawned.cache = null;
			itemSpawned.root = null;
			GameObject.Destroy(go);
		}
	}

	/// <summary>
	/// Refreshes the cache tick, places the new instance under parent at zero local position with
	/// identity rotation and the prefab's own scale, and clears bIsLoaded so the load hook runs on
	/// the next spawn.
	/// </summary>
	bool InstantiateItem(PrefabItem itemSpawned, Transform parent)
	{
		Cache cache = itemSpawned.cache;
		cache.tick = System.Environment.TickCount;
		GameObject asset = cache.asset;
		GameObject objGo = InstantiateObject(asset);
		itemSpawned.mGo = objGo;
		itemSpawned.bIsNewGo = true;
		itemSpawned.bIsLoaded = false;
		Transform t = objGo.transform;
		t.parent = parent;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = asset.transform.localScale;

		return true;
	}
}

	/// <summary>
	/// A synchronous, non-shared pool behind the extension methods. It maps each spawned instance
	/// to its item so that callers can recycle by GameObject.
	/// </summary>
	public class PrefabPool_ObjectsPool : PrefabPool
	{
		private Dictionary<GameObject, PrefabItem> objectToPrefabDict;

		public PrefabPool_ObjectsPool() : base("ObjectsPool")
		{
			mIsSharedRecycle = false;
			mIsAsync = false;

			objectToPrefabDict = new Dictionary<GameObject, PrefabItem>(20);
		}

		public void GreenRecycle(GameObject obj)
		{
			PrefabItem item = null;
			// Objects that are not in the map are ignored; after a recycle the mapping is removed.
			if (objectToPrefabDict.TryGetValue(obj, out item))
			{
				Recycle(item);
				objectToPrefabDict.Remove(obj);
			}
		}

		// 生成接口
		protected override void PrefabPool_OnSpawnItem(PrefabItem newItem)
		{
			// Keyed by the instance, so GreenRecycle(GameObject) can find its item. An item respawned
			// without going through GreenRecycle(GameObject) is still listed and is set again.
			objectToPrefabDict[newItem.mGo] = newItem;
		}

		// 重建缺页池
		public override void RebuildPool()
		{
			base.RebuildPool();
			// Old mappings would point at items whose objects the base rebuild destroyed.
			objectToPrefabDict.Clear();
		}
	}
	public static class PrefabPoolExtensions
	{
		/// <summary>
		/// Every helper uses PrefabManager.objectsPool, which exists only after PrefabManager.Init.
		/// </summary>
		public static T Spawn<T>(this Transform parent, string file, Vector3 position, Quaternion rotation) where T : Component
		{
			PrefabItem item = PrefabManager.objectsPool.Spawn(file);
			if (item == null)
			{
				return null;
			}
			Transform t = item.root.transform;
			t.parent = parent;
			t.localPosition = position;
			t.localRotation = rotation;
			// If the instance has no T, the item is still spawned and active, but null is
			// returned.
			return item.mGo.GetComponent<T>();
		}

		public static T Spawn<T>(this Transform parent, string file, Vector3 position) where T : Component
		{
			PrefabItem item = PrefabManager.objectsPool.Spawn(file);
			if (item == null)
			{
				return null;
			}
			Transform t = item.root.transform;
			t.parent = parent;
			t.localPosition = position;
			t.localRotation = Quaternion.identity;
			return item.mGo.GetComponent<T>();
		}

		public static GameObject SpawnGameObject(this GameObject parent, string file)
		{
			PrefabItem item = PrefabManager.objectsPool.Spawn(file);
			if (item == null)
			{
				return null;
			}
			Transform t = item.root.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			// Unlike the Spawn<T> helpers, this resets the scale to one instead of keeping the
			// prefab's scale.
			t.localScale = Vector3.one;
			return item.mGo;
		}
		public static void GreenRecycle(this GameObject obj)
		{
			PrefabManager.objectsPool.GreenRecycle(obj);
		}
	}
