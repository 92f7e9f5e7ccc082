/*
 * Delays the release of UI textures and atlases until no new work has been queued for a set number
 * of frames, and then releases one item per pass. The Add overloads queue atlases, textures or
 * asset paths and stamp dirtyFrame with the current frame. Tick waits until mDelay frames have
 * passed since that stamp and skips while scene loading marks assets unsafe or while the bundle
 * load count is still changing. It then tries the lazy atlas pass first, then one queued atlas,
 * then one texture, then the newest path. RegisterLazyAtlas holds weak references for the lazy
 * pass, which runs only when automatic atlas unload is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
public class AssetPool_Texture : AssetPoolX<Texture>
{
	/// <summary>
	/// Paths waiting for release. Add skips duplicates, and Tick takes them from the end, so the
	/// newest path is handled first.
	/// </summary>
	private List<string> allAsset = new List<string>(50);
	private List<UIAtlas> allAtlas = new List<UIAtlas>(10);
	private List<Texture> allTextures = new List<Texture>(10);
	/// <summary>
	/// Weak references, so registering an atlas does not keep it alive; entries whose target has
	/// died are dropped during the lazy pass.
	/// </summary>
	private List<System.WeakReference> allWeakAtlas = new List<System.WeakReference>(10);
	/// <summary>
	/// Last value seen of AssetBundleManager.loadCount; if it differs on a pass, a load happened
	/// since the last check.
	/// </summary>
	private int loadCount = 0;
	/// <summary>
	/// Last UIDrawCall.drawIndex handled by the lazy pass, so the pass runs at most once for each
	/// change of that index.
	/// </summary>
	private int drawCallIndex = 0;
	/// <summary>
	/// Frame of the last Add or of the last Tick that got past the delay check; the wait is
	/// measured from here.
	/// </summary>
	private int dirtyFrame = 0;
	protected int mDelay = delay;
	private const int delay = 450;
	/// <summary>
	/// Each release pulls dirtyFrame back by this amount. With mDelay 450, the next pass comes 410
	/// frames after a release.
	/// </summary>
	private const int delayReduce = 40;
	/// <summary>
	/// Up to this many registered atlases are unloaded directly; above it, atlases are first
	/// checked against the textures of active draw calls.
	/// </summary>
	private const int usingMapCount = 5;

	public void Add(string u)
	{
		if (u == null || u.Length == 0)
			return;
		// The stamp is set even for a duplicate, so any Add call pushes back Tick's next release.
		dirtyFrame = UnityEngine.Time.frameCount;
		if (allAsset.Contains(u)) return;
		allAsset.Add(u);
	}
	public void Add(UIAtlas atlas)
	{
		// With automatic unload on, atlases go through RegisterLazyAtlas and the lazy pass, not
		// this queue.
		if (GameGlobal.IsEnableAtlasAutoUnload)
			return;
		if (atlas == null)
			return;
		dirtyFrame = UnityEngine.Time.frameCount;
		if (allAtlas.Contains(atlas))
			return;
		allAtlas.Add(atlas);
		// The wait follows the most recently added atlas; Tick resets it from the head of the
		// queue after each unload.
		mDelay = atlas.mUnloadFrame;
	}
	public void Add(Texture pTex)
	{
		if (pTex == null)
		{
			return;
		}
		dirtyFrame = UnityEngine.Time.frameCount;
		if (allTextures.Contains(pTex))
			return;
		allTextures.Add(pTex);
	}
	static void DestroyTexture(Texture tex)
	{
		// DestroyImmediate frees the texture at once instead of at the end of the frame.
		Object.DestroyImmediate(tex);
	}
	public void Tick()
	{
		int nFrame = UnityEngine.Time.frameCount;
		// With dirtyFrame 1000 and mDelay 450, the first frame that gets past this check is 1450.
		if (nFrame - dirtyFrame < mDelay)
			return;
		// The stamp is reset before the safety checks, so a pass that is skipped still costs a
		// full wait.
		dirtyFrame = nFrame;
		if (SceneLoad.IsAssetUnsafe)
			return;
		// The new count is saved and nothing is released, so a release happens only when the count
		// stays the same across two passes.
		if (loadCount != Waste.AssetBundleManager.loadCount)
		{
			loadCount = Waste.AssetBundleManager.loadCount;
			return;
		}
		// TickLazyAtlas returns true only after a lazy atlas pass, so the queues below run when auto
		// unload is off, or when the draw index has not changed.
		if (this.TickLazyAtlas()) return;
		// Queued atlases are handled before textures and paths, one per pass.
		if (allAtlas.Count > 0)
		{
			dirtyFrame -= delayReduce;
			UIAtlas atlas = allAtlas[0];
			allAtlas.RemoveAt(0);
			if (atlas.Unload())
			{
				FWDebugUtil.Log("AssetPool_Texture UIAtlas Unload: {0}", atlas.name);
			}
			// The next wait comes from the next atlas's mUnloadFrame, or goes back to 450 once the
			// queue is empty.
			if (allAtlas.Count > 0)
			{
				mDelay = allAtlas[0].mUnloadFrame;
			}
			else
			{
				mDelay = delay;
			}
			return;
		}
		if (allTextures.Count > 0)
		{
			dirtyFrame -= delayReduce;
			Texture texture = allTextures[0];
			allTextures.RemoveAt(0);
			// A texture still used by an active draw call leaves the queue without being
			// destroyed.
			if (UIDrawCall.CheckActiveTexture(texture)){
				return;
			}
			DestroyTexture(texture);
			texture = null;
			return;
		}
		int n = allAsset.Count;
		if (n == 0)
			return;
		string pathName = allAsset[n - 1];
		Texture tex = Waste.AssetBundleManager.GetAsset<Texture>(pathName);
		if (tex == null)
		{
			// The path stays queued while an async request for it is pending; if no request is
			// pending, the path is dropped.
			if (Waste.AssetBundleManager.CheckAsyncRequest(pathName))
				return;
			dirtyFrame -= delayReduce;
			allAsset.RemoveAt(n - 1);
			return;
		}
		dirtyFrame -= delayReduce;
		allAsset.RemoveAt(n - 1);
		// The path has already been dequeued, so a texture that is still drawn is kept and not
		// checked again.
		if (UIDrawCall.CheckActiveTexture(tex))
		{
			return;
		}
		Cache cache;
		if (cacheDict.TryGetValue(pathName, out cache))
		{
			cache.Clear();
		}
		Waste.AssetBundleManager.Xpq3AssetInfo info = Waste.AssetBundleManager.GetAssetInfo(pathName);
		// Only assets whose info reports sourceType 2 and fileType 2 are destroyed; for other
		// assets, only the cache entry is cleared.
		if (info.sourceType == 2 && info.fileType == 2)
		{
			FWDebugUtil.Log("AssetPool_Texture Object.Destroy: {0}", pathName);
			DestroyTexture(tex);
			tex = null;
			return;
		}
	}

	/// <summary>
	/// Scratch map from atlas texture instance ID to the atlases that share that texture; it is
	/// used only inside one lazy pass and cleared at the end of it.
	/// </summary>
	static Dictionary<int, UnloadUIAtlas> mCacheDic = new Dictionary<int, UnloadUIAtlas>(10);

	/// <summary>
	/// Groups the atlases that share one texture. mAtlas holds the first one seen and mAtlases any
	/// others; mUnload starts true and is cleared when an active draw call uses the texture.
	/// </summary>
	class UnloadUIAtlas
	{
		public List<System.WeakReference> mAtlases;
		public System.WeakReference mAtlas;
		public bool mUnload;
		public UnloadUIAtlas()
		{
		}
		public void AddAtlas(System.WeakReference atlas)
		{
			if(mAtlases == null)
				mAtlases = new List<System.WeakReference>(2);
			mAtlases.Add(atlas);
		}
		public System.WeakReference GetAtlasThenClear()
		{
			System.WeakReference atlas = mAtlas;
			mAtlas = null;
			return atlas;
		}
		public List<System.WeakReference> GetAtlasesThenClear()
		{
			List<System.WeakReference> atlases = mAtlases;
			mAtlases = null;
			return atlases;
		}
		public void DontUnload()
		{
			mUnload = false;
		}
		public List<System.WeakReference> Atlases
		{
			get { return mAtlases; }
		}
	}

	/// <summary>
	/// Removes the entry from allWeakAtlas by reference identity, then unloads the atlas data if
	/// the target is still alive.
	/// </summary>
	public void OnUnloadLazyAtlas(System.WeakReference atlasWeakReference)
	{
		UIAtlas atlas = atlasWeakReference.Target as UIAtlas;
		allWeakAtlas.Remove(atlasWeakReference);
		if (atlas != null)
		{
			atlas.UnloadData();
		}
		else
		{
			FWDebugUtil.LogError("Faild unload lazy atlas!");
		}
	}
	/// <summary>
	/// Returns true only when a pass ran, even if nothing was unloaded, so Tick skips its own
	/// queues for that pass.
	/// </summary>
	public bool TickLazyAtlas()
	{
		if (!GameGlobal.IsEnableAtlasAutoUnload)
		{
			if (allWeakAtlas.Count > 0)
			{
				allWeakAtlas.Clear();
			}
			return false;
		}
		// Runs only when the draw index has changed since the last pass.
		if (allWeakAtlas.Count > 0 && drawCallIndex != UIDrawCall.drawIndex)
		{
			drawCallIndex = UIDrawCall.drawIndex;
			int nAtlasCount = allWeakAtlas.Count;
			if (nAtlasCount <= usingMapCount)
			{
				int i = 0;
				// i moves forward only when an entry is kept, because RemoveAt shifts the next
				// entry into slot i. For A, B, C with A removed, B is checked at index 0 and the
				// count becomes 2.
				while (i < nAtlasCount)
				{
					UIAtlas atlas = allWeakAtlas[i].Target as UIAtlas;
					// Atlases whose Unload returns false stay registered and are tried again on a
					// later pass.
					if (atlas == null || atlas.Unload())
					{
						allWeakAtlas.RemoveAt(i);
						nAtlasCount--;
					}
					else
					{
						i++;
					}
				}
			}
			else
			{
				try
				{
					int i = 0;
					while (i < nAtlasCount)
					{
						UIAtlas atlas = allWeakAtlas[i].Target as UIAtlas;
						Texture atlasTex = null;
						if (atlas)
						{
							atlasTex = atlas.GetTexture();
						}
						// Entries with a dead atlas or no texture are dropped.
						if (atlas == null || atlasTex == null)
						{
							allWeakAtlas.RemoveAt(i);
							nAtlasCount--;
							continue;
						}
						int texId = atlasTex.GetInstanceID();
						if (!mCacheDic.ContainsKey(texId))
						{
							mCacheDic[texId] = new UnloadUIAtlas() { mAtlas = allWeakAtlas[i], mUnload = true };
						}
						else
						{
							UnloadUIAtlas unloadAtlas = mCacheDic[texId];
							unloadAtlas.AddAtlas(allWeakAtlas[i]);
							mCacheDic[texId] = unloadAtlas;
						}
						i++;
					}
					// Marks every group whose texture is drawn by an active draw call, so those
					// atlases are kept.
					int count = UIDrawCall.activeList.size;
					for (int k = 0; k < count; k++)
					{
						UIDrawCall drawCall = UIDrawCall.activeList[k];
						if (drawCall)
						{
							Texture drawTex = drawCall.drawTexture;
							if (drawTex != null)
							{
								int drawTexId = drawTex.GetInstanceID();
								if (mCacheDic.ContainsKey(drawTexId))
								{
									UnloadUIAtlas unloadAtlas = mCacheDic[drawTexId];
									unloadAtlas.DontUnload();
									mCacheDic[drawTexId] = unloadAtlas;
								}
							}
						}
					}
					// Each group still marked has all of its atlases unloaded; OnUnloadLazyAtlas
					// also removes them from allWeakAtlas.
					foreach (KeyValuePair<int, UnloadUIAtlas> pair in mCacheDic)
					{
						if (!pair.Value.mUnload)
							continue;
						System.WeakReference atlasWeak = pair.Value.GetAtlasThenClear();
						OnUnloadLazyAtlas(atlasWeak);
						List<System.WeakReference> atlases = pair.Value.GetAtlasesThenClear();
						if (atlases != null)
						{
							count = atlases.Count;
							for (int t = 0; t < count; t++)
							{
								OnUnloadLazyAtlas(atlases[t]);
							}
							atlases.Clear();
						}
					}
				}
				catch (System.Exception e)
				{
					FWDebugUtil.LogError("Tick, LazyAtlas exception {0}", e.ToString());
				}
				finally
				{
					// The map is cleared even after an exception, so the next pass starts empty.
					mCacheDic.Clear();
				}
			}
			return true;
		}
		return false;
	}

	public void RegisterLazyAtlas(UIAtlas atlas)
	{
		if (!GameGlobal.IsEnableAtlasAutoUnload)
		{
			return;
		}
		if (!atlas.mLazy)
			return;
		int atlasCount = this.allWeakAtlas.Count;
		for (int i = 0; i < atlasCount; ++i)
		{
			UIAtlas targetAtlas = allWeakAtlas[i].Target as UIAtlas;

			// Dead entries never match, so an atlas can be registered again after its old
			// reference has died.
			if (targetAtlas && targetAtlas == atlas)
				return;
		}

		System.WeakReference atlasWeakReference = new System.WeakReference(atlas);
		allWeakAtlas.Add(atlasWeakReference);
		FWDebugUtil.LogNote("AssetPool_Texture UIAtlas Register: {0}", atlas.name);
	}
}
