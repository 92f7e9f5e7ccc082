/*
 * Paints on a board built by a Lua addon and checks the pixels of its drawing texture. Game writes
 * the addon, the board prefab and generated PNG textures into the run's content, starts the
 * program, waits for the addon to load and calls its Build. Later steps call the Lua functions
 * Mode, Api, Save and Load in the same way. Touch turns texel positions into a scripted finger
 * with one event per frame, so each tool is checked against the line art that Ink draws.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class PaintingTests
{
    // A board: the UI root, its camera, the screen-fitted area and a 160x120 canvas on a collider.
    const string Board = "{\"name\": \"Board\", \"components\": [{\"type\": \"UIRoot\"}], \"children\": [" +
        "{\"name\": \"Camera\", \"position\": [0, 0, -100], \"components\": [{\"type\": \"Camera\", \"orthographic\": true, \"orthographicSize\": 360}, {\"type\": \"UICamera\"}]}, " +
        "{\"name\": \"Area\", \"components\": [{\"type\": \"StretchedSticker\"}]}, " +
        "{\"name\": \"Canvas\", \"components\": [{\"type\": \"BoxCollider\", \"size\": [160, 120, 1]}, {\"type\": \"UITexture\", \"material\": {\"name\": \"Doodle\"}}, " +
        "{\"type\": \"DelegateSticker\", \"widgetContainer\": \"Area\"}, {\"type\": \"PaintingCanvas\"}]}]}";

    const string Lua = @"
function Build(app)
    board = app:GO_AddChild('paint/board')
    canvas = board:GO_Find('Canvas'):GO_GetComponent(PaintingCanvas)
    canvas:SetTexture('paint/mask')
end
function Mode(m, r, g, b)
    canvas:SetDrawingMode(m)
    if r then canvas:SetDrawingColor({r = r, g = g, b = b}) end
    canvas:SetEraseColor({r = 1, g = 1, b = 1})
    canvas:SetPencilPattern('paint/pattern')
    canvas:SetStampTexture('paint/stamp')
end";

    /// <summary>
    /// Bg is the drawing's colour before any painting; White is the erase colour that Mode sets.
    /// </summary>
    static readonly Color32 Bg = new Color32(251, 249, 239, 255), White = new Color32(255, 255, 255, 255);

    static byte[] Png(int w, int h, Func<int, int, Color32> f)
    {
        var px = new Color32[w * h];
        // Row y of px becomes texture row y, which SetPixels32 fills from the bottom.
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) px[y * w + x] = f(x, y);
        var t = new Texture2D(w, h);
        t.SetPixels32(px);
        return t.EncodeToPNG();
    }

    // Line art: a frame, a line down x = 79..80 (left | right) and a square outline whose inside is x 102..139, y 42..79.
    static bool Ink(int x, int y)
    {
        // The frame and the square's border are two texels thick; the square covers x 100..141 and
        // y 40..81.
        bool square = x >= 100 && x <= 141 && y >= 40 && y <= 81 && (x < 102 || x > 139 || y < 42 || y > 79);
        return x < 2 || x > 157 || y < 2 || y > 117 || x == 79 || x == 80 || square;
    }

    static GameRun Game(string lua)
    {
        var run = new GameRun("function onDownloadFinished() return 0 end",
            ("Resources/lua/src/module.json", "{\"paint\": {\"files\": [\"lua/paint\"]}}"),
            ("Resources/lua/paint.lua", Lua + lua), ("Resources/paint/board.prefab", Board));
        var black = new Color32(0, 0, 0, 255);
        run.Write("Resources/paint/mask.png", Png(160, 120, (x, y) => Ink(x, y) ? black : White));
        run.Write("Resources/paint/pattern.png", Png(2, 2, (x, y) => (x + y) % 2 == 0 ? new Color32(255, 0, 255, 255) : new Color32(255, 255, 0, 255)));
        run.Write("Resources/paint/stamp.png", Png(8, 8, (x, y) => x < 4 ? new Color32(0, 200, 0, 255) : new Color32(0, 0, 0, 0)));
        run.Write("Resources/paint/soft.png", Png(4, 4, (x, y) => new Color32(255, 255, 255, 128)));
        run.Start();
        // CallAddon reads the addon's module reference, so both GameAppLoad and the loaded paint
        // addon must exist first.
        Assert.True(run.RunUntil(() => GameApp.mInstance.transform.Find("GameAppLoad") != null && LuaToAddonMgr.mAddons.TryGetValue("paint", out var a) && a.m_LoadState == E_ADDON.LOADED));
        run.CallAddon("paint", "Build", GameApp.mInstance.transform.Find("GameAppLoad").gameObject);
        Assert.True(run.RunUntil(() => Canvas().drawTexture != null, 10));
        return run;
    }

    static PaintingCanvas Canvas(int n = 0)
    {
        return GameApp.mInstance.transform.Find("GameAppLoad").GetChild(n).Find("Canvas").GetComponent<PaintingCanvas>();
    }

    // A finger through texels (x, y) of a canvas whose texel (0, 0) is at screen (ox, oy): down, moves, up.
    static void Touch(GameRun run, int ox, int oy, params int[] xy)
    {
        int f = Time.frameCount, n = xy.Length / 2;
        var s = new StringBuilder();
        // Each line reads "frame kind finger x y": down on the next frame, one move for each
        // further point, then up at the last point on the frame after it. For example, Touch(run,
        // 560, 302, 84, 30) gives "f+1 down 0 644 332" and "f+2 up 0 644 332", and n + 2 frames
        // play all of it.
        for (int i = 0; i < n; i++) s.AppendLine($"{f + 1 + i} {(i == 0 ? "down" : "move")} 0 {xy[2 * i] + ox} {xy[2 * i + 1] + oy}");
        s.AppendLine($"{f + 1 + n} up 0 {xy[2 * n - 2] + ox} {xy[2 * n - 1] + oy}");
        Input.SetScript(s.ToString());
        run.RunUntil(() => false, n + 2);
    }

    static Color32 Px(Texture2D t, int x, int y) { return t.GetPixel(x, y); }

    [Fact]
    public void TouchesPaintInsideTheOutlines()
    {
        using (var run = Game(""))
        {
            var canvas = Canvas();
            Texture2D tex = canvas.drawTexture;
            Assert.Equal(160, tex.width);
            Assert.Equal(Bg, Px(tex, 50, 50));

            // Pencil: a stroke from the left region across the line stays left of it; a dot right of the line stays right.
            run.CallAddon("paint", "Mode", 1, 1, 0, 0);
            var red = new Color32(255, 0, 0, 255);
            // The stroke along y 60 stops at texel 78, before the line at 79..80, and goes no
            // further right; it reaches y 65 but not 67. The dot at 84 lands right of the line and
            // does not cross back over it.
            Touch(run, 560, 302, 40, 60, 60, 60, 100, 60);
            Touch(run, 560, 302, 84, 30);
            Assert.Equal(red, Px(tex, 40, 60));
            Assert.Equal(red, Px(tex, 78, 60));
            Assert.Equal(red, Px(tex, 60, 65));
            Assert.Equal(Bg, Px(tex, 60, 67));
            Assert.Equal(Bg, Px(tex, 79, 60));
            Assert.Equal(Bg, Px(tex, 85, 60));
            Assert.Equal(red, Px(tex, 86, 30));
            Assert.Equal(Bg, Px(tex, 78, 30));

            // Eraser: the erase colour over part of the stroke.
            run.CallAddon("paint", "Mode", 2);
            Touch(run, 560, 302, 20, 60, 62, 60);
            // The eraser from 20 to 62 whitens that part of the stroke and leaves the red further
            // right.
            Assert.Equal(White, Px(tex, 50, 60));
            Assert.Equal(red, Px(tex, 72, 60));

            // Flood fill: the whole inside of the square, nothing outside it.
            run.CallAddon("paint", "Mode", 3, 0, 0, 1);
            Touch(run, 560, 302, 120, 60);
            var blue = new Color32(0, 0, 255, 255);
            // The fill covers the square's inside from corner (102, 42) to (139, 79) and stops at
            // the border.
            Assert.Equal(blue, Px(tex, 102, 42));
            Assert.Equal(blue, Px(tex, 139, 79));
            Assert.Equal(Bg, Px(tex, 101, 60));
            Assert.Equal(Bg, Px(tex, 90, 60));
            Assert.Equal(Bg, Px(tex, 120, 90));

            // Pattern: the 2x2 pattern tiled over the drawing, in the right region only.
            run.CallAddon("paint", "Mode", 4);
            Touch(run, 560, 302, 90, 15, 140, 15);
            // The pattern follows texel parity: 110 + 16 is even and gives magenta, while 111 + 16
            // is odd and gives yellow.
            Assert.Equal(new Color32(255, 0, 255, 255), Px(tex, 110, 16));
            Assert.Equal(new Color32(255, 255, 0, 255), Px(tex, 111, 16));
            Assert.Equal(Bg, Px(tex, 78, 15));

            // Stamp: centred on the touch, its transparent half leaves the drawing.
            run.CallAddon("paint", "Mode", 5);
            Touch(run, 560, 302, 40, 100);
            // The 8x8 stamp centred at (40, 100) covers x 36..43 and y 96..103; only its opaque
            // left half, x 36..39, shows.
            Assert.Equal(new Color32(0, 200, 0, 255), Px(tex, 36, 96));
            Assert.Equal(new Color32(0, 200, 0, 255), Px(tex, 39, 103));
            Assert.Equal(Bg, Px(tex, 40, 100));
            Assert.Equal(Bg, Px(tex, 35, 100));
        }
    }

    [Fact]
    public void LuaMovesSavesErasesAndReloadsTheDrawing()
    {
        // Api moves the canvas and sets a soft black pencil with a press handler. Save drops the
        // handler, writes a PNG and a JPG snapshot, erases and hides the canvas. Load shows the
        // canvas again and reads a.png back into it and into a second board's canvas.
        using (var run = Game(@"
function Api()
    canvas:SetPosition(100, 50)
    local x, y = canvas:GetPosition()
    assert(x == 100 and y == 50)
    canvas:SetScript('OnPointerDown', function(go, down) print('press ' .. tostring(down)) end)
    canvas:SetDrawingMode(1)
    canvas:SetDrawingColor({r = 0, g = 0, b = 0})
    canvas:SetPencilSoft('paint/soft')
end
function Save()
    canvas:RemoveScript('OnPointerDown')
    assert(canvas:GetScript('OnPointerDown') == nil)
    assert(canvas:ScreenSnapshot('shots/a.png') and canvas:ScreenSnapshot('shots/b.JPG'))
    canvas:SetEraseColor({r = 1, g = 1, b = 1})
    canvas:Erase()
    canvas:SetVisible(false)
end
function Load(app)
    canvas:SetVisible(true)
    canvas:LoadRawImageData('shots/a.png', 160, 120)
    local other = app:GO_AddChild('paint/board'):GO_Find('Canvas'):GO_GetComponent(PaintingCanvas)
    other:SetTexture('paint/mask')
    other:LoadRawImageData('shots/a.png', 160, 120)
end"))
        {
            var canvas = Canvas();
            Texture2D tex = canvas.drawTexture;
            var ui = canvas.GetComponent<UITexture>();
            Assert.Same(tex, ui.mainTexture);
            Assert.Equal(160, ui.width);
            // The mask is the material's _DoodleTex, and texel (80, 10) lies on the line at x 80.
            var mask = (Texture2D)ui.material.GetTexture("_DoodleTex");
            Assert.Equal(new Color32(0, 0, 0, 255), Px(mask, 80, 10));

            // Moved by 100, 50: a soft black dot at texel (40, 60) blends half over the background.
            run.CallAddon("paint", "Api");
            // The canvas moved by (100, 50), so texel (0, 0) moves on screen from (560, 302) to
            // (660, 352).
            Touch(run, 660, 352, 40, 60);
            Assert.Contains("press true", run.Log);
            Assert.Contains("press false", run.Log);
            // The soft brush's alpha is 128, so black over Bg's red of 251 gives about 251 x 127 /
            // 255 = 125.
            Assert.InRange(Px(tex, 40, 60).r, 123, 127);
            Assert.Equal(Bg, Px(tex, 40, 67));
            var dot = Px(tex, 40, 60);

            run.CallAddon("paint", "Save");
            Assert.False(canvas.gameObject.activeSelf);
            Assert.Equal(White, Px(tex, 40, 60));
            var png = new Texture2D(2, 2);
            Assert.True(png.LoadImage(File.ReadAllBytes(Path.Combine(run.Persistent, "shots/a.png"))));
            // The snapshot holds the dot and the background from before Erase. The JPG starts with
            // the JPEG start-of-image marker even though its extension is upper-case.
            Assert.Equal(dot, Px(png, 40, 60));
            Assert.Equal(Bg, Px(png, 10, 10));
            var jpg = File.ReadAllBytes(Path.Combine(run.Persistent, "shots/b.JPG"));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg[..2]);

            // Reloaded on this canvas, and on a new one before its mask has arrived.
            int presses = run.Log.FindAll(l => l.StartsWith("press")).Count;
            run.CallAddon("paint", "Load", GameApp.mInstance.transform.Find("GameAppLoad").gameObject);
            Assert.Equal(dot, Px(tex, 40, 60));
            run.RunUntil(() => false, 3);
            Assert.Equal(dot, Px(Canvas(1).drawTexture, 40, 60));
            Assert.Same(Canvas(1).drawTexture, Canvas(1).GetComponent<UITexture>().mainTexture);
            // The handler was removed in Save, so this press prints nothing more.
            Touch(run, 660, 352, 40, 60);
            Assert.Equal(presses, run.Log.FindAll(l => l.StartsWith("press")).Count);
        }
    }
}
