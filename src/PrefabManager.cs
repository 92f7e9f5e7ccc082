/*
 * A single GameObject hosts two coroutines that drive every PrefabPool. One finishes queued async
 * prefab loads and instantiates a limited number of waiting items per frame; the other walks the
 * pools to release idle caches and items. Init must run first, because pool constructors register
 * themselves in pools through PrefabPool.ownerMgr, which Init sets. CacheRequest records are
 * reused through freeRequests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Waste;
public class PrefabManager : MonoBehaviour
{
	static PrefabManager mInstance = null;
	public static PrefabPool_ObjectsPool objectsPool;

	[System.Serializable]
	public class CacheRequest
	{
		public PrefabPool pool;
		public PrefabPool.Cache cache;
		public Request request;
	}

	public List<PrefabPool> pools = new List<PrefabPool>(10);
	public List<CacheRequest> requests = new List<CacheRequest>(20);
	/// <summary>
	/// Finished request records; PrefabPool.RequestCache takes from the end of this list before
	/// allocating a new one.
	/// </summary>
	public List<CacheRequest> freeRequests = new List<CacheRequest>(20);

	public static void Init()
	{
		if (mInstance != null)
			return;
		GameObject ownerObj = new GameObject("PrefabManager");
		mInstance = ownerObj.AddComponent<PrefabManager>();
		PrefabPool.ownerMgr = mInstance;
		mInstance.StartCoroutine(mInstance.CheckIdle());
		mInstance.StartCoroutine(mInstance.CheckAsync());
		objectsPool = new PrefabPool_ObjectsPool();
	}
	void RemoveRequest(int index)
	{
		CacheRequest request = requests[index];
		requests.RemoveAt(index);
		freeRequests.Add(request);
		// Fields are cleared so that a pooled record holds no pool, cache or load.
		request.pool = null;
		request.cache = null;
		request.request = null;
	}
	IEnumerator CheckAsync()
	{
		while (true)
		{
			yield return null;
			int i = 0;
			try
			{
				int maxCount = requests.Count;
				if (maxCount == 0)
				{
					continue;
				}

				// The instantiation budget per frame grows with the queue length: 25 requests give
				// 3, and 40 or more give 5.
				if (maxCount < 10)
				{
					maxCount = 1;
				}
				else if (maxCount < 20)
				{
					maxCount = 2;
				}
				else if (maxCount < 30)
				{
					maxCount = 3;
				}
				else if (maxCount < 40)
				{
					maxCount = 4;
				}
				else
				{
					maxCount = 5;
				}
				for (; i < requests.Count; )
				{
					CacheRequest crq = requests[i];
					Request rq = crq.request;
					// A request with no load (the asset was already present) goes straight to
					// commit; an unfinished load is skipped and later requests are still checked.
					if (rq != null)
					{
						if (rq.isDone)
						{
							crq.cache.asset = rq.asset as GameObject;
						}
						else
						{
							++i;
							continue;
						}
					}
					PrefabPool.Cache cache = crq.cache;
					// A positive result means the cache has no items left waiting, so the request
					// is done and the rest of the budget carries on. For example, a budget of 3
					// and one waiting item leaves 2. Zero stops the loop, and the request is
					// retried next frame.
					int leftCount = crq.pool.CheckCommit(cache, maxCount);
					if (leftCount > 0)
					{
						maxCount = leftCount;
						RemoveRequest(i);
						// A cache that CheckCommit marked Fail for a missing prefab stays Fail.
						if (!cache.IsFail)
							cache.state = PrefabPool.CacheState.Done;
						// Refreshes the cache age used by CheckCacheIdle.
						cache.tick = System.Environment.TickCount;
						continue;
					}
					else
					{
						break;
					}
				}
			}
			catch
			{
				// The request that threw is dropped and its cache marked Fail, so it does not block
				// the requests after it.
				requests[i].cache.state = PrefabPool.CacheState.Fail;
				RemoveRequest(i);
			}
		}
	}
	public static void Clear()
	{
		if (mInstance == null)
		{
			return;
		}
		List<PrefabPool> pools = mInstance.pools;
		for (int i = 0; i < pools.Count; ++i)
			pools[i].Clear();
	}

	public static void RebuildPrefabPool()
	{
		if (mInstance == null)
		{
			return;
		}
		mInstance.INTERNAL_RebuildPrefabPool();
	}

	void INTERNAL_RebuildPrefabPool()
	{
		int c = pools.Count;
		for (int i = 0; i < c; ++i)
			pools[i].RebuildPool();
		// Queued requests point at caches that RebuildPool just dropped.
		requests.Clear();
		freeRequests.Clear();
	}

	IEnumerator CheckIdle()
	{
		// Idles until at least one pool has registered.
		while (pools.Count == 0)
			yield return new WaitForSeconds(30);

		int count = 0;
		WaitForSeconds wait = null;
		while (true)
		{
			int order;
			for (order = 0; order < pools.Count; ++order)
			{
				PrefabPool pool = pools[order];
				for (int index = 0; ; )
				{
					if (SceneLoad.IsAssetUnsafe)
						break;
					// CheckCacheIdle frees at most one thing per call and returns the index to
					// resume from, or -1, so releases are spread one per frame.
					index = pool.CheckCacheIdle(index);
					if (index < 0)
						break;
					yield return null;
				}
			
				if (count != pools.Count)
				{
					count = pools.Count;
					// The pause between pools is 60 seconds divided among the pools, clamped to 1
					// to 10 seconds: 4 pools give 15, clamped to 10; 100 pools give 0.6, raised to
					// 1.
					float t = 60.0f / count;
					if (t < 1)
						t = 1;
					else if (t > 10)
						t = 10;
					wait = new WaitForSeconds(t);
				}
				yield return wait;
			}
		}
	}
}
