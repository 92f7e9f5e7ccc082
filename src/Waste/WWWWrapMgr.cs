/*
 * Queues HTTP requests and runs them one at a time from a coroutine on the game app.
 * CreateHTTPRequest appends a pooled bundle to the queue and returns its handle. WWWRoutine takes
 * the head bundle, builds and sends its request, calls the begin callback and yields on the
 * request. Then it removes the bundle, calls the finish callback, disposes the request and returns
 * the bundle to a pool of at most five. Create must run to start the coroutine. Destroy clears the
 * queue and nulls the singleton, which ends that coroutine at its next check; calls after that get
 * a fresh manager with no coroutine.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;

namespace Waste
{
public class WWWWrapMgr
{
	private static WWWWrapMgr instance = null;

	public delegate void OnWWWFunc(HTTPRequest www, object refdata);

	protected class WWWBundle
	{
		public string fileUri;
		public byte[] post;
		protected HTTPRequest www;

		public OnWWWFunc funcBegin;
		public OnWWWFunc funcFinish;

		public int handle;
		public object refData;

		/// <summary>
		/// True once CreateWWW has built the request; OnStopWWWRequest uses it to leave the request
		/// in flight alone.
		/// </summary>
		public bool isCreate { get{ return www != null; } }

		public HTTPRequest CreateWWW()
		{
			if (isCreate)
				return www;

			if (post != null)
			{
				www = new HTTPRequest(new Uri(fileUri), HTTPMethods.Post);
				www.RawData = post;
			}
			else
				www = new HTTPRequest(new Uri(fileUri));

			// Connect timeout is 4 seconds and the whole request 8 seconds.
			www.ConnectTimeout = TimeSpan.FromSeconds(4);
			www.Timeout = TimeSpan.FromSeconds(8);
			www.Send();

			return www;
		}

		public void Preprocess()
		{
			if (www != null && funcBegin != null)
				funcBegin(www, refData);
		}

		public void Postprocess()
		{
			if (www != null && funcFinish != null)
				funcFinish(www, refData);

			Dispose();
		}

		/// <summary>
		/// Drops the request without disposing it, so Postprocess then skips the finish callback.
		/// </summary>
		public void OnFailed()
		{
			www = null;
		}

		public void Dispose()
		{
			if (www != null)
			{
				www.Dispose();
				www = null;
			}
		}

		/// <summary>
		/// handle and refData are left as they are; OnCreateWWWRequest overwrites both when the
		/// bundle is reused.
		/// </summary>
		public void OnPut()
		{
			this.fileUri = null;
			this.post = null;

			this.www = null;

			this.funcBegin = null;
			this.funcFinish = null;
		}
	}

	protected class WWWBundlePool
	{
		/// <summary>
		/// Bundles returned while five are already pooled are dropped.
		/// </summary>
		protected const int max = 5;

		public Queue<WWWBundle> pool;

		public WWWBundlePool()
		{
			pool = new Queue<WWWBundle>();
		}

		public WWWBundle Get()
		{
			if (pool.Count > 0)
				return pool.Dequeue();
			
			return new WWWBundle();
		}

		public void Put(WWWBundle bundle)
		{
			if (bundle == null || pool.Count >= max)
				return;

			bundle.OnPut();

			pool.Enqueue(bundle);
		}

		public void Clear()
		{
			pool.Clear();
		}
	}

	protected bool mIsStop;

	protected LinkedList<WWWBundle> mRequestWWW;

	protected WWWBundlePool mBundlePool;

	protected int m_handle;

	protected WWWWrapMgr()
	{
		this.mIsStop = false;

		mRequestWWW=  new LinkedList<WWWBundle>();

		mBundlePool = new WWWBundlePool();

		m_handle = 0;
	}

	protected static WWWWrapMgr Get()
	{
		if (instance == null)
			instance = new WWWWrapMgr();

		return instance;
	}

	protected void OnStopWWWRequest(int handle)
	{
		// Searches from the newest entry and removes only the first match; unknown handles are
		// ignored, and so is the request in flight (the daemon removes it when it ends).
		for (var iter = mRequestWWW.Last; iter != null; iter = iter.Previous)
		{
			var req = iter.Value;
			if (req.handle == handle && !req.isCreate)
			{
				mRequestWWW.Remove(iter);
				break;
			}
		}
	}

	protected int OnCreateWWWRequest(string u, byte[] post, object data, OnWWWFunc funcBegin, OnWWWFunc funcFinish)
	{
		WWWBundle bundle = mBundlePool.Get();
		bundle.fileUri = u;
		bundle.post = post;
		// Postfix increment: handles start at 0 and rise by one per request.
		bundle.handle = m_handle++;
		bundle.funcBegin = funcBegin;
		bundle.funcFinish = funcFinish;
		bundle.refData = data;

		mRequestWWW.AddLast(bundle);

		return bundle.handle;
	}

	/// <summary>
	/// The loop ends once the manager that started it is destroyed. Each pass handles at most the
	/// head request, then waits a frame.
	/// </summary>
	public static IEnumerator WWWRoutine()
	{
		WWWWrapMgr self = instance;
		while (true)
		{
			if (instance != self)
				break;

			var request = instance.mRequestWWW;
			if (request != null && request.Count > 0)
			{
				var node = request.First;

				WWWBundle wwwRequest = node.Value;

				HTTPRequest www = wwwRequest.CreateWWW();
				wwwRequest.Preprocess();
				
				yield return www;

				// If the manager was destroyed during the wait, the loop ends without removing the
				// bundle or calling back.
				if (instance != self)
					break;

				if (www == null)
					wwwRequest.OnFailed();
				
				// The head is removed before the finish callback runs, so a callback that queues a
				// new request appends behind the remaining ones.
				request.RemoveFirst();
				wwwRequest.Postprocess();

				instance.mBundlePool.Put(wwwRequest);
			}

			yield return null;
		}
	}

	protected void StartDaemon()
	{
		GameApp app = GameApp.mInstance;
		app.StartCoroutine(WWWRoutine());
	}

	protected void OnDestroy()
	{
		mBundlePool.Clear();

		if (mRequestWWW.Count > 0)
		{
			// Only bundles whose request was created hold one to dispose.
			for (var iter = mRequestWWW.Last; iter != null; iter = iter.Previous)
			{
				var req = iter.Value;
				if (req != null)
					req.Dispose();
			}

			mRequestWWW.Clear();
		}
	}

	public static void Create()
	{
		WWWWrapMgr self = Get();
		self.StartDaemon();
	}

	public static void Destroy()
	{
		FWDebugUtil.LogNote("[WWWWrapMgr] destroy...");

		WWWWrapMgr self = Get();
		self.OnDestroy();
		// A new instance no longer matches the routine's captured self, so the old coroutine
		// exits.
		instance = null;
	}

	public static int CreateHTTPRequest(string url, byte[] post = null, object weak = null, OnWWWFunc funcBegin = null, OnWWWFunc funcFinish = null)
	{
		WWWWrapMgr self = Get();
		return self.OnCreateWWWRequest(url, post, weak, funcBegin, funcFinish);
	}

	public static void StopHTTPRequest(int handle)
	{
		WWWWrapMgr self = Get();
		self.OnStopWWWRequest(handle);
	}
}
}
