// Stand-in for Unity's uGUI (UnityEngine.UI): Graphic and its mesh rebuild before rendering, the mesh
// effects (BaseMeshEffect, Shadow), VertexHelper and UIVertex; and the engine's Canvas, CanvasRenderer
// and Mesh that uGUI draws with. Nothing is drawn: a renderer keeps the mesh it was handed.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Color32[] colors32 { get; set; }
        public int[] triangles { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        Mesh m_Mesh;

        public void SetMesh(Mesh mesh) { m_Mesh = mesh; }
        public Mesh GetMesh() { return m_Mesh; }
    }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;

        // The engine calls it once a frame, after LateUpdate, before rendering.
        internal static void SendWillRenderCanvases() { willRenderCanvases?.Invoke(); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public class VertexHelper
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        // The mesh as a triangle list: three vertices per triangle.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(new UIVertex { position = m_Positions[i], color = m_Colors[i] });
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (var v in verts)
            {
                m_Indices.Add(m_Positions.Count);
                AddVert(v.position, v.color);
            }
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.vertices = m_Positions.ToArray();
            mesh.colors32 = m_Colors.ToArray();
            mesh.triangles = m_Indices.ToArray();
        }
    }

    public class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_Dirty = new List<Graphic>();
        static readonly VertexHelper s_VertexHelper = new VertexHelper();

        [SerializeField] Color m_Color = Color.white;
        // The rect of the graphic's RectTransform (the stand-in has no RectTransform).
        [SerializeField] Rect m_Rect = new Rect(-50, -50, 100, 100);

        internal Rect rect { get { return m_Rect; } }

        static Graphic() { Canvas.willRenderCanvases += Rebuild; }

        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

        protected virtual void OnEnable() { SetVerticesDirty(); }

        // The mesh is rebuilt before the next rendering.
        public virtual void SetVerticesDirty()
        {
            if (IsActive() && !s_Dirty.Contains(this)) s_Dirty.Add(this);
        }

        static void Rebuild()
        {
            var dirty = s_Dirty.ToArray();
            s_Dirty.Clear();
            foreach (var g in dirty)
                if (g && g.IsActive()) g.UpdateGeometry();
        }

        // Fills the mesh, lets every mesh effect of the object modify it, and hands it to the renderer.
        protected virtual void UpdateGeometry()
        {
            OnPopulateMesh(s_VertexHelper);
            foreach (var m in GetComponents<IMeshModifier>()) m.ModifyMesh(s_VertexHelper);
            var mesh = new Mesh();
            s_VertexHelper.FillMesh(mesh);
            canvasRenderer.SetMesh(mesh);
        }

        // The base graphic: its rect as one quad in its colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = m_Rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), m_Color);
            vh.AddVert(new Vector3(r.xMin, r.yMax), m_Color);
            vh.AddVert(new Vector3(r.xMax, r.yMax), m_Color);
            vh.AddVert(new Vector3(r.xMax, r.yMin), m_Color);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }

        protected virtual void OnEnable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected virtual void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    public abstract class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;

        public Color effectColor { get { return m_EffectColor; } }
        public Vector2 effectDistance { get { return m_EffectDistance; } }

        // Moves the vertices [start, end) by (x, y) and gives them the colour (its alpha scaled by the
        // vertex's own when useGraphicAlpha), after appending their unmoved copies to the list.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var vt = verts[i];
                verts.Add(vt);
                vt.position.x += x;
                vt.position.y += y;
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * vt.color.a / 255);
                vt.color = c;
                verts[i] = vt;
            }
        }
    }
}
