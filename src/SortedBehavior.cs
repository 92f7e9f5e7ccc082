/*
 * Keeps the render queue of renderers' shared materials tied to an NGUI widget's draw call, so
 * they draw just before or after that widget. Awake caches the object's own renderer. Start
 * gathers child renderers by the particleLayer mode, binds a parent widget if none is set, and
 * snapshots every material once. After that, Update or LateUpdate, chosen by a flag, recomputes
 * the queue each frame and writes it to all gathered materials only when it changes.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SortedBehavior : MonoBehaviour
{
    [Header("NGUI - Depth")]
    public int adjust = -1;
    [Header("NGUI - Widget")]
    public UIWidget widgetInFrontOrder;

    [Header("更新渲染层级的时间点(true：LateUpdate；false：Update)")]
    public bool adjustWhenLateUpdate;
    [Header("固定渲染层级(0：使用参考Widget层级为基础层级；>0：使用fixedRQ为基础层级)")]
    public int fixedRQ;
    [Header("参与排序集合(-1：叶子节点；1：自己和所有子节点；2：第一个子节点的所有子节点)")]
    public int particleLayer = 1;
    [Header("是否排序未激活节点(前提：includedChildren生效)")]
    public bool includeInactive = true;
    [Header("是否排序子节点")]
    public bool includedChildren;

    /// <summary>
    /// Last queue written to the materials; -1 means none yet, and comparing against it skips
    /// repeated writes.
    /// </summary>
    private int m_rq = -1;

    [System.NonSerialized]
    private Renderer mRenderer;
    [System.NonSerialized]
    private Renderer[] mChildRenders;

    /// <summary>
    /// Flat list of shared materials from the own renderer and the gathered children, built once in
    /// Start; duplicates are kept.
    /// </summary>
    private List<Material> mRenderMaterials = new List<Material>();

    /// <summary>
    /// Appends the own renderer's materials first, then each child's. With particleLayer 1 the
    /// children array also holds this object's renderer, so its materials can appear twice, which
    /// only repeats the same write.
    /// </summary>
    protected void BuildMaterails()
    {
        if (mRenderer != null)
        {
            int ot = mRenderer.sharedMaterials.Length;
            for (int i = 0; i < ot; i++)
            {
                mRenderMaterials.Add(mRenderer.sharedMaterials[i]);
            }
        }
        if (mChildRenders != null)
        {
            int ct = mChildRenders.Length;
            for (int i = 0; i < ct; i++)
            {
                Renderer render = mChildRenders[i];
                // AddRenderToList adds null for leaves without a Renderer, so nulls are skipped
                // here.
                if (render == null || render.sharedMaterials == null)
                    continue;
                for (int j = 0; j < render.sharedMaterials.Length; j++)
                {
                    mRenderMaterials.Add(render.sharedMaterials[j]);
                }
            }
        }

    }

    /// <summary>
    /// Fills widgetInFrontOrder only when it is empty, trying UISprite, then UITexture, then
    /// NGUILazyTexture among the parents. The first type found wins, even if a widget of a later
    /// type sits closer.
    /// </summary>
    public void BindParent()
    {
        if (widgetInFrontOrder == null)
        {
            UISprite parent = NGUITools.FindInParents<UISprite>(this.gameObject);
            if (parent != null)
            {
                this.widgetInFrontOrder = parent;
                return;
            }

            UITexture parentUITexture = NGUITools.FindInParents<UITexture>(this.gameObject);
            if (parentUITexture != null)
            {
                this.widgetInFrontOrder = parentUITexture;
                return;
            }

            NGUILazyTexture parentNGUILazyTexture = NGUITools.FindInParents<NGUILazyTexture>(this.gameObject);
            if (parentNGUILazyTexture != null)
            {
                this.widgetInFrontOrder = parentNGUILazyTexture;
                return;
            }
        }
    }


    /// <summary>
    /// Runs before Start, so BuildMaterails already sees this renderer.
    /// </summary>
    void Awake()
    {
        mRenderer = GetComponent<Renderer>();
    }
    /// <summary>
    /// Depth-first walk that adds only the Renderers of leaf objects, which may be null. Objects
    /// with children add nothing of their own, and inactive leaves are included whatever
    /// includeInactive says.
    /// </summary>
    protected void AddRenderToList(ref List<Renderer> list, GameObject go)
    {
        var tran = go.transform;
        int childCount = tran.childCount;
        if (childCount <= 0) {
            list.Add(go.GetComponent<Renderer>());
        }
        else {
            for (int i = 0; i < childCount; ++i) {
                var subtran = tran.GetChild(i);
                AddRenderToList(ref list, subtran.gameObject);
            }
        }
    }
    /// <summary>
    /// particleLayer 1 takes this object and all its descendants, 2 takes only the first child's
    /// subtree, and -1 takes leaf objects. Any other value, or includedChildren false, leaves
    /// mChildRenders null, so only the own renderer is sorted.
    /// </summary>
    void Start()
    {
        if (includedChildren)
        {
            if (particleLayer == 1)
            {
                mChildRenders = GetComponentsInChildren<Renderer>(includeInactive);
            }
            else if (particleLayer == 2)
            {
                var tran = this.gameObject.transform;
                // With no children, mode 2 gathers nothing.
                if (tran.childCount >= 1)
                {
                    var subtran = tran.GetChild(0);
                    if (subtran != null)
                    {
                        mChildRenders = subtran.gameObject.GetComponentsInChildren<Renderer>(includeInactive);
                    }
                }
            }
            else if (particleLayer == -1)
            {
                var list = new List<Renderer>();
                AddRenderToList(ref list, this.gameObject);
                mChildRenders = list.ToArray();
            }
        }
        // BindParent runs even when fixedRQ is set, although the widget is then never read.
        BindParent();
        BuildMaterails();
    }
    /// <summary>
    /// Only drops references; the material list and the queues already written are left as they
    /// are.
    /// </summary>
    void OnDestroy(){
        widgetInFrontOrder = null;
        mRenderer = null;
        mChildRenders = null;
    }
    /// <summary>
    /// Example: a draw call queue of 3000 with adjust -1 gives 2999, so it draws just before the
    /// widget. Materials are only rewritten when the value changes.
    /// </summary>
    void adjustRenderQ()
    {
        // Starts from the cached value so that an unchanged result returns early below.
        int newRQ = m_rq;
        if (fixedRQ != 0)
        {
            newRQ = fixedRQ;
        }
        else
        {
            // Without a widget, or before NGUI gives it a draw call, nothing is written and m_rq
            // keeps its old value.
            if (widgetInFrontOrder == null || widgetInFrontOrder.drawCall == null)
                return;
            newRQ = widgetInFrontOrder.drawCall.renderQueue + adjust;
        }
        if (m_rq == newRQ) return;
        m_rq = newRQ;
        int cm = mRenderMaterials.Count;
        for (int i = 0; i < cm; i++)
            mRenderMaterials[i].renderQueue = m_rq;
    }

    /// <summary>
    /// Exactly one of Update and LateUpdate calls adjustRenderQ each frame, as chosen by
    /// adjustWhenLateUpdate.
    /// </summary>
    void Update()
    {
        if( !adjustWhenLateUpdate)
            adjustRenderQ();
    }

    void LateUpdate() {
        if (adjustWhenLateUpdate)
            adjustRenderQ();
    }

    /// <summary>
    /// Recursively assigns wgt to the SortedBehavior on go and on every descendant at any depth;
    /// objects without one are only walked through. The new widget's queue takes effect at the next
    /// adjustRenderQ.
    /// </summary>
    public static void SetWidget(GameObject go, UIWidget wgt)
    {
        var sorting = GCOptimize.X_GetComponent<SortedBehavior>(go);
        if (sorting != null) {
            sorting.widgetInFrontOrder = wgt;
        }

        var goTransform = go.transform;
        for (int i = 0, n = goTransform.childCount; i < n; i++)
        {
            SetWidget(goTransform.GetChild(i).gameObject, wgt);
        }
    }
}
