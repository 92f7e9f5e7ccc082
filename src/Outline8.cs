/*
 * Surrounds the graphic with eight shadow copies, one at each combination of -1, 0 and 1 times
 * effectDistance except the centre.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Outline8 : ModifiedShadow
{
    public override void ModifyVertices(List<UIVertex> verts)
    {
        if (!IsActive())
            return;

        // Nine times the count covers eight copies plus the original; for example, the 6 vertices
        // of a quad become 54.
        var count = verts.Count * 9;
        if (verts.Capacity < count)
            verts.Capacity = count;

        var start = 0;
        var end = verts.Count;

        var dis = effectDistance;
        for (var x = -1; x <= 1; x++)
        {
            for (var y = -1; y <= 1; y++)
            {
                if (x == 0 && y == 0)
                    continue;
                var next = start + end;
                ApplyShadow(verts, effectColor, start, next, dis.x * x, dis.y * y);
                start = next;
            }
        }
    }
}
