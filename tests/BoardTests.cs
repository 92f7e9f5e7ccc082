/*
 * Tests for board-style UI: a recycling tile grid in a scroll view, a helper that shifts two
 * groups of transforms, renderers sorted against a widget's draw call, and pinch-zoom on a board
 * camera. Each scene is a prefab written as JSON and paired with a name for UiRun.Game, whose Lua
 * Build adds it with GO_AddChild; Scene then finds the clone under GameAppLoad. Touches are
 * replayed as script lines of the form "frame down|move|up finger x y" through UiRun.Play. After
 * the frames run, the tests read positions, capacities and render queues.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests
{
    /// <summary>
    /// Unity names an instantiated copy after its prefab with "(Clone)" appended, so the prefab
    /// "grid" is found as GameAppLoad/grid(Clone).
    /// </summary>
    static Transform Scene(string name) { return GameApp.mInstance.transform.Find("GameAppLoad/" + name + "(Clone)"); }

    /// <summary>
    /// A 600 x 400 soft-clipped scroll view whose Tiles object uses the inactive 210 x 210 Page as
    /// its page prefab, and a full-size collider that drags the view.
    /// </summary>
    const string Grid = @"{'name': 'Scene', 'children': [CAMERA,
        {'name': 'Page', 'active': false, 'components': [{'type': 'TileSurface'}, {'type': 'UIWidget', 'mWidth': 210, 'mHeight': 210}]},
        {'name': 'View', 'components': [{'type': 'UIPanel', 'clipping': 'SoftClip', 'baseClipRegion': [0, 0, 600, 400]}, {'type': 'M3UIScrollView', 'movement': 'Unrestricted'}],
            'children': [{'name': 'Drag', 'components': [{'type': 'BoxCollider', 'size': [600, 400, 1]}, {'type': 'M3UIDragScrollView'}]},
            {'name': 'Tiles', 'components': [{'type': 'M3TileObjects', 'PrefabSurf': 'Page'}]}]}]}";

    // Every page sits at its cell's place of one grid (cell x to the right, cell y downwards, 210 apart).
    static void AssertOneGrid(TileSurface[] tab)
    {
        // o is the grid origin: the first page's position minus its own cell offset. For example,
        // a page at cell (2, 1) placed at (420, -210) gives o = (0, 0), and every other page must
        // then sit at o plus its own offset.
        Vector3 o = tab[0].transform.localPosition - new Vector3(tab[0].tileX * 210, -tab[0].tileY * 210);
        // The 0.01 tolerance absorbs float drift left after pages are moved during the drag.
        Assert.All(tab, t => Assert.True((o + new Vector3(t.tileX * 210, -t.tileY * 210) - t.transform.localPosition).magnitude < 0.01f));
    }

    [Fact]
    public void DragOnALargeGridRecyclesPagesToTheFarEdge()
    {
        using (var run = UiRun.Game("function Build(app) app:GO_AddChild('menu/grid') print('built') end", ("grid", Grid)))
        {
            var tiles = Scene("grid").GetComponentInChildren<M3TileObjects>();
            // The tile objects are set up by hand in this order: awake, init, then capacity 8 and
            // a drag gap of 0.
            tiles.ForceAwake();
            tiles.Init();
            tiles.SetCapacity(8);
            tiles.SetDragSvGap(0);
            var tab = tiles.GetTab();
            // Expected: a pool of 25 pages, capacity 8, five active pages in column 4, and page 24
            // in row 4.
            Assert.Equal((25, 8, 5, 4), (tab.Length, tiles.Capa, tab.Count(t => t.gameObject.activeSelf && t.tileX == 4), tab[24].tileY));
            // Drag the board up and left by 600 x 500 (screen 900, 200 to 300, 700).
            UiRun.Play(run, "1 down 0 900 200\n 2 move 0 800 280\n 3 move 0 650 400\n 4 move 0 500 520\n 5 move 0 400 600\n 6 move 0 300 700\n 7 up 0 300 700", 60);
            // Pages recycled past the far edge take cells beyond the first 5 x 5 block, so some
            // tileX and tileY reach 5. AssertOneGrid then checks that those pages still line up
            // with the pages that never moved.
            Assert.True(tab.Max(t => t.tileX) >= 5 && tab.Max(t => t.tileY) >= 5);
            AssertOneGrid(tab);
            // ResetPosition should put page 12, at cell (2, 2), at the origin and leave every page
            // inactive.
            tiles.ResetPosition();
            Assert.Equal((12, 2, 2), (System.Array.FindIndex(tab, t => t.transform.localPosition == Vector3.zero), tab[12].tileX, tab[12].tileY));
            Assert.All(tab, t => Assert.False(t.gameObject.activeSelf));
            // SetLocation(6, 7) centres on cell (6, 7): that page goes to the origin, all 25 pages
            // turn active, and they still form one grid.
            tiles.SetLocation(6, 7);
            var cell = tab.Single(t => t.tileX == 6 && t.tileY == 7);
            Assert.Equal(Vector3.zero, cell.transform.localPosition);
            Assert.Equal(25, tab.Count(t => t.gameObject.activeSelf));
            AssertOneGrid(tab);
        }
    }

    [Fact]
    public void ScrollPositionMovesTwoGroupsFromTheirBase()
    {
        Transform a = new GameObject("a").transform, b = new GameObject("b").transform;
        a.localPosition = new Vector3(1, 2, 0);
        var sp = new M3ScrollPosition();
        sp.AddTransToUp(a);
        sp.AddTransToDown(b);
        // Setting ToUp twice moves a by the latest value, not by the sum: a goes from (1, 2, 0) to
        // (1, 22, 0) after 10 and then 20.
        sp.ToUp = new Vector3(0, 10, 0);
        sp.ToUp = new Vector3(0, 20, 0);
        sp.ToDown = new Vector3(0, -5, 0);
        Assert.Equal((new Vector3(1, 22, 0), new Vector3(0, -5, 0), new Vector3(0, 20, 0)), (a.localPosition, b.localPosition, sp.ToUp));
        // After Clear, a no longer follows ToUp, so setting ToUp to zero leaves a at (1, 22, 0).
        sp.Clear();
        sp.ToUp = Vector3.zero;
        Assert.Equal(new Vector3(1, 22, 0), a.localPosition);
    }

    /// <summary>
    /// Back and Front are textured widgets at depths 1 and 5. Fx and its child Spark each have one
    /// material, and Other gets Spark's material later in the test.
    /// </summary>
    const string Sorted = @"{'name': 'Scene', 'children': [{'name': 'Back', 'components': [{'type': 'UITexture', 'mDepth': 1}]},
        {'name': 'Front', 'components': [{'type': 'UITexture', 'mDepth': 5}]},
        {'name': 'Other', 'components': [{'type': 'Renderer'}]},
        {'name': 'Fx', 'components': [{'type': 'Renderer', 'sharedMaterials': [{'name': 'a'}]}],
            'children': [{'name': 'Spark', 'components': [{'type': 'Renderer', 'sharedMaterials': [{'name': 'b'}]}]}]}]}";

    [Fact]
    public void SortedRenderersFollowTheWidgetsDrawCall()
    {
        // The Lua call sorts Fx against Back with an adjust of -1.
        using (var run = UiRun.Game(@"function Build(app)
    local s = app:GO_AddChild('menu/sorted')
    s:GO_Find('Fx'):GO_SetSortedBehavior(s:GO_Find('Back'), -1, false, 0, 1, true)
    print('built')
end", ("sorted", Sorted)))
        {
            var scene = Scene("sorted");
            Renderer fx = scene.Find("Fx").GetComponent<Renderer>(), spark = scene.Find("Fx/Spark").GetComponent<Renderer>(), other = scene.Find("Other").GetComponent<Renderer>();
            // Another renderer shares the child's material: it is sorted with it.
            other.sharedMaterial = spark.sharedMaterial;
            var back = scene.Find("Back").GetComponent<UIWidget>();
            // Both widgets share one texture, so at first one draw call at queue rq serves both of
            // them.
            back.mainTexture = scene.Find("Front").GetComponent<UIWidget>().mainTexture = new Texture2D(2, 2);
            // Two frames give the panel time to rebuild its draw calls.
            run.RunUntil(() => false, 2);
            int rq = back.drawCall.renderQueue;
            // With an adjust of -1, the materials of Fx, its child Spark and Other, which shares
            // Spark's material, all sit one queue before Back's draw call.
            Assert.Equal(new[] { rq - 1, rq - 1, rq - 1 }, new[] { fx.sharedMaterial.renderQueue, spark.sharedMaterial.renderQueue, other.sharedMaterial.renderQueue });
            // Raising Back above Front's depth of 5 moves Back to queue rq + 1, and the sorted
            // materials follow it to rq, still one queue before it.
            back.depth = 10;
            run.RunUntil(() => false, 2);
            Assert.Equal(rq + 1, back.drawCall.renderQueue);
            Assert.Equal(new[] { rq, rq }, new[] { fx.sharedMaterial.renderQueue, other.sharedMaterial.renderQueue });
        }
    }

    /// <summary>
    /// Root scales by 0.00277778 (1/360), so the orthographic camera of size 1 shows 2 / 0.00277778
    /// = 720 board units in height.
    /// </summary>
    const string Board = @"{'name': 'Scene', 'children': [{'name': 'Root', 'scale': [0.00277778, 0.00277778, 1], 'children': [
        {'name': 'Camera', 'position': [0, 0, -100], 'components': [{'type': 'Camera', 'orthographic': true, 'orthographicSize': 1},
            {'type': 'FGTouchInputProvider', 'ScaleRef': 'Root', 'mycamera': 'Root/Camera'}, {'type': 'Gestures'}]},
        {'name': 'Board'}]}]}";

    static void Near(Vector2 pos)
    {
        // Positions within 1 unit count as a match, and a failure prints the actual position.
        Assert.True(((Vector2)Gestures.GestTarget.localPosition - pos).magnitude < 1f, Gestures.GestTarget.localPosition.ToString());
    }

    [Fact]
    public void PinchZoomsTheBoardCameraAndKeepsTheBoardWithinBounds()
    {
        var platform = Application.platform;
        // Gestures runs as if on Android, and the finally block restores the platform for the
        // other tests.
        Application.platform = RuntimePlatform.Android;
        try
        {
            using (var run = UiRun.Game("function Build(app) app:GO_AddChild('menu/board') print('built') end", ("board", Board)))
            {
                var root = Scene("board").Find("Root");
                var cam = root.Find("Camera").GetComponent<Camera>();
                cam.GetComponent<Gestures>().Init();
                Gestures.GestTarget = root.Find("Board");
                Gestures.BoardScale = new Vector2(1500, 1000);
                // The bounds are half the surplus: (1500 - 1280) / 2 = 110 and (1000 - 720) / 2 =
                // 140.
                Gestures.CorrectBounds();
                // The board of 1500 x 1000 covers the screen of 1280 x 720 units while it is within (+-110, +-140).
                Gestures.MoveAndKeepWithinBounds(new Vector3(500, 0, 0));
                Assert.Equal(110f, Gestures.GestTarget.localPosition.x, 1);
                // The pivot keeps x = -50 but clamps y = 300 to 140.
                Gestures.PivotPosition(-50, 300);
                Near(new Vector2(-50, 140));
                // Fingers apart by 20 px a frame zoom in to 0.55, together zoom out to 1.15: the board is pulled within (+-14, +-86).
                string pinch = "1 down 0 540 360\n 1 down 1 740 360\n";
                // For steps i = 1..9, each finger sits 10, 20, 30, 40, 50, 40, 30, 20, 10 px out
                // from its start, so the fingers move from 200 px apart to 300 and back.
                for (int i = 1; i <= 9; i++) pinch += $"{i + 1} move 0 {540 - 10 * (i < 5 ? i : 10 - i)} 360\n {i + 1} move 1 {740 + 10 * (i < 5 ? i : 10 - i)} 360\n";
                UiRun.Play(run, pinch + "11 up 0 540 360\n 11 up 1 740 360", 5);
                Assert.Equal(0.55f, cam.orthographicSize, 3);
                run.RunUntil(() => false, 6);
                Assert.Equal(1.15f, cam.orthographicSize, 3);
                // At size 1.15 the view is 1472 x 828 units, so the bounds shrink to (1500 - 1472)
                // / 2 = 14 and (1000 - 828) / 2 = 86.
                Near(new Vector2(-14, 86));
                // With the bounds reset and not enlarged, the same pinch is expected to leave the
                // camera at size 1.
                Gestures.ResetKeepWithinBounds();
                Gestures.EnlargeBounds(false);
                UiRun.Play(run, pinch, 6);
                Assert.Equal(1f, cam.orthographicSize);
            }
        }
        finally
        {
            Application.platform = platform;
        }
    }
}
