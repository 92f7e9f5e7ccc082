/*
 * Tests the Lua bindings on GameObjects and scripted touches, using an addon named "scene" and two
 * prefabs. Game starts the run and waits until the addon is loaded, but does not call Build. Each
 * test calls Build itself with the GameAppLoad object, and may later call further Lua functions.
 * The first test checks the objects Lua built, moved, tweened and destroyed. The second replays
 * touches and mouse moves and compares the handler lines logged with "> ".
 */
using UnityEngine;
using Xunit;

public class GameObjectTests
{
    /// <summary>
    /// The UICamera shows tooltips after a 0.5 s hover.
    /// </summary>
    const string Root = "{\"name\": \"UIRoot\", \"components\": [{\"type\": \"DragDropRoot\"}], \"children\": [{\"name\": \"Camera\", \"position\": [0, 0, -100], \"components\": [" +
        "{\"type\": \"Camera\", \"orthographic\": true, \"orthographicSize\": 360}, {\"type\": \"UICamera\", \"tooltipDelay\": 0.5}]}]}";
    /// <summary>
    /// A 200 x 100 clickable widget with a 0.5 s Pop animation state and a Label child holding an
    /// NGUILazyTexture.
    /// </summary>
    const string Button = "{\"name\": \"Button\", \"components\": [{\"type\": \"BoxCollider\", \"size\": [200, 100, 1]}, " +
        "{\"type\": \"UITexture\", \"mWidth\": 200, \"mHeight\": 100, \"mDepth\": 1}, {\"type\": \"Animator\", \"states\": [{\"name\": \"Pop\", \"length\": 0.5}]}], " +
        "\"children\": [{\"name\": \"Label\", \"components\": [{\"type\": \"NGUILazyTexture\"}]}]}";

    // The game with the addon "scene" (its Lua below); the test hands it the GameAppLoad object, as Privedex.AppLoad_GetInstance would.
    static GameRun Game(string lua)
    {
        var run = new GameRun("function onDownloadFinished() return 0 end",
            ("Resources/lua/src/module.json", "{\"scene\": {\"files\": [\"lua/scene\"]}}"),
            ("Resources/lua/scene.lua", lua), ("Resources/menu/uiroot.prefab", Root), ("Resources/menu/button.prefab", Button)).Start();
        Assert.True(run.RunUntil(() => GameApp.mInstance.transform.Find("GameAppLoad") != null
            && LuaToAddonMgr.mAddons.TryGetValue("scene", out var a) && a.m_LoadState == E_ADDON.LOADED));
        return run;
    }

    static GameObject App { get { return GameApp.mInstance.transform.Find("GameAppLoad").gameObject; } }

    [Fact]
    public void LuaBuildsMovesFindsRotatesAndDestroysObjects()
    {
        using (var run = Game(@"
function Build(app)
    ui = app:GO_AddChild('menu/uiroot')
    a = ui:GO_AddChild('menu/button')
    b = ui:GO_AddChild('menu/button')
    a:GO_SetPosition(-200, 50)
    local x, y, z = a:GO_GetPosition()
    assert(x == -200 and y == 50 and z == 0)
    assert(ui.GO_childCount == 3 and ui:GO_GetChild(1) == a and ui:GO_GetChild(3) == nil)
    assert(a:GO_Find('Label').GO_parent == a and a:GO_Find('None') == nil and ui.GO_parent == app)
    assert(a:GO_GetNGUILazyTexture('Label') ~= nil and a:GO_GetNGUILazyTexture(0) ~= nil and a:GO_GetNGUILazyTexture() == nil)
    a.GO_index = 7
    a.GO_depth = 3
    assert(a.GO_index == 7 and b.GO_index == 0 and a.GO_depth == 3 and a.GO_self == nil)
    a.GO_worldPoint = {x = 10, y = 20, z = 0}
    local l = b:GO_WorldPointToLocal(a.GO_worldPoint)
    assert(a.GO_worldPoint.y == 20 and l.x == 10 and l.y == 20)
    a:GO_RotationZ(90)
    a.GO_active = false
    assert(a.GO_active == false)
    a.GO_active = true
    assert(a:GO_GetComponent(BoxCollider) ~= nil and a:GO_GetComponent(BoxCollider, 'Label') == nil)
    a:GO_DeleteComponent(BoxCollider, true)
    assert(a:GO_GetComponent(BoxCollider) == nil)
    anim = b:GO_GetComponent(Animator)
    b:GO_EnableComponent(Animator, false)
    b:Animator_Play('Pop')
    b:Animator_Play('Pop', 'None')
    b:Animator_Stop('None')
    b:GO_PlayAnimation('Pop', 2)
    local GO = UnityEngine.GameObject
    GO.Animator_PlayByParam(anim, 'speed', 1, 'Pop', 0.5)
    assert(GO.Animator_GetCurrentStateLength(anim) == 0.5)
    b:GO_TweenRotate2D(1, 90)
    b:GO_ShakePosition(0.2, 5, 5)
    b:GO_SetSortedBehavior(a, 2, true)
    print('built')
end
function Later()
    b:GO_TweenRotate2D(3)
    local x, y = b:GO_GetPosition()
    assert(x == 0 and y == 0)
    ui:GO_DestroyChild(1)
    assert(ui.GO_childCount == 2 and a.GO_active == false)
    b:GO_DestroySelf()
    print('done')
end"))
        {
            // ui's children are Camera, a and b, so the Lua GO_GetChild(1) is a and index 3 is
            // past the end.
            run.CallAddon("scene", "Build", App);
            Assert.True(run.Logged("built"), string.Join("\n", run.Log));
            var ui = App.transform.Find("uiroot(Clone)");
            // a and b follow the Camera, at child indices 1 and 2.
            Transform a = ui.GetChild(1), b = ui.GetChild(2);
            Assert.Equal(90f, a.localEulerAngles.z, 3);
            Assert.Null(a.GetComponent<BoxCollider>());
            Assert.True(b.GetComponent<Animator>().enabled);
            // GO_SetSortedBehavior(a, 2, true) gave b an adjust of 2 against a's widget.
            Assert.Equal(2, b.GetComponent<SortedBehavior>().adjust);
            Assert.Same(a.GetComponent<UIWidget>(), b.GetComponent<SortedBehavior>().widgetInFrontOrder);
            // Six frames at 60 a second are 0.1 s of the 1 s turn to 90 degrees, about 9 degrees,
            // hence the range 8 to 10. The shake has also moved b off the origin.
            run.RunUntil(() => false, 6);
            Assert.NotEqual(Vector3.zero, b.localPosition);
            Assert.InRange(b.localEulerAngles.z, 8f, 10f);
            // After 30 more frames the 0.2 s shake has ended, so in Later b is expected back at
            // (0, 0).
            run.RunUntil(() => false, 30);
            run.CallAddon("scene", "Later");
            Assert.True(run.Logged("done"), string.Join("\n", run.Log));
            // After Later, b's rotation no longer changes between frames.
            float z = b.localEulerAngles.z;
            run.RunUntil(() => false, 2);
            Assert.Equal(z, b.localEulerAngles.z);
            // Destroying child 1 takes a out from under ui, and Lua's GO_DestroySelf leaves b
            // destroyed.
            Assert.NotSame(ui, a.parent);
            Assert.False(b);
        }
    }

    [Fact]
    public void ScriptedTouchesCallTheLuaHandlers()
    {
        using (var run = Game(@"
local function log(...) print('> ' .. table.concat({...}, ' ')) end
function Build(app)
    local ui = app:GO_AddChild('menu/uiroot')
    a = ui:GO_AddChild('menu/button')
    local b, c = ui:GO_AddChild('menu/button'), ui:GO_AddChild('menu/button')
    a:GO_SetPosition(-200, 0)
    b:GO_SetPosition(200, 0)
    c:GO_SetPosition(0, 200)
    a.GO_index, b.GO_index, c.GO_index = 1, 2, 3
    a:GO_SetScript('OnClick', function(go) log('click', go.GO_index) end)
    a:GO_SetScript('OnPointerDown', function(go, down) log('press', tostring(down)) end)
    a:GO_SetScript('OnTooltip', function(go, show) log('tooltip', tostring(show)) end)
    b:GO_SetScript('OnClick', function(go) log('click', go.GO_index) end)
    b:GO_SetScript('OnDragStart', function(go) log('drag start', go.GO_index) end)
    b:GO_SetScript('OnDrag', function(go, d) log('drag', d.x, d.y) end)
    b:GO_SetScript('OnDragStop', function(go) log('drag stop') end)
    c:GO_SetScript('OnDragDropStart', function(go) log('dd start', go.GO_index) end)
    c:GO_SetScript('OnDragDropRelease', function(go, on) log('dd release', on and on.GO_index) end)
end
function Off()
    a:GO_RemoveScript('OnClick')
    a:GO_RemoveScript('OnTooltip')
end"))
        {
            run.CallAddon("scene", "Build", App);
            // The input script is keyed to frames counted from now.
            int f = Time.frameCount;
            // a is at screen (440, 360), b at (840, 360), c at (640, 560).
            Input.SetScript($@"{f + 1} down 0 440 360
                {f + 3} up 0 440 360
                {f + 5} down 0 840 360
                {f + 6} move 0 900 360
                {f + 7} move 0 950 380
                {f + 8} up 0 950 380
                {f + 10} move mouse 440 360
                {f + 50} move mouse 100 100
                {f + 60} down 0 640 560
                {f + 61} move 0 600 520
                {f + 62} move 0 440 360
                {f + 63} up 0 440 360
                {f + 70} move mouse 440 360
                {f + 71} down 0 440 360
                {f + 72} up 0 440 360");
            // 66 frames cover every step up to the drop at f+63. Off then removes a's click and
            // tooltip handlers before the hover at f+70 and the click at f+71.
            run.RunUntil(() => false, 66);
            run.CallAddon("scene", "Off");
            run.RunUntil(() => false, 110);
            var events = run.Log.FindAll(l => l.StartsWith("> ")).ConvertAll(l => l.Substring(2));
            // The drag on b reports steps of (60, 0) and (50, 20). The hover on a from f+10 to
            // f+50 shows and hides the tooltip. Dropping c on a reports a's index 1. After Off,
            // the final click logs only the press and release.
            Assert.Equal(new[] { "press true", "press false", "click 1", "drag start 2", "drag 60 0", "drag 50 20", "drag stop",
                "tooltip true", "tooltip false", "dd start 3", "dd release 1", "press true", "press false" }, events);
        }
    }
}
