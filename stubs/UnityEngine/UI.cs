// Stand-in for Unity's uGUI (UnityEngine.UI): the widgets keep their values; a Text draws no glyphs; a horizontal
// layout group; and the event system that clicks a Button under a pointer.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : Graphic { }

    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : MonoBehaviour
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        public float minValue = 0f;
        public float maxValue = 1f;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    // Lays its active children with a Graphic side by side in sibling order, rightwards from its place, each by the
    // width of its graphic's rect, spacing apart (once a frame, before rendering).
    public class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing;

        void LateUpdate()
        {
            float x = 0f;
            foreach (Transform child in transform)
            {
                var g = child.GetComponent<Graphic>();
                if (!child.gameObject.activeSelf || g == null) continue;
                var p = child.localPosition;
                child.localPosition = new Vector3(x - g.rect.xMin, p.y, p.z);
                x += g.rect.width + spacing;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    // The event system with its standalone input module and a graphic raycaster on one screen-space canvas (its origin
    // the screen's centre, a unit a pixel): a press and a release of a touch (or else the mouse) over the same active
    // Button click it. The pointer hits the graphic drawn on top (the last in hierarchy order) whose rect, at its
    // object's place, holds it; its Button is the one on that object or its parents.
    public class EventSystem : UIBehaviour
    {
        readonly Dictionary<int, Button> m_Pressed = new Dictionary<int, Button>();

        void Update()
        {
            foreach (var t in Input.touches)
                if (t.phase == TouchPhase.Began) m_Pressed[t.fingerId] = ButtonAt(t.position);
                else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) Release(t.fingerId, t.position);
            if (Input.touchCount > 0) return;
            if (Input.GetMouseButtonDown(0)) m_Pressed[-1] = ButtonAt(Input.mousePosition);
            if (Input.GetMouseButtonUp(0)) Release(-1, Input.mousePosition);
        }

        void Release(int pointer, Vector2 pos)
        {
            Button b;
            if (m_Pressed.TryGetValue(pointer, out b) && b != null && b == ButtonAt(pos)) b.onClick.Invoke();
            m_Pressed.Remove(pointer);
        }

        static Button ButtonAt(Vector2 pos)
        {
            Graphic top = null;
            var origin = new Vector2(Screen.width / 2f, Screen.height / 2f);
            foreach (var root in EngineLoop.Roots())
                foreach (var g in root.GetComponentsInChildren<Graphic>())
                {
                    var r = g.rect;
                    var place = origin + (Vector2)g.transform.position;
                    if (g.IsActive() && new Rect(r.x + place.x, r.y + place.y, r.width, r.height).Contains(pos)) top = g;
                }
            var b = top != null ? top.GetComponentInParent<Button>() : null;
            return b != null && b.isActiveAndEnabled ? b : null;
        }
    }
}
