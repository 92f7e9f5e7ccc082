// Stand-in for NGUI's UICamera: sends NGUI's events for the touches and the mouse of Input to the object under
// the pointer, found by raycasts through the UI cameras (nearest highest widget depth wins).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification { None, Always, BasedOnDelta }

    public class MouseOrTouch
    {
        public Vector2 pos, delta, totalDelta;
        public GameObject pressed, current, last, dragged, hover, tooltip;
        public bool dragStarted, tooltipShown;
        public float clickTime = -1f, tooltipTime;
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    public delegate void OnScreenResize();
    /// <summary>
    /// This stub never invokes this delegate, unlike NGUI's UICamera, which calls it when the
    /// screen size changes.
    /// </summary>
    public static OnScreenResize onScreenResize;

    public static List<UICamera> list = new List<UICamera>();
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -100;
    public static RaycastHit lastHit;
    public static Camera currentCamera;
    public static GameObject hoveredObject;

    public int eventReceiverMask = -1;
    public float mouseDragThreshold = 4f;
    public float mouseClickThreshold = 10f;
    public float touchDragThreshold = 40f;
    public float touchClickThreshold = 40f;
    public float tooltipDelay = 1f;

    static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
    static MouseOrTouch mMouse = new MouseOrTouch();
    static GameObject mSelected;

    public Camera cachedCamera { get { return GetComponent<Camera>(); } }

    void OnEnable()
    {
        if (list.Count == 0)
        {
            mTouches.Clear();
            mMouse = new MouseOrTouch();
            mSelected = null;
        }
        list.Add(this);
    }
    void OnDisable() { list.Remove(this); }

    // Finds the object under the screen point: the cameras from the highest depth down.
    public static bool Raycast(Vector3 pos)
    {
        var cams = list.FindAll(c => c && c.cachedCamera != null && c.cachedCamera.isActiveAndEnabled);
        cams.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth));
        hoveredObject = null;
        currentCamera = cams.Count > 0 ? cams[0].cachedCamera : null;
        foreach (var uc in cams)
        {
            Camera cam = uc.cachedCamera;
            if (!cam.pixelRect.Contains((Vector2)pos)) continue;
            var hits = Physics.RaycastAll(cam.ScreenPointToRay(pos), cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & uc.eventReceiverMask);
            if (hits.Length == 0) continue;
            int best = 0;
            for (int i = 1; i < hits.Length; i++)
                if (Depth(hits[i].collider.gameObject) > Depth(hits[best].collider.gameObject)) best = i;
            lastHit = hits[best];
            hoveredObject = lastHit.collider.gameObject;
            currentCamera = cam;
            return true;
        }
        return false;
    }

    // The depth of the object's widget, else the lowest of its children's.
    static int Depth(GameObject go)
    {
        var w = go.GetComponent<UIWidget>();
        if (w != null) return w.depth;
        int depth = int.MaxValue;
        foreach (var c in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Min(depth, c.depth);
        return depth == int.MaxValue ? 0 : depth;
    }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // The first UI camera handles the input of the frame.
    void Update()
    {
        if (list.Count == 0 || list[0] != this) return;
        // No keyboard or controller input is read, so OnKey is never sent, unlike NGUI, which
        // sends it to the selected object.
        foreach (var t in Input.touches)
        {
            currentTouchID = t.fingerId;
            if (!mTouches.TryGetValue(t.fingerId, out currentTouch)) mTouches[t.fingerId] = currentTouch = new MouseOrTouch();
            bool up = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
            Process(t.position, t.phase == TouchPhase.Began, up, false);
            if (up) mTouches.Remove(t.fingerId);
        }
        if (Input.touchCount == 0)
        {
            currentTouchID = -1;
            currentTouch = mMouse;
            // Only the left mouse button is handled here, unlike NGUI, which also processes the
            // right and middle buttons as touch IDs -2 and -3.
            Process(Input.mousePosition, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), true);
            float wheel = Input.GetAxis("Mouse ScrollWheel");
            if (wheel != 0f) Notify(hoveredObject, "OnScroll", wheel);
        }
        currentTouch = null;
        currentTouchID = -100;
    }

    void SetTooltip(MouseOrTouch t, GameObject go)
    {
        if (t.tooltipShown) Notify(t.tooltip, "OnTooltip", false);
        t.tooltipShown = false;
        t.tooltip = go;
        t.tooltipTime = Time.unscaledTime + tooltipDelay;
    }

    void Process(Vector2 pos, bool down, bool up, bool isMouse)
    {
        var t = currentTouch;
        t.delta = down ? Vector2.zero : pos - t.pos;
        t.pos = pos;
        Raycast(pos);
        t.last = t.current;
        t.current = hoveredObject;
        if (down)
        {
            t.pressed = t.dragged = t.current;
            t.dragStarted = false;
            t.totalDelta = Vector2.zero;
            t.clickNotification = ClickNotification.Always;
            Notify(t.pressed, "OnPress", true);
            // A press selects the pressed object (none when it hit nothing): OnSelect(false) to the old, OnSelect(true) to the new.
            if (t.pressed != mSelected)
            {
                Notify(mSelected, "OnSelect", false);
                mSelected = t.pressed;
                Notify(mSelected, "OnSelect", true);
            }
            SetTooltip(t, t.pressed);
        }
        else if (t.pressed != null && t.delta != Vector2.zero)
        {
            t.totalDelta += t.delta;
            if (!t.dragStarted && t.totalDelta.magnitude > (isMouse ? mouseDragThreshold : touchDragThreshold))
            {
                t.dragStarted = true;
                SetTooltip(t, null);
                Notify(t.dragged, "OnDragStart", null);
            }
            if (t.dragStarted)
            {
                if (t.last != t.current)
                {
                    Notify(t.last, "OnDragOut", t.dragged);
                    Notify(t.current, "OnDragOver", t.dragged);
                }
                Notify(t.dragged, "OnDrag", t.delta);
                if (t.totalDelta.magnitude > (isMouse ? mouseClickThreshold : touchClickThreshold)) t.clickNotification = ClickNotification.None;
            }
        }
        if (isMouse && t.pressed == null && !up && t.current != t.hover)
        {
            Notify(t.hover, "OnHover", false);
            t.hover = t.current;
            Notify(t.hover, "OnHover", true);
            SetTooltip(t, t.hover);
        }
        else if (t.delta != Vector2.zero && t.tooltip != null && !t.dragStarted) SetTooltip(t, t.tooltip);
        if (up)
        {
            SetTooltip(t, null);
            if (t.dragStarted)
            {
                Notify(t.current, "OnDragOut", t.dragged);
                Notify(t.dragged, "OnDragEnd", null);
            }
            Notify(t.pressed, "OnPress", false);
            if (t.clickNotification != ClickNotification.None && t.pressed != null && t.pressed == t.current)
            {
                Notify(t.pressed, "OnClick", null);
                if (t.clickTime >= 0f && Time.unscaledTime - t.clickTime < 0.35f) Notify(t.pressed, "OnDoubleClick", null);
                t.clickTime = Time.unscaledTime;
            }
            else if (t.dragStarted) Notify(t.current, "OnDrop", t.dragged);
            t.pressed = t.dragged = null;
            t.dragStarted = false;
        }
        if (t.tooltip != null && !t.tooltipShown && Time.unscaledTime >= t.tooltipTime)
        {
            t.tooltipShown = true;
            Notify(t.tooltip, "OnTooltip", true);
        }
    }
}
