/*
 * Starts the updater screen and reads back the meshes its labels hand to rendering. Each copy of a
 * label is a block of six vertices in triangle-stream order, as Quad builds it. Outline effects
 * put their shifted, tinted copies first and the label's own quad last, and AssertBlock and
 * AssertRing check each block's offset and colour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The updater screen's labels carry the outline effects; a label's mesh is rebuilt before rendering.
public class OutlineTests
{
    // The update script never finishes, so the updater screen stays.
    static GameRun StartUpdater()
    {
        var run = new GameRun("").Start();
        Assert.True(run.RunUntil(() => GameObject.Find("GameUpdater") != null));
        return run;
    }

    static Transform Label(string name) { return GameObject.Find("GameUpdater").transform.Find(name); }

    static Mesh MeshOf(string name) { return Label(name).GetComponent<CanvasRenderer>().GetMesh(); }

    // A rect's quad as a triangle stream.
    static Vector3[] Quad(float x, float y, float w, float h)
    {
        // Two triangles, a-b-c and c-d-a, going up the left edge, across the top and down the
        // right edge.
        Vector3 a = new Vector3(x, y), b = new Vector3(x, y + h), c = new Vector3(x + w, y + h), d = new Vector3(x + w, y);
        return new[] { a, b, c, c, d, a };
    }

    static void AssertBlock(Mesh mesh, int block, Vector3[] quad, float dx, float dy, Color32 color)
    {
        for (int i = 0; i < 6; i++)
        {
            var v = mesh.vertices[block * 6 + i];
            Assert.Equal(quad[i].x + dx, v.x, 3);
            Assert.Equal(quad[i].y + dy, v.y, 3);
            Assert.Equal(color, mesh.colors32[block * 6 + i]);
        }
    }

    // Ring samples: count samples at radius r, starting at the angle start (degrees).
    static void AssertRing(Mesh mesh, ref int block, Vector3[] quad, float r, int count, float start, Color32 color)
    {
        for (int j = 0; j < count; j++)
        {
            // Converts degrees to radians; for start 45 and count 4 the samples sit at 45, 135,
            // 225 and 315 degrees.
            double a = (start + 360.0 * j / count) * Math.PI / 180;
            AssertBlock(mesh, block++, quad, r * (float)Math.Cos(a), r * (float)Math.Sin(a), color);
        }
    }

    [Fact]
    public void ModifiedShadowTurnsTheQuadIntoATriangleStream()
    {
        using (StartUpdater())
        {
            var mesh = MeshOf("ProgressText");
            // The quad's four vertices become six, and the triangles are the plain indices 0 to 5.
            Assert.Equal(6, mesh.vertices.Length);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mesh.triangles);
            AssertBlock(mesh, 0, Quad(-100, -120, 200, 24), 0, 0, new Color32(255, 255, 255, 255));
        }
    }

    [Fact]
    public void Outline8DrawsEightCopiesUnderTheLabel()
    {
        using (StartUpdater())
        {
            var mesh = MeshOf("Prompt");
            var quad = Quad(-150, 100, 300, 40);
            Assert.Equal(6 * 9, mesh.vertices.Length);
            int block = 0;
            // x runs in the outer loop and y in the inner one, skipping the centre, so block 0 is
            // shifted by (-1.5, -1) and block 7 by (1.5, 1).
            for (int x = -1; x <= 1; x++)
                for (int y = -1; y <= 1; y++)
                    if (x != 0 || y != 0) AssertBlock(mesh, block++, quad, 1.5f * x, 1f * y, new Color32(51, 26, 0, 255));
            AssertBlock(mesh, 8, quad, 0, 0, new Color32(255, 255, 255, 255));
        }
    }

    [Fact]
    public void CircleOutlineDrawsRingsOfSamples()
    {
        using (StartUpdater())
        {
            // Two rings (distance 2): 4 samples at radius 1 half a step around, 6 at radius 2; the
            // copies' alpha is the effect's scaled by the label's (128 * 128 / 255).
            var mesh = MeshOf("Version");
            var quad = Quad(-300, -200, 200, 20);
            var shade = new Color32(0, 0, 0, 64);
            // 11 blocks: 4 plus 6 ring samples, and the label.
            Assert.Equal(6 * 11, mesh.vertices.Length);
            int block = 0;
            AssertRing(mesh, ref block, quad, 1, 4, 45, shade);
            AssertRing(mesh, ref block, quad, 2, 6, 0, shade);
            AssertBlock(mesh, block, quad, 0, 0, new Color32(255, 255, 255, 128));
        }
    }

    [Fact]
    public void ChangingTheOutlineRebuildsTheLabel()
    {
        using (var run = StartUpdater())
        {
            var outline = Label("Version").GetComponent<CircleOutline>();
            // With circleCount 0, one ring of 4 samples at radius 2 remains, still half a step
            // around; the change shows after the next frame.
            outline.circleCount = 0;
            EngineLoop.Frame();
            var mesh = MeshOf("Version");
            var quad = Quad(-300, -200, 200, 20);
            int block = 0;
            Assert.Equal(6 * 5, mesh.vertices.Length);
            AssertRing(mesh, ref block, quad, 2, 4, 45, new Color32(0, 0, 0, 64));

            outline.enabled = false;
            EngineLoop.Frame();
            // With the effect off, the mesh is the label's plain four-vertex quad.
            Assert.Equal(4, MeshOf("Version").vertices.Length);
        }
    }
}
