/*
 * Runs UI tests end to end. UiRun writes a module.json that registers the Lua addon "scene" and
 * writes the test's prefab JSON under Resources/menu. It then starts the game and waits until
 * GameAppLoad exists and the addon is loaded. Last, it calls the addon's Build with that object
 * and requires it to print "built". Each test then feeds input scripts through UiRun.Play and
 * checks the components behind the Lua wrappers, calling addon functions with CallAddon between
 * stretches of frames. Because of this, globals that Build sets (btn, input, list, objs) must
 * still hold in later calls.
 */
using UnityEngine;
using Xunit;

// Starts the game with an addon and prefabs of the test's own, and plays input scripts.
public static class UiRun
{
    /// <summary>
    /// Camera JSON spliced into prefabs wherever they write CAMERA. With orthographicSize 360 the
    /// view is 720 units tall, and the tests press each widget at its world point plus (640, 360).
    /// For example, the button at (-300, 200) is pressed at screen (340, 560).
    /// </summary>
    const string Camera = "{'name': 'Camera', 'position': [0, 0, -100], 'components': [{'type': 'Camera', 'orthographic': true, 'orthographicSize': 360}, {'type': 'UICamera'}]}";

    // The game with the addon "scene" and the prefabs menu/<name> (' for "); Build(app) gets the GameAppLoad object.
    public static GameRun Game(string lua, params (string name, string json)[] prefabs)
    {
        // The module.json registers one addon, "scene", whose file list names lua/scene, the Lua
        // file written beside it.
        var run = new GameRun("function onDownloadFinished() return 0 end",
            ("Resources/lua/src/module.json", "{\"scene\": {\"files\": [\"lua/scene\"]}}"), ("Resources/lua/scene.lua", lua));
        // CAMERA is replaced before the quote swap, so the camera JSON's single quotes are turned
        // into double quotes too.
        foreach (var p in prefabs) run.Write("Resources/menu/" + p.name + ".prefab", p.json.Replace("CAMERA", Camera).Replace('\'', '"'));
        run.Start();
        // Build may only be called once the GameAppLoad child exists and the "scene" addon has
        // reached E_ADDON.LOADED; a failed wait fails the test here.
        Assert.True(run.RunUntil(() => GameApp.mInstance.transform.Find("GameAppLoad") != null
            && LuaToAddonMgr.mAddons.TryGetValue("scene", out var a) && a.m_LoadState == E_ADDON.LOADED));
        // Build receives the GameAppLoad GameObject, so prefabs it adds with GO_AddChild end up
        // under GameAppLoad as "<name>(Clone)", the path the tests look up.
        run.CallAddon("scene", "Build", GameApp.mInstance.transform.Find("GameAppLoad").gameObject);
        Assert.True(run.Logged("built"), string.Join("\n", run.Log));
        return run;
    }

    /// <summary>
    /// Script lines start with a frame number relative to now. The script stays set after this
    /// returns, so its later lines still play during the caller's next RunUntil calls.
    /// </summary>
    public static void Play(GameRun run, string script, int frames)
    {
        int f = Time.frameCount;
        // Rewrites each line's leading number, and the whitespace before it, into an absolute
        // frame. At frame 100, " 3 up 0 340 560" becomes "103 up 0 340 560".
        Input.SetScript(System.Text.RegularExpressions.Regex.Replace(script, @"^\s*(\d+)", m => (f + int.Parse(m.Groups[1].Value)).ToString(), System.Text.RegularExpressions.RegexOptions.Multiline));
        // The condition never holds, so the game simply runs for the given number of frames.
        run.RunUntil(() => false, frames);
    }
}

/// <summary>
/// Tests the Lua wrappers for Button, InputField, Slider and TextureGraphic against the sprites,
/// labels, colliders and slider values they drive.
/// </summary>
public class WidgetTests
{

    /// <summary>
    /// The button sits at (-300, 200) with a 200x80 collider, the input at (0, 200), the slider at
    /// (300, 200) with a 200-wide collider, and the sprite at (0, -100). Hidden starts inactive but
    /// still has a collider, so the collider checks cover inactive objects too.
    /// </summary>
    const string Widgets = @"{'name': 'Scene', 'children': [CAMERA,
        {'name': 'Atlas', 'components': [{'type': 'UIAtlas', 'spriteList': [{'name': 'star', 'width': 40, 'height': 30}]}]},
        {'name': 'Button', 'position': [-300, 200, 0], 'components': [{'type': 'BoxCollider', 'size': [200, 80, 1]},
            {'type': 'UISprite', 'atlas': 'Atlas', 'spriteName': 'btn'}, {'type': 'UIButton', 'mNormalSprite': 'btn'}],
            'children': [{'name': 'Label', 'components': [{'type': 'UILabel', 'mText': 'OK'}]}, {'name': 'Icon', 'components': [{'type': 'UISprite'}]}]},
        {'name': 'Input', 'position': [0, 200, 0], 'components': [{'type': 'BoxCollider', 'size': [300, 60, 1]}, {'type': 'UIInput', 'label': 'Input/Label'}],
            'children': [{'name': 'Label', 'components': [{'type': 'UILabel'}]}]},
        {'name': 'Slider', 'position': [300, 200, 0], 'components': [{'type': 'BoxCollider', 'size': [200, 40, 1]}, {'type': 'UISlider', 'mValue': 0.5}],
            'children': [{'name': 'Thumb', 'components': [{'type': 'UISprite'}]}]},
        {'name': 'Sprite', 'position': [0, -100, 0], 'components': [{'type': 'BoxCollider', 'size': [100, 100, 1]}, {'type': 'UISprite', 'atlas': 'Atlas'}]},
        {'name': 'Hidden', 'active': false, 'components': [{'type': 'BoxCollider'}, {'type': 'UISprite'}]}]}";

    [Fact]
    public void LuaDrivesButtonInputSliderAndTextureGraphic()
    {
        // Build itself asserts the wrapper rules: GetFontString by index and by child name,
        // GetTexture by child name, and the slider value clamped from 2 to 1.
        using (var run = UiRun.Game(@"
function Build(app)
    local s = app:GO_AddChild('menu/widgets')
    btn = s:GO_GetComponent(Button, 'Button')
    btn:SetNormalTexture('btn_n')
    btn:SetHighlightTexture('btn_h')
    btn:SetPressedTexture('btn_p')
    btn:SetScript('OnClick', function(go) print('click ' .. go.GO_index) end)
    assert(btn:GetScript('OnClick') ~= nil and btn:GetScript('OnDrag') == nil)
    btn.GO_index, btn.GO_depth = 4, -2
    assert(btn.GO_index == 4 and btn.GO_depth == -2 and btn:GetLazyTexture() == nil)
    assert(btn:GetFontString('Label').text == 'OK' and btn:GetFontString(1) == nil and btn:GetFontString(5) == nil)
    assert(btn:GetTexture() ~= nil and btn:GetTexture('Icon') ~= nil and btn:GetTexture('Label') == nil)
    input = s:GO_GetComponent(InputField, 'Input')
    input.text = 'hello'
    assert(input.text == 'hello' and input:GetTextField().text == 'hello' and input:GetFontString(0).text == 'hello')
    slider = s:GO_GetComponent(Slider, 'Slider')
    assert(slider.value == 0.5 and slider:GetTexture('Thumb') ~= nil and slider:GetFontString() == nil)
    slider.value = 2
    assert(slider.value == 1)
    tex = s:GO_GetComponent(TextureGraphic, 'Sprite')
    tex:SetTexture('star', true)
    tex:SetDrawFlip(7)
    tex:SetPosition(10, -120)
    local x, y = tex:GetPosition()
    assert(tex:GetWidth() == 40 and x == 10 and y == -120)
    tex.GO_index = 9
    hidden = s:GO_GetComponent(TextureGraphic, 'Hidden')
    print('built')
end
function Off()
    btn:Disable() input:Disable() slider:Disable() tex:Disable() hidden:Disable()
    tex:SetVisible(false)
end
function On()
    btn:Enable() input:Enable() slider:Enable() tex:Enable() hidden:Enable()
    tex:SetVisible(true)
end
function Typed() print('typed ' .. input.text) end", ("widgets", Widgets)))
        {
            var scene = GameApp.mInstance.transform.Find("GameAppLoad/widgets(Clone)");
            var sprite = scene.Find("Button").GetComponent<UISprite>();
            var tex = scene.Find("Sprite").GetComponent<UISprite>();
            var slider = scene.Find("Slider").GetComponent<UISlider>();
            // SetTexture('star', true) takes its 40x30 size from the atlas entry, and the
            // draw-flip set in Build ends as Flip.Both.
            Assert.Equal(("btn_n", "star", 40, 30, UIBasicSprite.Flip.Both), (sprite.spriteName, tex.spriteName, tex.width, tex.height, tex.flip));
            // Press the button (screen 340, 560), hover it with the mouse, press the slider at a quarter (890, 560).
            UiRun.Play(run, "1 down 0 340 560\n 3 up 0 340 560\n 5 move mouse 340 560\n 7 down 0 890 560\n 8 up 0 890 560", 2);
            Assert.Equal("btn_p", sprite.spriteName);
            run.RunUntil(() => false, 2);
            // Two more frames reach the release at relative frame 3, which restores the normal
            // sprite and fires OnClick with the index 4 that Build set.
            Assert.Equal("btn_n", sprite.spriteName);
            Assert.True(run.Logged("click 4"));
            run.RunUntil(() => false, 4);
            // Frames 5 to 8 hover the button and press the slider at x 890. The slider spans
            // screen x 840 to 1040, so (890 - 840) / 200 gives 0.25.
            Assert.Equal(("btn_h", 0.25f), (sprite.spriteName, slider.value));
            run.CallAddon("scene", "Off");
            Assert.All(scene.GetComponentsInChildren<BoxCollider>(true), c => Assert.False(c.enabled));
            Assert.False(tex.gameObject.activeSelf);
            // While disabled, a click on the button and a press at x 990, which would set the
            // slider to 0.75, must change nothing.
            UiRun.Play(run, "1 down 0 340 560\n 2 up 0 340 560\n 3 down 0 990 560\n 4 up 0 990 560", 5);
            Assert.Equal(0.25f, slider.value);
            Assert.Single(run.Log.FindAll(l => l == "click 4"));
            run.CallAddon("scene", "On");
            Assert.All(scene.GetComponentsInChildren<BoxCollider>(true), c => Assert.True(c.enabled));
            Assert.True(tex.gameObject.activeSelf);
            // Typed into the input once pressed; a press elsewhere deselects it.
            UiRun.Play(run, "1 down 0 640 560\n 2 up 0 640 560\n 3 text  player one\n 4 down 0 640 100\n 5 up 0 640 100\n 6 text !", 8);
            run.CallAddon("scene", "Typed");
            Assert.True(run.Logged("typed hello player one"), string.Join("\n", run.Log));
        }
    }
}

/// <summary>
/// Tests an endless vertical list whose recycled items Lua relabels, and a horizontal object list
/// whose clip is sized by registered display settings.
/// </summary>
public class ScrollViewTests
{
    /// <summary>
    /// Each list item is 100 tall. Its ScrollSurface names the "scene" module, whose
    /// OnScrollChanged writes "item &lt;GO_index&gt;" into the Label.
    /// </summary>
    const string Item = "{'name': 'Item', 'components': [{'type': 'ScrollSurface', 'luaModule': 'scene'}, {'type': 'UIWidget', 'mWidth': 280, 'mHeight': 100}], " +
        "'children': [{'name': 'Label', 'components': [{'type': 'UILabel', 'mWidth': 200, 'mHeight': 40}]}]}";
    const string Box = "{'name': 'Box', 'components': [{'type': 'UIWidget'}]}";
    /// <summary>
    /// Bare has a scroll view and settings but no tab or drag object, and it shows the clip region
    /// SetVDisplay applies on its own.
    /// </summary>
    static readonly string Lists = @"{'name': 'Scene', 'children': [CAMERA,
        {'name': 'Screen', 'components': [{'type': 'StretchedSticker', 'kShrinkInt': 'None'}]},
        {'name': 'Sticker', 'components': [{'type': 'DelegateSticker', 'widgetContainer': 'Screen'}]},
        {'name': 'List', 'components': [{'type': 'UIPanel', 'clipping': 'SoftClip'}, {'type': 'M3UIScrollView'},
            {'type': 'M3SVSettings', 'tabGo': 'List/Tab', 'dragInst': 'List/Drag', 'TopSticker': 'Sticker'}],
            'children': [{'name': 'Drag', 'components': [{'type': 'BoxCollider'}, {'type': 'M3UIDragScrollView'}]},
            {'name': 'Tab', 'components': [{'type': 'M3UIScrollEndless'}], 'children': [" + string.Join(", ", System.Linq.Enumerable.Repeat(Item, 6)) + @"]}]},
        {'name': 'Objects', 'position': [0, -250, 0], 'components': [{'type': 'UIPanel', 'clipping': 'SoftClip'}, {'type': 'M3UIScrollView', 'movement': 'Horizontal'},
            {'type': 'M3SVSettings', 'tabGo': 'Objects/Tab', 'dragInst': 'Objects/Drag', 'TopSticker': 'Sticker'},
            {'type': 'SurfaceSticker', 'kConstraint': 'Horizontal', 'widgetContainer': 'Screen'}],
            'children': [{'name': 'Drag', 'components': [{'type': 'BoxCollider'}, {'type': 'M3UIDragScrollView'}]},
            {'name': 'Tab', 'components': [{'type': 'M3UIScrollObjects', 'spacing': 120}], 'children': [" + string.Join(", ", System.Linq.Enumerable.Repeat(Box, 5)) + @"]}]},
        {'name': 'Bare', 'components': [{'type': 'UIPanel', 'clipping': 'SoftClip'}, {'type': 'M3UIScrollView'}, {'type': 'M3SVSettings'}]}]}";

    /// <summary>
    /// Lua that registers display 1 (vertical) and display 2 (horizontal) and applies them to the
    /// lists. It checks that each list gives only its own kind of scroller, and prepares the
    /// endless list with 6 items but a capacity of 20.
    /// </summary>
    const string Lua = @"
function OnScrollChanged(self)
    self.gameObject:GO_GetComponent(FontString, 'Label').text = 'item ' .. self.component.GO_index
end
function Build(app)
    local s = app:GO_AddChild('menu/lists')
    list, objects = s:GO_Find('List'), s:GO_Find('Objects')
    ScrollView.RgsVertical(1, 300, 400, 100, 10, 20, 0)
    ScrollView.RgsHorizontal(2, 400, 200, 100, 10, 20, 0)
    ScrollView.SetVDisplay(list, 1)
    ScrollView.SetHDisplay(objects, 2)
    ScrollView.SetVDisplay(s:GO_Find('Bare'), 1)
    ScrollView.SetCardSpacing(list, 100)
    ScrollView.SetScrollWheelFactor(objects, 2)
    assert(ScrollView.GetScrollObjects(list) == nil and ScrollView.GetScrollEndless(objects) == nil)
    endless = ScrollView.GetScrollEndless(list)
    endless:Init()
    endless:ResetPosition()
    endless:SetCapacity(20)
    assert(endless.GO_capa == 20 and #endless:GetTab() == 6 and endless:GetTab()[2].GO_index == 1)
    objs = ScrollView.GetScrollObjects(objects)
    objs:Init()
    print('built')
end
function Later()
    ScrollView.SetFullscreen(objects, 2)
    objs:ResetPosition()
end";

    /// <summary>
    /// Sorts the items by gid and requires consecutive gids from first. Each label must read "item
    /// &lt;gid&gt;", and items must sit 100 apart downward relative to the lowest gid, to two
    /// decimal places.
    /// </summary>
    static void AssertLabelsFollowItems(Transform tab, int first)
    {
        var items = tab.GetComponentsInChildren<ScrollSurface>();
        System.Array.Sort(items, (a, b) => a.gid.CompareTo(b.gid));
        for (int i = 0; i < items.Length; i++)
        {
            Assert.Equal(first + i, items[i].gid);
            Assert.Equal("item " + items[i].gid, items[i].transform.Find("Label").GetComponent<UILabel>().text);
            Assert.Equal(-100f * i, items[i].transform.localPosition.y - items[0].transform.localPosition.y, 2);
        }
    }

    // How far the list has moved up: an item's place less its place in the list.
    static float ScrollOffset(Transform tab)
    {
        var item = tab.GetComponentInChildren<ScrollSurface>();
        // The item's resting place is -100 times its gid, so an item with gid 3 at y -250 gives an
        // offset of 50.
        return item.transform.localPosition.y + 100f * item.gid;
    }

    [Fact]
    public void DragScrollsTheEndlessListAndLuaRefillsRecycledItems()
    {
        using (var run = UiRun.Game(Lua, ("lists", Lists)))
        {
            var tab = GameApp.mInstance.transform.Find("GameAppLoad/lists(Clone)/List/Tab");
            run.RunUntil(() => false, 2);
            // After two frames of layout the tab rests at y 150 with items 0 to 5 in order.
            Assert.Equal(150f, tab.localPosition.y);
            AssertLabelsFollowItems(tab, 0);
            Assert.Equal(new Vector4(0, 0, 300, 400), tab.parent.parent.Find("Bare").GetComponent<UIPanel>().baseClipRegion);
            // A drag down at the top of the list springs back; a drag up by 350 (and its momentum) recycles the top items to the bottom.
            UiRun.Play(run, "1 down 0 640 400\n 2 move 0 640 350\n 3 move 0 640 300\n 4 up 0 640 300", 60);
            Assert.Equal(0f, tab.GetChild(0).localPosition.y, 1);
            // This drag runs from screen y 250 to 600, 350 pixels upward.
            UiRun.Play(run, "1 down 0 640 250\n 2 move 0 640 300\n 3 move 0 640 400\n 4 move 0 640 500\n 5 move 0 640 600\n 6 up 0 640 600", 60);
            int first = tab.GetComponentsInChildren<ScrollSurface>()[0].gid;
            // Takes the lowest gid, since GetComponentsInChildren returns the items in hierarchy
            // order, not gid order.
            foreach (var s in tab.GetComponentsInChildren<ScrollSurface>()) first = System.Math.Min(first, s.gid);
            Assert.InRange(first, 3, 6);
            AssertLabelsFollowItems(tab, first);
            // A drag held still for a dozen frames before its release does not run on.
            UiRun.Play(run, "1 down 0 640 300\n 2 move 0 640 350\n 3 move 0 640 400\n 4 move 0 640 450\n 17 up 0 640 450", 17);
            float held = ScrollOffset(tab);
            run.RunUntil(() => false, 60);
            // After release the list may move at most 10 more units.
            Assert.InRange(ScrollOffset(tab) - held, 0f, 10f);
        }
    }

    [Fact]
    public void WheelScrollsTheObjectListAndSettingsSizeTheClip()
    {
        using (var run = UiRun.Game(Lua, ("lists", Lists)))
        {
            var objects = GameApp.mInstance.transform.Find("GameAppLoad/lists(Clone)/Objects");
            var tab = objects.Find("Tab");
            // The tab starts at x -150 and boxes are 120 apart, so child 2 sits at 240 and child 4
            // at 480.
            Assert.Equal((-150f, 240f, 480f), (tab.localPosition.x, tab.GetChild(2).localPosition.x, tab.GetChild(4).localPosition.x));
            // Screen y 110 is world y -250, the Objects panel's height, so the wheel lands on that
            // list.
            UiRun.Play(run, "1 wheel mouse 640 110 -0.5", 60);
            Assert.Equal(-100f, objects.localPosition.x, 0);
            // The panel moves left by 100 and its clip offset moves right by 100, keeping the clip
            // in place on screen.
            Assert.Equal(100f, objects.GetComponent<UIPanel>().clipOffset.x, 0);
            run.CallAddon("scene", "Later");
            run.RunUntil(() => false, 60);
            // Later's SetFullscreen followed by ResetPosition brings the panel back to x 0.
            Assert.Equal(0f, objects.localPosition.x, 1);
            // The sticker measured the screen less the padding that SetHDisplay handed it through the DelegateSticker: the
            // SurfaceSticker stretched the clip's width, SetFullscreen its height.
            Assert.Equal(new Vector4(0, 0, 1270, 700), objects.GetComponent<UIPanel>().baseClipRegion);
            // The drag collider takes the same 1270x700 size as the clip region.
            Assert.Equal(new Vector3(1270, 700, 0), objects.Find("Drag").GetComponent<BoxCollider>().size);
        }
    }
}
