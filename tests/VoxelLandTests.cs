/* Tests for VoxelWorld's land mode, through the real start and the player's loop: the land
 * surface rule (paved roads at the road surface, lawn round the placed models, fields with crops beside
 * the route), read through Column on the world the start built; and the streaming, which builds ground
 * chunks and object cells (trees, hedges, models) round the camera and drops them once the camera has
 * moved on. */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class VoxelLandTests
{
    static VoxelWorld World() => Object.FindFirstObjectByType<VoxelWorld>();
    static CourseBuilder Course() => Object.FindFirstObjectByType<CourseBuilder>();

    // VoxelWorld.Column(wx, wz, vs, lod, out H, out top, out deco, out flo) at fine voxels (0.5 m)
    static (float y, Color32 top, int deco) Column(float x, float z)
    {
        var a = new object[] { x, z, 0.5f, 0, 0, default(Color32), 0, default(Color32) };
        typeof(VoxelWorld).GetMethod("Column", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(World(), a);
        return ((int)a[4] * 0.5f, (Color32)a[5], (int)a[6]);
    }

    static bool Grey(Color32 c) => c.r < 90 && Mathf.Abs(c.r - c.g) < 12 && Mathf.Abs(c.g - c.b) < 12;

    [Fact]
    public void LandSurface_RoadsLawnsAndCrops()
    {
        using var h = Harness.Start();
        h.Frames(1);
        var m = h.Log.Select(l => Regex.Match(l, @"^Voxel-verden \(løbende indlæsning\): (\d+) stykker jord, (\d+) træer/buske/sten, (\d+) bygninger")).First(x => x.Success);
        Assert.All(new[] { 1, 2, 3 }, g => Assert.True(int.Parse(m.Groups[g].Value) > 0, m.Value));
        var c = Course();

        // the main loop and an arm: asphalt, no plants, the top at the road surface
        var roads = new List<Vector3>();
        for (float s = 0; s < c.TotalLength; s += 500f) roads.Add(c.GetPosition(s));
        Assert.True(c.LandArmPath("Lang", out Vector3[] lang, out _));
        for (int i = 0; i < lang.Length; i += 40) roads.Add(lang[i]);
        foreach (var p in roads)
        {
            var col = Column(p.x, p.z);
            Assert.True(Grey(col.top) && col.deco == 0, "vej " + p + ": " + col.top);
            Assert.InRange(col.y, c.RoadSurfaceY(p.x, p.z) - 0.6f, c.RoadSurfaceY(p.x, p.z));
        }

        // lawn round the placed models: green grass, never crops
        int lawn = 0;
        foreach (var pl in LM.Place)
            for (int k = 0; k < 12; k++)
            {
                float x = pl.X + 18f * Mathf.Cos(k * 0.5236f), z = pl.Z + 18f * Mathf.Sin(k * 0.5236f);
                if (c.LandArmPaved(x, z, 2f) || Flat(c.GetPosition(c.NearestS(x, z)), new Vector2(x, z)) < 6f) continue;
                var col = Column(x, z);
                Assert.True(col.top.g > 1.3f * col.top.r && col.deco < 3, "græs ved " + pl.Name + ": " + col.top + " " + col.deco);
                lawn++;
            }
        Assert.True(lawn > 0);

        // fields 12-20 m beside the main loop: both crops (3 korn, 4 raps) grow there, in crop colours
        var decos = new HashSet<int>();
        for (float s = 0; s < c.TotalLength; s += 7f)
        {
            Vector3 p = c.GetPosition(s), t = (c.GetPosition(s + 1f) - p).normalized;
            for (float off = -20f; off <= 20f; off += 2f)
            {
                if (Mathf.Abs(off) < 12f) continue;
                float x = p.x + t.z * off, z = p.z - t.x * off;
                var col = Column(x, z);
                if (col.deco == 3) Assert.True(col.top.r > 160 && col.top.b < 100, "korn: " + col.top);
                if (col.deco == 4) Assert.True(col.top.g > col.top.r && col.top.b < 50, "raps: " + col.top);
                decos.Add(col.deco);
            }
        }
        Assert.Contains(3, decos);
        Assert.Contains(4, decos);
        Assert.Equal(0, h.Exceptions);
    }

    // The objects under the world's part `parent` named `name`, as data positions
    static List<Vector3> Objects(string parent, string name)
        => World().transform.Find(parent).Cast<Transform>().Where(t => t.name.StartsWith(name))
            .Select(t => WorldOrigin.ToData(t.position)).ToList();

    static List<Vector2> Chunks()
        => World().transform.Find("VoxelJord").Cast<Transform>().Select(t => t.name.Substring(5).Split(','))
            .Select(a => new Vector2((int.Parse(a[0]) + 0.5f) * 16f, (int.Parse(a[1]) + 0.5f) * 16f)).ToList();

    // Puts the camera at a data point: the rider stops placing it
    static Vector3 CameraTo(Vector3 p)
    {
        Object.FindFirstObjectByType<CourseFollower>().enabled = false;
        p.y = Course().GroundNoCut(p.x, p.z) + 2f;
        Camera.main.transform.position = WorldOrigin.ToUnity(p);
        return p;
    }

    static float Flat(Vector3 a, Vector2 b) => new Vector2(a.x - b.x, a.z - b.y).magnitude;

    [Fact]
    public void Streaming_BuildsAroundCamera_DropsBehind()
    {
        using var h = Harness.Start();
        var w = World();
        h.Frames(1);
        // between the first model and the nearest hedge start, so both lie within reach
        var model = LM.Place[0];
        var hedge = new Vector2(LV.H[2], LV.H[3]);
        for (int i = 0; i + 3 < LV.H.Length; i += 2 + 2 * (int)LV.H[i])
            if (new Vector2(LV.H[i + 2] - model.X, LV.H[i + 3] - model.Z).magnitude < (hedge - new Vector2(model.X, model.Z)).magnitude)
                hedge = new Vector2(LV.H[i + 2], LV.H[i + 3]);
        var a = CameraTo(new Vector3((model.X + hedge.x) * 0.5f, 0f, (model.Z + hedge.y) * 0.5f));
        h.Frames(250);
        var chunks = Chunks();
        Assert.True(chunks.Count > 100, "jord: " + chunks.Count);
        Assert.All(chunks, ch => Assert.True(Flat(a, ch) < w.streamDrop + 12f));
        Assert.Contains(chunks, ch => Flat(a, ch) < 20f);
        Assert.Contains(Objects("VoxelTraeer", "Trae"), t => Flat(a, new Vector2(t.x, t.z)) < w.streamBuild);
        Assert.NotEmpty(Objects("VoxelTraeer", "Haek"));
        Assert.NotEmpty(Objects("VoxelHuse", model.Name));

        // half a lap on: the new place is built, the old one dropped
        var b = CameraTo(Course().GetPosition(Course().TotalLength * 0.5f));
        Assert.True(Flat(a, new Vector2(b.x, b.z)) > 1500f);
        h.Frames(150);
        chunks = Chunks();
        Assert.Contains(chunks, ch => Flat(b, ch) < 20f);
        Assert.DoesNotContain(chunks, ch => Flat(a, ch) < 100f);
        Assert.All(Objects("VoxelTraeer", "Trae"), t => Assert.True(Flat(a, new Vector2(t.x, t.z)) > w.streamDrop));
        Assert.Empty(Objects("VoxelHuse", model.Name));
        Assert.Equal(0, h.Exceptions);
    }
}
