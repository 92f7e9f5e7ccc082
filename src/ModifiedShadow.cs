/*
 * Gives subclasses a list of the graphic's triangle vertices to edit: the mesh is read into a
 * pooled list, passed to ModifyVertices, and rebuilt from the result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModifiedShadow : Shadow
{
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;
        var verts = ListPool<UIVertex>.Get();
        vh.GetUIVertexStream(verts);
        ModifyVertices(verts);

        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
        ListPool<UIVertex>.Release(verts);
    }

    public virtual void ModifyVertices(List<UIVertex> verts)
    {
    }
}
