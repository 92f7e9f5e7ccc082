/*
 * Exposes scroll-view, endless-list, scroll-object, slider and sprite components to Lua as native
 * callbacks. Each Register method opens a module or class registration under a fixed name. It then
 * binds static C# functions to Lua names with FunctionX or PropertyX and disposes the registration
 * object in a finally block. The scroll-view functions share the static M3SVSettings.cache:
 * RgsVertical, RgsHorizontal and RgsDownScroll build a display description and store it under an
 * integer key. SetVDisplay or SetHDisplay later look that key up to initialise a component, so
 * storing the key must come first. Most other callbacks read Lua stack arguments by position, act
 * on a component reached from the given object, and return how many values they pushed.
 */
namespace NGUI.ToLua
{
    using System;
    using LuaInterface;
    using UnityEngine;

    /// <summary>
    /// Static Lua bindings for scroll views driven by an M3SVSettings component; instances hold no
    /// state and every callback is static.
    /// </summary>
    public class LuaToScrollView
    {
        /// <summary>
        /// Module name passed to RgsM; Lua reaches the functions below through this name.
        /// </summary>
        private const string TypeOfScrollView = "ScrollView";

        public LuaToScrollView()
        {
        }

        /// <summary>
        /// Opens the "ScrollView" module and binds ten callbacks. Some Lua names differ from the C#
        /// names, for example SetCardSpacing maps to GO_SetCardSpacing. The L argument is not read
        /// here.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaRgsHelper.RgsModule module = LuaRgsHelper.RgsM(LuaToScrollView.TypeOfScrollView);
            // FunctionX is not given the module, so every binding is made between RgsM and the
            // disposal of its result. The finally block disposes the module even if a binding
            // throws.
            try
            {
                LuaRgsHelper.FunctionX("RgsVertical", new LuaCSFunction(LuaToScrollView.RgsVertical));
                LuaRgsHelper.FunctionX("RgsHorizontal", new LuaCSFunction(LuaToScrollView.RgsHorizontal));
                LuaRgsHelper.FunctionX("RgsDownScroll", new LuaCSFunction(LuaToScrollView.RgsDownScroll));
                LuaRgsHelper.FunctionX("SetVDisplay", new LuaCSFunction(LuaToScrollView.SetVDisplay));
                LuaRgsHelper.FunctionX("SetHDisplay", new LuaCSFunction(LuaToScrollView.SetHDisplay));
                LuaRgsHelper.FunctionX("SetCardSpacing", new LuaCSFunction(LuaToScrollView.GO_SetCardSpacing));
                LuaRgsHelper.FunctionX("SetFullscreen", new LuaCSFunction(LuaToScrollView.GO_SetFullscreen));
                LuaRgsHelper.FunctionX("SetScrollWheelFactor", new LuaCSFunction(LuaToScrollView.GO_SetScrollWheelFactor));
                LuaRgsHelper.FunctionX("GetScrollEndless", new LuaCSFunction(LuaToScrollView.GO_GetScrollEndless));
                LuaRgsHelper.FunctionX("GetScrollObjects", new LuaCSFunction(LuaToScrollView.GO_GetScrollObjects));
            }
            finally
            {
                if (module != null)
                {
                    module.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the M3UIScrollEndless on the tabGo of the M3SVSettings attached to the
        /// GameObject in argument 1. It always reports one result: nil when the settings component
        /// or its tabGo is missing, otherwise whatever X_GetComponent returned for tabGo.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GO_GetScrollEndless(IntPtr L)
        {
            // The settings component sits on the object passed from Lua, while the list components
            // sit on its tabGo.
            M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(LuaRgsHelper.GetGameObject(1));
            if ((component != null) && (component.tabGo != null))
            {
                M3UIScrollEndless endless = GCOptimize.X_GetComponent<M3UIScrollEndless>(component.tabGo);
                LuaRgsHelper.Put<M3UIScrollEndless>(endless);
            }
            else
            {
                LuaRgsHelper.PutNil();
            }
            return 1;
        }

        /// <summary>
        /// Same lookup as GO_GetScrollEndless but for M3UIScrollObjects, so Lua can call the
        /// ScrollObjects bindings below on the result.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GO_GetScrollObjects(IntPtr L)
        {
            M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(LuaRgsHelper.GetGameObject(1));
            if ((component != null) && (component.tabGo != null))
            {
                M3UIScrollObjects objects = GCOptimize.X_GetComponent<M3UIScrollObjects>(component.tabGo);
                LuaRgsHelper.Put<M3UIScrollObjects>(objects);
            }
            else
            {
                LuaRgsHelper.PutNil();
            }
            return 1;
        }

        /// <summary>
        /// Sets the spacing of the M3UIScrollEndless under tabGo from integer argument 2. If any
        /// link in the chain is missing (settings, tabGo or endless component), the call silently
        /// does nothing. It returns no values.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GO_SetCardSpacing(IntPtr L)
        {
            M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(LuaRgsHelper.GetGameObject(1));
            if ((component != null) && (component.tabGo != null))
            {
                M3UIScrollEndless endless = GCOptimize.X_GetComponent<M3UIScrollEndless>(component.tabGo);
                if (endless != null)
                {
                    endless.spacing = LuaRgsHelper.Get<int>(2);
                }
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GO_SetFullscreen(IntPtr L)
        {
            M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(LuaRgsHelper.GetGameObject(1));
            // Each check below returns with no result before argument 2 is read, so an object
            // without these parts never raises a Lua error.
            if (component == null || component.tabGo == null)
            {
                return 0;
            }
            // GetComponentInParent checks tabGo itself before its ancestors, so the panel may sit
            // on tabGo or anywhere above it.
            UIPanel panel = component.tabGo.GetComponentInParent<UIPanel>();
            if (panel == null)
            {
                return 0;
            }
            // The StretchedSticker on TopSticker's widget container supplies the raw width and
            // height used below.
            GameObject widgetContainer = component.TopSticker.widgetContainer;
            if (widgetContainer == null)
            {
                return 0;
            }
            StretchedSticker sticker = GCOptimize.X_GetComponent<StretchedSticker>(widgetContainer);
            // Mode 1 replaces the width with rawWidth and keeps the current height. Mode 2
            // replaces the height with rawHeight and keeps the current width. Any other value
            // changes nothing.
            int mode = LuaRgsHelper.Get<int>(2);
            if (mode == 1)
            {
                // baseClipRegion holds the clip centre in x,y and its size in z,w. Example: with w
                // = 401.2 and rawWidth = 1280, the new region is (0, 0, 1280, 402), which also
                // moves the centre to the origin.
                int height = Mathf.CeilToInt(panel.baseClipRegion.w);
                panel.baseClipRegion = new Vector4(0f, 0f, sticker.rawWidth, height);
                if (component.dragInst != null)
                {
                    // The drag area and the hide bar get the same width and height as the clip, so
                    // all three describe one rectangle.
                    component.dragInst.size = new Vector3(sticker.rawWidth, height, 0f);
                }
                if (component.hideBarIn != null)
                {
                    component.hideBarIn.SetDimensions(sticker.rawWidth, height);
                }
            }
            else if (mode == 2)
            {
                // Mirror of mode 1: z is rounded up and kept as the width, and rawHeight becomes
                // the height. For example, z = 719.5 and rawHeight = 1920 give (0, 0, 720, 1920).
                int width = Mathf.CeilToInt(panel.baseClipRegion.z);
                panel.baseClipRegion = new Vector4(0f, 0f, width, sticker.rawHeight);
                if (component.dragInst != null)
                {
                    component.dragInst.size = new Vector3(width, sticker.rawHeight, 0f);
                }
                if (component.hideBarIn != null)
                {
                    component.hideBarIn.SetDimensions(width, sticker.rawHeight);
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets scrollWheelFactor, read as a float from argument 2, on the nearest M3UIScrollView
        /// at or above tabGo. Missing components make the call a no-op.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GO_SetScrollWheelFactor(IntPtr L)
        {
            M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(LuaRgsHelper.GetGameObject(1));
            if ((component != null) && (component.tabGo != null))
            {
                M3UIScrollView view = component.tabGo.GetComponentInParent<M3UIScrollView>();
                if (view != null)
                {
                    view.scrollWheelFactor = LuaRgsHelper.Get<float>(2);
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds a vertical display description from seven Lua arguments and stores it in
        /// M3SVSettings.cache under an integer key. The arguments are key, vector x, vector y, end
        /// size, item height, edge height and extra height. The body matches RgsVertical, so both
        /// produce the same kind of entry.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int RgsDownScroll(IntPtr L)
        {
            // CheckTypes is given int and float from argument 1. The reads below use lua_tonumber,
            // which yields 0 for a missing or non-numeric argument.
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(int), typeof(float) }))
            {
                // The key is truncated toward zero, so 3.9 becomes 3.
                int key = (int) LuaDLL.lua_tonumber(L, 1);
                Vector2 v = Vector2.zero;
                v.x = (float) LuaDLL.lua_tonumber(L, 2);
                v.y = (float) LuaDLL.lua_tonumber(L, 3);
                float endSH = (float) LuaDLL.lua_tonumber(L, 4);
                float tabItemH = (float) LuaDLL.lua_tonumber(L, 5);
                float tabEdgeH = (float) LuaDLL.lua_tonumber(L, 6);
                float tabExtraH = (float) LuaDLL.lua_tonumber(L, 7);
                // MakeVDisplay takes the edge height before the item height, the reverse of their
                // Lua positions (6, then 5).
                M3SVSettings.VerticalDisplay display = M3SVSettings.MakeVDisplay(v, endSH, tabEdgeH, tabItemH, tabExtraH);
                // A repeated key replaces the earlier entry, so the last registration for a key
                // wins.
                if (!M3SVSettings.cache.ContainsKey(key))
                {
                    M3SVSettings.cache.Add(key, display);
                }
                else
                {
                    M3SVSettings.cache[key] = display;
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: RgsDownScroll");
            }
            return 0;
        }

        /// <summary>
        /// Horizontal counterpart: the same seven arguments read as widths and built with
        /// MakeHDisplay. The result is stored in the same cache as vertical entries, so horizontal
        /// and vertical registrations with one key overwrite each other.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int RgsHorizontal(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(int), typeof(float) }))
            {
                int key = (int) LuaDLL.lua_tonumber(L, 1);
                Vector2 v = Vector2.zero;
                v.x = (float) LuaDLL.lua_tonumber(L, 2);
                v.y = (float) LuaDLL.lua_tonumber(L, 3);
                float endSW = (float) LuaDLL.lua_tonumber(L, 4);
                float tabItemW = (float) LuaDLL.lua_tonumber(L, 5);
                float tabEdgeW = (float) LuaDLL.lua_tonumber(L, 6);
                float tabExtraW = (float) LuaDLL.lua_tonumber(L, 7);
                // Edge width is passed before item width, reversing Lua arguments 6 and 5.
                M3SVSettings.VerticalDisplay display = M3SVSettings.MakeHDisplay(v, endSW, tabEdgeW, tabItemW, tabExtraW);
                if (!M3SVSettings.cache.ContainsKey(key))
                {
                    M3SVSettings.cache.Add(key, display);
                }
                else
                {
                    M3SVSettings.cache[key] = display;
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: RgsScroll");
            }
            return 0;
        }

        /// <summary>
        /// Stores a vertical display under an integer key; SetVDisplay later reads it back by that
        /// key.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int RgsVertical(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(int), typeof(float) }))
            {
                int key = (int) LuaDLL.lua_tonumber(L, 1);
                Vector2 v = Vector2.zero;
                v.x = (float) LuaDLL.lua_tonumber(L, 2);
                v.y = (float) LuaDLL.lua_tonumber(L, 3);
                float endSH = (float) LuaDLL.lua_tonumber(L, 4);
                float tabItemH = (float) LuaDLL.lua_tonumber(L, 5);
                float tabEdgeH = (float) LuaDLL.lua_tonumber(L, 6);
                float tabExtraH = (float) LuaDLL.lua_tonumber(L, 7);
                M3SVSettings.VerticalDisplay display = M3SVSettings.MakeVDisplay(v, endSH, tabEdgeH, tabItemH, tabExtraH);
                if (!M3SVSettings.cache.ContainsKey(key))
                {
                    M3SVSettings.cache.Add(key, display);
                }
                else
                {
                    M3SVSettings.cache[key] = display;
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: RgsScroll");
            }
            return 0;
        }

        /// <summary>
        /// Applies a cached display through InitHorizontal to the M3SVSettings on the GameObject in
        /// argument 1, using integer argument 2 as the cache key. The key must already be stored by
        /// an Rgs call. An unknown key or a missing component does nothing.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetHDisplay(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(GameObject), typeof(int) }))
            {
                GameObject go = LuaRgsHelper.GetGameObject(1);
                M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(go);
                if (component != null)
                {
                    int key = LuaRgsHelper.Get<int>(2);
                    // This TryGetValue returns the entry itself, not a bool, and the result is
                    // checked against null below.
                    M3SVSettings.VerticalDisplay display = ShortcutExtensionsDict10.TryGetValue<int, M3SVSettings.VerticalDisplay>(M3SVSettings.cache, key);
                    if (display != null)
                    {
                        component.InitHorizontal(display);
                    }
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: SetHDisplay");
            }
            return 0;
        }

        /// <summary>
        /// Vertical counterpart of SetHDisplay that calls InitVertical, usually with a key stored
        /// by RgsVertical or RgsDownScroll.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetVDisplay(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(GameObject), typeof(int) }))
            {
                GameObject go = LuaRgsHelper.GetGameObject(1);
                M3SVSettings component = GCOptimize.X_GetComponent<M3SVSettings>(go);
                if (component != null)
                {
                    int key = LuaRgsHelper.Get<int>(2);
                    M3SVSettings.VerticalDisplay display = ShortcutExtensionsDict10.TryGetValue<int, M3SVSettings.VerticalDisplay>(M3SVSettings.cache, key);
                    if (display != null)
                    {
                        component.InitVertical(display);
                    }
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: SetVerticalDisplay");
            }
            return 0;
        }
    }

    /// <summary>
    /// Binds methods of an M3UIScrollEndless component to Lua under the class name "ScrollEndless".
    /// Each callback takes the component as argument 1, for example as returned by
    /// GetScrollEndless, and does no type check of its own.
    /// </summary>
    public class LuaToScrollEndless
    {
        private const string TypeOfScrollEndless = "ScrollEndless";

        public LuaToScrollEndless()
        {
        }

        /// <summary>
        /// Getter for the GO_capa property: pushes the component's Capa as an integer.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int get_Item_capa(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            LuaRgsHelper.Put<int>(endless.Capa);
            return 1;
        }

        /// <summary>
        /// Pushes the ScrollSurface array returned by GetTab to Lua as a single value.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GetTab(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            ScrollSurface[] tab = endless.GetTab();
            LuaScriptMgr.PushArray(L, tab);
            return 1;
        }

        /// <summary>
        /// ForceAwake runs before Init on every call from Lua. Nothing here checks whether the
        /// component was already set up, so calling this twice runs both steps twice.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int Init(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            endless.ForceAwake();
            endless.Init();
            return 0;
        }

        /// <summary>
        /// Registers the class with seven methods and the GO_capa property. No setter is passed for
        /// GO_capa.
        /// </summary>
        public static void Register(IntPtr L)
        {
            // RgsClass is given UnityEngine.Component as the second type argument alongside
            // M3UIScrollEndless.
            LuaRgsHelper.RgsObject rgsObject = LuaRgsHelper.RgsClass<M3UIScrollEndless, UnityEngine.Component>(LuaToScrollEndless.TypeOfScrollEndless);
            try
            {
                LuaRgsHelper.ClassType<M3UIScrollEndless>();
                LuaRgsHelper.FunctionX("Init", new LuaCSFunction(LuaToScrollEndless.Init));
                LuaRgsHelper.FunctionX("ResetPosition", new LuaCSFunction(LuaToScrollEndless.ResetPosition));
                LuaRgsHelper.FunctionX("GetTab", new LuaCSFunction(LuaToScrollEndless.GetTab));
                LuaRgsHelper.FunctionX("SetCapacity", new LuaCSFunction(LuaToScrollEndless.SetCapacity));
                LuaRgsHelper.FunctionX("SetDragScroll", new LuaCSFunction(LuaToScrollEndless.SetDragScroll));
                LuaRgsHelper.FunctionX("SetDragSvGap", new LuaCSFunction(LuaToScrollEndless.SetDragSvGap));
                LuaRgsHelper.FunctionX("SetCenterOnIndex", new LuaCSFunction(LuaToScrollEndless.SetCenterOnIndex));
                LuaRgsHelper.PropertyX("GO_capa", new LuaCSFunction(LuaToScrollEndless.get_Item_capa), null);
            }
            finally
            {
                if (rgsObject != null)
                {
                    rgsObject.Dispose();
                }
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int ResetPosition(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            endless.ResetPosition();
            return 0;
        }

        /// <summary>
        /// Integer argument 2 goes straight to SetCapacity with no range check here.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetCapacity(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            int capa = LuaRgsHelper.Get<int>(2);
            endless.SetCapacity(capa);
            return 0;
        }

        /// <summary>
        /// Argument 2 is passed unchanged as the index to center on.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetCenterOnIndex(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            int index = LuaRgsHelper.Get<int>(2);
            endless.SetCenterOnIndex(index);
            return 0;
        }

        /// <summary>
        /// Float argument 2 is forwarded to SetDragScroll without conversion or checks.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetDragScroll(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            float dragScroll = LuaRgsHelper.Get<float>(2);
            endless.SetDragScroll(dragScroll);
            return 0;
        }

        /// <summary>
        /// Float argument 2 is forwarded to SetDragSvGap without conversion or checks.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetDragSvGap(IntPtr L)
        {
            M3UIScrollEndless endless = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            float dragSvGap = LuaRgsHelper.Get<float>(2);
            endless.SetDragSvGap(dragSvGap);
            return 0;
        }
    }

    /// <summary>
    /// Lua bindings for M3UIScrollObjects under "ScrollObjects": Init, ResetPosition and
    /// RepositionNow, each taking the component as argument 1.
    /// </summary>
    public class LuaToScrollObjects
    {
        private const string TypeOfScrollObjects = "ScrollObjects";

        public LuaToScrollObjects()
        {
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int Init(IntPtr L)
        {
            M3UIScrollObjects objects = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            objects.Init();
            return 0;
        }

        /// <summary>
        /// Same registration pattern as ScrollEndless, without any properties.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaRgsHelper.RgsObject rgsObject = LuaRgsHelper.RgsClass<M3UIScrollObjects, UnityEngine.Component>(LuaToScrollObjects.TypeOfScrollObjects);
            try
            {
                LuaRgsHelper.ClassType<M3UIScrollObjects>();
                LuaRgsHelper.FunctionX("Init", new LuaCSFunction(LuaToScrollObjects.Init));
                LuaRgsHelper.FunctionX("ResetPosition", new LuaCSFunction(LuaToScrollObjects.ResetPosition));
                LuaRgsHelper.FunctionX("RepositionNow", new LuaCSFunction(LuaToScrollObjects.RepositionNow));
            }
            finally
            {
                if (rgsObject != null)
                {
                    rgsObject.Dispose();
                }
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int RepositionNow(IntPtr L)
        {
            M3UIScrollObjects objects = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            objects.RepositionNow();
            return 0;
        }

        /// <summary>
        /// Always passes false to ResetPosition, so Lua cannot choose the flag.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int ResetPosition(IntPtr L)
        {
            M3UIScrollObjects objects = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            objects.ResetPosition(false);
            return 0;
        }
    }

    /// <summary>
    /// Lua class "Slider" for UISlider. Besides its own value property, it reuses callbacks defined
    /// in other binding classes for visibility, font-string lookup, texture lookup, enabling and
    /// disabling.
    /// </summary>
    public class LuaToSlider
    {
        private const string TypeOfSlider = "Slider";

        public LuaToSlider()
        {
        }

        public static void Register(IntPtr L)
        {
            LuaRgsHelper.RgsObject rgsObject = LuaRgsHelper.RgsClass<UISlider, UnityEngine.Component>(LuaToSlider.TypeOfSlider);
            try
            {
                LuaRgsHelper.ClassType<UISlider>();
                LuaRgsHelper.FunctionX("SetVisible", new LuaCSFunction(LuaToScriptObject.SetVisible));
                LuaRgsHelper.FunctionX("GetFontString", new LuaCSFunction(LuaToFontString.GetFontString));
                LuaRgsHelper.FunctionX("GetTexture", new LuaCSFunction(LuaToTexture.GetTexture));
                LuaRgsHelper.FunctionX("Enable", new LuaCSFunction(LuaToInteractable.Enable));
                LuaRgsHelper.FunctionX("Disable", new LuaCSFunction(LuaToInteractable.Disable));
                LuaRgsHelper.PropertyX("value", new LuaCSFunction(LuaToSlider.get_value), new LuaCSFunction(LuaToSlider.set_value));
            }
            finally
            {
                if (rgsObject != null)
                {
                    rgsObject.Dispose();
                }
            }
        }

        /// <summary>
        /// Pushes the slider's value as a float after checking that argument 1 is a UISlider;
        /// otherwise raises a Lua error.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int get_value(IntPtr L)
        {
            if (LuaRgsHelper.IsType(1, typeof(UISlider)))
            {
                UISlider slider = LuaRgsHelper.Get<UISlider>(1);
                LuaRgsHelper.Put<float>(slider.value);
                return 1;
            }
            LuaDLL.luaL_error(L, "invalid arguments to method: Slider.value");
            return 0;
        }

        /// <summary>
        /// Property setter: the slider is argument 1 and the new value comes from argument 3.
        /// Argument 2 is not read.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int set_value(IntPtr L)
        {
            if (LuaRgsHelper.IsType(1, typeof(UISlider)))
            {
                UISlider slider = LuaRgsHelper.Get<UISlider>(1);
                slider.value = LuaRgsHelper.Get<float>(3);
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Slider.value");
            }
            return 0;
        }
    }

    /// <summary>
    /// Lua class "TextureGraphic" bound to UISprite, plus sprite helpers. GetTexture is public and
    /// is also registered by the Slider binding.
    /// </summary>
    public class LuaToTexture
    {
        /// <summary>
        /// Public name under which UISprite is registered in Lua.
        /// </summary>
        public const string TypeOfTextureGraphic = "TextureGraphic";

        public LuaToTexture()
        {
        }

        /// <summary>
        /// Pushes the width of the UIBasicSprite found from argument 1. When none is found it
        /// returns no values, which a Lua caller reads as nil.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int GetWidth(IntPtr L)
        {
            UIBasicSprite component = LuaRgsHelper.GetComponent<UIBasicSprite>(1);
            if (component == null)
            {
                return 0;
            }
            LuaRgsHelper.Put<int>(component.width);
            return 1;
        }

        /// <summary>
        /// Finds a UISprite relative to the component in argument 1, choosing the target by
        /// argument 2. A number selects a child by index and a string is looked up with
        /// Transform.Find, which accepts slash-separated paths. Any other type, including none,
        /// keeps the object itself. One value is always reported.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int GetTexture(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(Component) }))
            {
                UnityEngine.GameObject gameObject = LuaRgsHelper.GetGameObject(1);
                switch (LuaDLL.lua_type(L, 2))
                {
                    case LuaTypes.LUA_TNUMBER:
                    {
                        // The index is zero-based and truncated. With 3 children, 2 picks the last
                        // child and 3 or more returns nil.
                        int childIndex = (int) LuaDLL.lua_tonumber(L, 2);
                        Transform transform = gameObject.transform;
                        if (childIndex >= transform.childCount)
                        {
                            LuaRgsHelper.PutNil();
                            return 1;
                        }
                        transform = transform.GetChild(childIndex);
                        gameObject = transform.gameObject;
                        break;
                    }
                    case LuaTypes.LUA_TSTRING:
                    {
                        string key = LuaDLL.lua_tostring(L, 2);
                        // A path that matches no child returns nil instead of raising an error.
                        Transform child = gameObject.transform.Find(key);
                        if (child == null)
                        {
                            LuaRgsHelper.PutNil();
                            return 1;
                        }
                        gameObject = child.gameObject;
                        break;
                    }
                }
                if (gameObject == null)
                {
                    LuaDLL.luaL_error(L, "Cann't find texture arguments: Component:GetTexture");
                    LuaRgsHelper.PutNil();
                }
                else
                {
                    // The UISprite of the chosen object is pushed as found; there is no check here
                    // for a missing one.
                    UISprite component = GCOptimize.X_GetComponent<UISprite>(gameObject);
                    LuaRgsHelper.Put<UISprite>(component);
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method: Component:GetTexture");
                LuaRgsHelper.PutNil();
            }
            return 1;
        }

        /// <summary>
        /// Sets the flip mode of the UIBasicSprite from integer argument 2, clamped to 0..3 before
        /// the enum cast. For example, 7 becomes 3 and -2 becomes 0.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int SetDrawFlip(IntPtr L)
        {
            UIBasicSprite component = LuaRgsHelper.GetComponent<UIBasicSprite>(1);
            if (component == null)
            {
                return 0;
            }
            component.flip = (UIBasicSprite.Flip) Mathf.Clamp(LuaRgsHelper.Get<int>(2), 0, 3);
            return 0;
        }

        /// <summary>
        /// Sets the sprite name on the UISprite in argument 1. When argument 3 is true, the
        /// aspect-ratio lock is also released and the widget resized with MakePixelPerfect.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        private static int SetTexture(IntPtr L)
        {
            if (LuaRgsHelper.CheckTypes(1, new System.Type[] { typeof(UISprite) }))
            {
                UISprite component = LuaRgsHelper.Get<UISprite>(1);
                string name = LuaRgsHelper.Get<string>(2);
                component.spriteName = name;
                if (LuaRgsHelper.Get<bool>(3))
                {
                    // Setting Free first means MakePixelPerfect is not held to the previous aspect
                    // ratio while it resizes.
                    component.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                    component.MakePixelPerfect();
                }
            }
            else
            {
                LuaDLL.luaL_error(L, "invalid arguments to method TextureGraphic:SetTexture");
            }
            return 0;
        }

        /// <summary>
        /// Registers "TextureGraphic" for UISprite with its own callbacks and ones shared from
        /// LuaToScriptObject, LuaToGameObject and LuaToInteractable. GO_index maps to the gameId
        /// getter and setter.
        /// </summary>
        public static void Register(IntPtr L)
        {
            LuaRgsHelper.RgsObject rgsObject = LuaRgsHelper.RgsClass<UISprite, UnityEngine.Component>(LuaToTexture.TypeOfTextureGraphic);
            try
            {
                LuaRgsHelper.ClassType<UISprite>();
                LuaRgsHelper.FunctionX("SetTexture", new LuaCSFunction(LuaToTexture.SetTexture));
                LuaRgsHelper.FunctionX("GetWidth", new LuaCSFunction(LuaToTexture.GetWidth));
                LuaRgsHelper.FunctionX("SetVisible", new LuaCSFunction(LuaToScriptObject.SetVisible));
                LuaRgsHelper.FunctionX("SetPosition", new LuaCSFunction(LuaToGameObject.GO_SetPosition));
                LuaRgsHelper.FunctionX("GetPosition", new LuaCSFunction(LuaToGameObject.GO_GetPosition));
                LuaRgsHelper.FunctionX("SetDrawFlip", new LuaCSFunction(LuaToTexture.SetDrawFlip));
                LuaRgsHelper.FunctionX("Enable", new LuaCSFunction(LuaToInteractable.Enable));
                LuaRgsHelper.FunctionX("Disable", new LuaCSFunction(LuaToInteractable.Disable));
                LuaRgsHelper.PropertyX("GO_index", new LuaCSFunction(LuaToGameObject.get_GO_gameId), new LuaCSFunction(LuaToGameObject.set_GO_gameId));
            }
            finally
            {
                if (rgsObject != null)
                {
                    rgsObject.Dispose();
                }
            }
        }
    }
}
