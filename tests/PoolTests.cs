/*
 * Checks the texture pool and the prefab object pool inside a game from AssetTests.Game, advancing
 * frames with RunUntil until a condition holds or a limit runs out. The texture test loads by URI,
 * both at once and asynchronously. It then hands textures and lazy atlases to the pool, shortens
 * the pool's life and checks that assets still drawn by a UI element survive while the others are
 * unloaded. The prefab test spawns, recycles and respawns pooled objects under a scaled parent,
 * then shortens item life so that idle instances are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PoolTests
{
    /// <summary>
    /// Gives each texture a name, and its Unity bool conversion later shows whether the pool
    /// destroyed it.
    /// </summary>
    static Texture2D Tex(string name) { return new Texture2D(2, 2) { name = name }; }

    static UIAtlas Atlas(Texture tex)
    {
        // mLazy is set so that RegisterLazyAtlas handles it as a lazy atlas; GetTexture later
        // reads the texture back through spriteMaterial.
        var a = new GameObject("atlas").AddComponent<UIAtlas>();
        a.mLazy = true;
        a.spriteMaterial = new Material { mainTexture = tex };
        return a;
    }

    [Fact]
    public void TexturePoolCachesByUriReleasesIdleAndUnloadsWhenQuiet()
    {
        using (var run = AssetTests.Game())
        {
            var pool = AssetPoolManager.mTexturesPool;
            var red = pool.Load("pics/red");
            // The same handle comes back for a repeated URI, so the pool caches entries by URI.
            Assert.Same(red, pool.Load("pics/red"));
            var blue = pool.LoadAsync("pics/blue");
            Assert.True(blue.isAsync);
            var none = pool.LoadAsync("pics/none");
            // The condition never holds, so this only runs until its limit of 2, giving both async
            // loads time to finish or fail.
            run.RunUntil(() => false, 2);
            Assert.True(blue.isDone && none.isFail);
            Assert.Null(pool.Load("pics/none"));
            // Found loaded already: done at once, and kept for the pool's life.
            var other = new AssetPoolX<Texture>().LoadAsync("pics/red");
            Assert.True(other.isDone);

            // Shown: the red texture, and the texture of one of two lazy atlases.
            new GameObject("shown").AddComponent<UITexture>().mainTexture = red.asset as Texture;
            var shownAtlas = Atlas(Tex("shown atlas"));
            new GameObject("sprite").AddComponent<UISprite>().atlas = shownAtlas;
            var idleAtlas = Atlas(Tex("idle atlas"));
            pool.RegisterLazyAtlas(shownAtlas);
            pool.RegisterLazyAtlas(idleAtlas);
            var runtime = Tex("runtime");
            // Kept before unloading so the Texture object can still be tested after the handle's
            // asset is cleared.
            var blueTex = blue.asset;
            pool.Add("pics/red");
            pool.Add("pics/blue");
            pool.Add(runtime);
            // A life of 1 lets idle entries expire almost at once; 6000 is only the upper bound of
            // the wait.
            pool.life = 1;
            Assert.True(run.RunUntil(() => red.isNone, 6000));
            // The extra run after red expires gives the other released entries time to unload
            // before the checks.
            run.RunUntil(() => false, 700);
            Assert.False(blueTex);
            Assert.False(runtime);
            Assert.True(red.asset == null);
            Assert.Null(idleAtlas.GetTexture());
            // This atlas keeps its texture because a UISprite uses it, while the unused lazy atlas
            // has lost its own.
            Assert.NotNull(shownAtlas.GetTexture());
            Assert.True(other.isDone);
            // The red texture is still active because the UITexture shown above draws it.
            Assert.True(UIDrawCall.CheckActiveTexture(Waste.AssetBundleManager.GetAsset<Texture>("pics/red")));

            // With atlas auto unload off, queued atlases and textures are unloaded as well.
            GameGlobal.IsEnableAtlasAutoUnload = false;
            // The finally block puts the global flag back so later tests run with atlas auto
            // unload on.
            try
            {
                var queuedAtlas = Atlas(Tex("queued atlas"));
                var queued = Tex("queued");
                pool.Add(queuedAtlas);
                pool.Add(queued);
                Assert.True(run.RunUntil(() => !queued, 3000));
                Assert.Null(queuedAtlas.GetTexture());
            }
            finally
            {
                GameGlobal.IsEnableAtlasAutoUnload = true;
            }
        }
    }

    [Fact]
    public void PrefabPoolSpawnsRecyclesAndDropsIdleItems()
    {
        using (var run = AssetTests.Game())
        {
            var parent = new GameObject("parent");
            // A parent scale of 3 shows that a spawn resets localScale to one instead of keeping a
            // scaled value.
            parent.transform.localScale = new Vector3(3, 3, 3);
            var ball = parent.SpawnGameObject("menu/items/ball");
            Assert.Same(parent.transform, ball.transform.parent);
            Assert.Equal(Vector3.one, ball.transform.localScale);
            Assert.NotNull(ball.transform.Find("Shine"));
            ball.GreenRecycle();
            Assert.False(ball.activeSelf);
            // Recycling moves the object out from under its parent as well as deactivating it.
            Assert.NotSame(parent.transform, ball.transform.parent);
            // The next spawn of the same path reuses the recycled instance.
            Assert.Same(ball, parent.SpawnGameObject("menu/items/ball"));
            // Ball is active again, so this spawn makes a new instance; the position given is
            // applied as a local position.
            var box = parent.transform.Spawn<BoxCollider>("menu/items/ball", new Vector3(1, 2, 0));
            Assert.NotSame(ball, box.gameObject);
            Assert.Equal(new Vector3(1, 2, 0), box.transform.localPosition);
            Assert.Null(parent.SpawnGameObject("menu/items/none"));
            // Recycled through the item itself, then spawned again.
            var item = PrefabManager.objectsPool.Spawn("menu/items/ball");
            item.GreenRecycle();
            Assert.Same(item, PrefabManager.objectsPool.Spawn("menu/items/ball"));
            // Recycling through mGo returns the item to the pool just as recycling the item does.
            item.mGo.GreenRecycle();
            Assert.Same(item, PrefabManager.objectsPool.Spawn("menu/items/ball"));
            item.GreenRecycle();

            ball.GreenRecycle();
            box.gameObject.GreenRecycle();
            // An itemLife of 1 lets both idle instances expire, and the wait ends once both are
            // destroyed.
            PrefabManager.objectsPool.itemLife = 1;
            Assert.True(run.RunUntil(() => !ball && !box, 4000));
        }
    }
}
