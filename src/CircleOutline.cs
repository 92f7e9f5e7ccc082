/*
 * Draws a UI outline as rings of offset shadow copies, with each ring sampled at more points than
 * the one inside it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CircleOutline : ModifiedShadow
{
    [SerializeField]
    private int m_circleCount = 2;
    [SerializeField]
    private int m_firstSample = 4;
    [SerializeField]
    private int m_sampleIncrement = 2;

    /// <summary>
    /// The setters clamp to at least one ring, two samples and a step of one, then flag the mesh
    /// for rebuild.
    /// </summary>
    public int circleCount
    {
        set
        {
            m_circleCount = Mathf.Max(value, 1);
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
        get { return m_circleCount; }
    }

    public int firstSample
    {
        set
        {
            m_firstSample = Mathf.Max(value, 2);
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
        get { return m_firstSample; }
    }

    public int sampleIncrement
    {
        set
        {
            m_sampleIncrement = Mathf.Max(value, 1);
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
        get { return m_sampleIncrement; }
    }

    public override void ModifyVertices(List<UIVertex> verts)
    {
        if (!IsActive())
            return;

        // The total number of copies is the arithmetic series of samples per ring: the defaults
        // give rings of 4 and 6, so (8 + 2) * 2 / 2 = 10, and capacity becomes eleven times the
        // vertex count.
        var count = (m_firstSample * 2 + m_sampleIncrement * (m_circleCount - 1)) * m_circleCount / 2;

        var neededCapacity = verts.Count * (count + 1);
        if (verts.Capacity < neededCapacity)
            verts.Capacity = neededCapacity;

        var end = verts.Count;

        var extraStart = 0;
        var sampleInCircle = m_firstSample;

        // Ring i lies at i / circleCount of effectDistance, scaled separately on x and y, so the
        // rings are ellipses when the two components differ.
        var deltaX = effectDistance.x / circleCount;
        var deltaY = effectDistance.y / circleCount;
        for (var i = 1; i <= m_circleCount; i++)
        {
            var x = deltaX * i;
            var y = deltaY * i;
            var theta = 2 * Mathf.PI / sampleInCircle;

            // Odd rings start half a sample step around, so their points fall between those of the
            // even rings.
            var offset = i % 2 * theta * 0.5f;
            for (var j = 0; j < sampleInCircle; j++)
            {
                var next = extraStart + end;
                ApplyShadow(verts, effectColor, extraStart, next, x * Mathf.Cos(offset), y * Mathf.Sin(offset));
                // Each copy is taken from the block just produced, which has the original length
                // end.
                extraStart = next;
                offset += theta;
            }
            sampleInCircle += m_sampleIncrement;
        }
    }
}

/// <summary>
/// Released lists are cleared, so Get hands back an empty list.
/// </summary>
internal static class ListPool<T>
{
    // Object pool to avoid allocations.
    private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, l => l.Clear());

    public static List<T> Get()
    {
        return s_ListPool.Get();
    }

    public static void Release(List<T> toRelease)
    {
        s_ListPool.Release(toRelease);
    }
}
