/*
 * Tests drag-and-drop items and surfaces, and the tangram check of which slot holds a dropped
 * piece, using scripted touches and a Lua addon named "scene". Game starts a GameRun with that
 * addon and two prefabs, waits until GameAppLoad exists and the addon is loaded, and then calls
 * the addon's Build. Build wires Lua handlers that log lines beginning with "> ". Touch replays
 * one press, drag and release, and Events collects the logged lines without their prefix. Each
 * test compares those lines and the item's parent and position with the expected ones.
 */
using UnityEngine;
using Xunit;

public class DragDropTests
{
    /// <summary>
    /// With orthographic size 360 on a 720 px tall screen, one world unit is one screen pixel.
    /// </summary>
    const string Cam = "{\"name\": \"Camera\", \"position\": [0, 0, -100], \"components\": [{\"type\": \"Camera\", \"orthographic\": true, \"orthographicSize\": 360}, {\"type\": \"UICamera\"}]}";
    /// <summary>
    /// Returns a square collider and a UITexture of the same size and the given depth, as two JSON
    /// component entries to splice into a list.
    /// </summary>
    static string Box(int size, int depth)
    {
        return $"{{\"type\": \"BoxCollider\", \"size\": [{size}, {size}, 1]}}, {{\"type\": \"UITexture\", \"mWidth\": {size}, \"mHeight\": {size}, \"mDepth\": {depth}}}";
    }

    // The world is screen pixels about the centre (640, 360): an item at (-400, 0) is under the screen point (240, 360).
    static readonly string Drag = "{\"name\": \"Drag\", \"components\": [{\"type\": \"DragDropRoot\"}], \"children\": [" + Cam + ", " +
        "{\"name\": \"Shelf\", \"position\": [-400, 0, 0], \"components\": [{\"type\": \"UIPanel\", \"clipping\": \"SoftClip\", \"baseClipRegion\": [0, 0, 300, 300]}], \"children\": [" +
        "{\"name\": \"Item\", \"components\": [" + Box(100, 2) + ", {\"type\": \"DragDropItem\", \"smoothDragStart\": false}]}]}, " +
        "{\"name\": \"Surface\", \"position\": [300, 0, 0], \"components\": [" + Box(200, 1) + ", {\"type\": \"DragDropSurface\"}]}]}";

    // Slot A is the triangle (100, 0) (100, 100) (0, 0), slot B the square 250..350 x -50..50; the piece Tri starts at (-400, 0).
    static readonly string Tangram = "{\"name\": \"Tangram\", \"components\": [{\"type\": \"DragDropRoot\"}], \"children\": [" + Cam + ", " +
        "{\"name\": \"Board\", \"position\": [200, 0, 0], \"components\": [" + Box(400, 0) + ", {\"type\": \"DragDropSurface\"}, {\"type\": \"TangramScript\"}], \"children\": [{\"name\": \"Sys\", \"children\": [" +
        "{\"name\": \"SlotA\", \"position\": [-100, 0, 0], \"rotation\": [0, 0, 90], \"components\": [{\"type\": \"PolygonCollider2D\", \"points\": [[0, 0], [100, 0], [0, 100]]}]}, " +
        "{\"name\": \"SlotB\", \"position\": [100, 0, 0], \"components\": [{\"type\": \"PolygonCollider2D\", \"points\": [[-50, -50], [50, -50], [50, 50], [-50, 50]]}]}]}]}, " +
        "{\"name\": \"Pieces\", \"children\": [{\"name\": \"Tri\", \"position\": [-400, 0, 0], \"components\": [" + Box(100, 2) +
        ", {\"type\": \"DragDropItem\"}, {\"type\": \"TangramShape\", \"shapePolygon\": \"Pieces/Tri/Poly\"}], " +
        "\"children\": [{\"name\": \"Poly\", \"components\": [{\"type\": \"PolygonCollider2D\", \"points\": [[0, 0], [100, 0], [0, 100]]}]}]}]}]}";

    // The game with the addon "scene" (its Lua below, plus Do(code) run in the addon's table); Build gets the GameAppLoad object.
    static GameRun Game(string lua)
    {
        // module.json lists scene.lua as the addon's only file, and the log and Do helpers are
        // appended to the test's Lua.
        var run = new GameRun("function onDownloadFinished() return 0 end",
            ("Resources/lua/src/module.json", "{\"scene\": {\"files\": [\"lua/scene\"]}}"),
            ("Resources/lua/scene.lua", lua + "\nfunction log(...) print('> ' .. table.concat({...}, ' ')) end\nfunction Do(s) setfenv(assert(loadstring(s)), getfenv(1))() end"),
            ("Resources/menu/drag.prefab", Drag), ("Resources/menu/tangram.prefab", Tangram)).Start();
        Assert.True(run.RunUntil(() => GameApp.mInstance.transform.Find("GameAppLoad") != null
            && LuaToAddonMgr.mAddons.TryGetValue("scene", out var a) && a.m_LoadState == E_ADDON.LOADED));
        run.CallAddon("scene", "Build", GameApp.mInstance.transform.Find("GameAppLoad").gameObject);
        return run;
    }

    // A touch pressed at (x0, y0), moved 50 px right (the drag starts), then to (x1, y1) and released there; mid runs before the release.
    static void Touch(GameRun run, int x0, int y0, int x1, int y1, System.Action mid = null)
    {
        // The script is keyed to absolute frames: down at f+1, the 50 px move at f+2 that starts
        // the drag, the move to (x1, y1) at f+3, and the release at f+5.
        int f = Time.frameCount;
        Input.SetScript($"{f + 1} down 0 {x0} {y0}\n{f + 2} move 0 {x0 + 50} {y0}\n{f + 3} move 0 {x1} {y1}\n{f + 5} up 0 {x1} {y1}");
        // Four frames reach f+4, so mid runs while the item is still held at (x1, y1). The next
        // three frames cover the release and let it settle.
        run.RunUntil(() => false, 4);
        mid?.Invoke();
        run.RunUntil(() => false, 3);
    }

    /// <summary>
    /// Unity's Vector3 == allows a tiny tolerance, and a failure prints the actual vector.
    /// </summary>
    static void At(Vector3 want, Vector3 got) { Assert.True(want == got, got.ToString()); }

    static string[] Events(GameRun run) { return run.Log.FindAll(l => l.StartsWith("> ")).ConvertAll(l => l.Substring(2)).ToArray(); }

    [Fact]
    public void DraggedItemMovesUnderTheRootAndGoesHomeUnlessItStays()
    {
        using (var run = Game(@"
function Build(app)
    ui = app:GO_AddChild('menu/drag')
    item = ui:GO_Find('Shelf/Item'):GO_GetComponent(DragDropItem)
    ui:GO_Find('Surface').GO_index = 9
    item.GO_index, item.GO_depth = 4, -2
    log('item', item.GO_index, item.GO_depth, tostring(item.interactable), tostring(item.Staying), tostring(item.StayWhenRelease))
    item:SetScript('OnDragDropStart', function(go) log('start', go.GO_index) end)
    item:SetScript('OnDragDropRelease', function(go, on) log('release', on.GO_index, tostring(item.Staying)) end)
end"))
        {
            var root = GameApp.mInstance.transform.Find("GameAppLoad/drag(Clone)");
            Transform shelf = root.Find("Shelf"), item = shelf.Find("Item"), surface = root.Find("Surface");
            // Screen (240, 360) is world (-400, 0), the item's centre. Screen (940, 380) is world
            // (300, 20) on the Surface, where the item follows the touch under the drag root.
            Touch(run, 240, 360, 940, 380, () =>
            {
                Assert.Same(root, item.parent);
                At(new Vector3(300, 20, 0), item.position);
                Assert.Same(surface.gameObject, UICamera.hoveredObject);
            });
            // Without StayWhenRelease, the item returns home to the shelf's origin after the drop.
            Assert.Same(shelf, item.parent);
            At(Vector3.zero, item.localPosition);

            // With StayWhenRelease the item stays under the root where it was dropped, until
            // RecycleStation sends it back.
            run.CallAddon("scene", "Do", "item.StayWhenRelease = true");
            Touch(run, 240, 360, 940, 380);
            Assert.Same(root, item.parent);
            At(new Vector3(300, 20, 0), item.position);
            run.CallAddon("scene", "Do", "local s = tostring(item.Staying) item:RecycleStation() log('staying', s, tostring(item.Staying))");
            Assert.Same(shelf, item.parent);
            At(Vector3.zero, item.localPosition);

            // Dropped on nothing, a free item's station becomes the drop point kept inside the shelf's clip region (x -150..150).
            run.CallAddon("scene", "Do", "item.StayDragFree = true");
            // The drop at screen (440, 460) is world (-200, 100), which is local (200, 100) to the
            // shelf. x becomes 100, which keeps the 100-wide item's edge at the region's bound of
            // 150.
            Touch(run, 240, 360, 440, 460);
            Assert.Same(shelf, item.parent);
            At(new Vector3(100, 100, 0), item.localPosition);
            // World (-400, -50) is local (0, -50) to the shelf, and RecycleStation moves the item
            // to that new station.
            run.CallAddon("scene", "Do", "item:SnapToStation({x = -400, y = -50, z = 0}) item:RecycleStation()");
            At(new Vector3(0, -50, 0), item.localPosition);

            // Not interactable: the press misses the item.
            run.CallAddon("scene", "Do", "item.interactable = false log('interactable', tostring(item.interactable))");
            // Screen (240, 310) is world (-400, -50), the item's current place, yet the item does
            // not move.
            Touch(run, 240, 310, 940, 380);
            At(new Vector3(0, -50, 0), item.localPosition);

            // With no drag root the item moves under its own parent.
            run.CallAddon("scene", "Do", "item.interactable = true item:SnapToStation({x = -400, y = 0, z = 0}) item:RecycleStation()");
            root.GetComponent<DragDropRoot>().enabled = false;
            // While dragged, the item stays a child of the shelf but still follows the touch to
            // world (300, 20).
            Touch(run, 240, 360, 940, 380, () => { Assert.Same(shelf, item.parent); At(new Vector3(300, 20, 0), item.position); });
            At(Vector3.zero, item.localPosition);
            // The free drop onto nothing logs a start but no release, and the press on the
            // non-interactable item logs nothing.
            Assert.Equal(new[] { "item 4 -2 true false false", "start 4", "release 9 true", "start 4", "release 9 true", "staying true false",
                "start 4", "interactable false", "start 4", "release 9 false" }, Events(run));
        }
    }

    [Fact]
    public void TangramFindsTheSlotHoldingEveryVertexOfTheDroppedPiece()
    {
        using (var run = Game(@"
function Build(app)
    local ui = app:GO_AddChild('menu/tangram')
    ui:GO_Find('Board/Sys/SlotA').GO_index = 1
    ui:GO_Find('Board/Sys/SlotB').GO_index = 2
    local tri = ui:GO_Find('Pieces/Tri')
    local shape = tri:GO_GetComponent(TangramShape)
    shape:RotationZ(90)
    shape.GO_index = 5
    tri:GO_GetComponent(DragDropItem).StayWhenRelease = true
    tri:GO_SetScript('OnDragDropRelease', function(go, on)
        local slot = on:GO_GetComponent(TangramScript):GetShapeSection(shape)
        log('drop', shape.GO_name, shape.GO_index, slot and slot.GO_index or 'none')
    end)
end"))
        {
            // Rotated by 90 degrees the piece's corners are (0, 0) (0, 100) (-100, 0) about it; the drag lags the touch by the
            // 50 px it took to start. First two corners in slot B, one out; then exactly on slot A's corners.
            Touch(run, 260, 380, 1010, 330);
            // The drag starts at x 970 and ends at 770, so the piece moves by (-200, 50) to (100,
            // 0), with corners (100, 0), (100, 100) and (0, 0).
            Touch(run, 920, 330, 770, 380);
            Assert.Equal(new[] { "drop Tri 5 none", "drop Tri 5 1" }, Events(run));
            var ui = GameApp.mInstance.transform.Find("GameAppLoad/tangram(Clone)");
            // As in the other test, a staying item ends up under the drag root, so it is found as
            // "Tri" rather than "Pieces/Tri".
            Assert.True(ui.Find("Board").GetComponent<TangramScript>().IsContained(ui.Find("Tri").GetComponent<TangramShape>()));
        }
    }
}
