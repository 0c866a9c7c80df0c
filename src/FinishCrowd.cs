/*
 * Builds the finish-area spectators as voxel meshes and makes the waving ones move their arms each
 * frame. Init places one row per side of the course, and each figure there gets its own body and
 * arm meshes. AddPerson instead picks one of 28 body-and-arm sets that EnsureExtra builds once, so
 * callers add many figures from few meshes. Body and Arm fill a dictionary of voxel cells, Jit
 * shades each cell, and Build turns the cells into a mesh. The waving figures are kept in a shared
 * list that Animate updates from Update, so idle figures cost nothing per frame.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tilskuere ved målet: voxel-mennesker med varierende tøj/hud/hår og højde,
/// der vinker langs begge sider af vejen. Ekstra personer bruger et fast antal delte
/// krop/arm-mesh-sæt; kun de vinkende personer har animerede arme.
/// </summary>
public class FinishCrowd : MonoBehaviour
{
    /// <summary>
    /// Voxel edge length: box extents are divided by it to get cell indices, and Build multiplies
    /// cell corners by it.
    /// </summary>
    const float VS = 0.05f;
    /// <summary>
    /// Every part renderer shares this one material. Init or EnsureExtra must create it before Part
    /// runs.
    /// </summary>
    Material vmat;
    /// <summary>
    /// Built only on the first EnsureExtra call. Index i in both arrays forms one matched set, so
    /// the sleeves match the body's shirt.
    /// </summary>
    Mesh[] poolBody, poolArm;
    /// <summary>
    /// Holds only the waving figures. Animate walks this list every frame.
    /// </summary>
    readonly List<Waver> wavers = new List<Waver>();
    /// <summary>
    /// Arm transforms and sine parameters for one waving figure. The flag both decides whether the
    /// left arm waves as well.
    /// </summary>
    class Waver { public Transform armR, armL; public float phase, speed; public bool both; }

    public void Init(CourseBuilder c)
    {
        // Shader.Find returns null for a missing shader, so the code tries the lit shader, then
        // the unlit one, then a white CourseBuilder material.
        var sh = Shader.Find("Cykel/VoxelLit");
        if (sh == null) sh = Shader.Find("Cykel/VoxelUnlit");
        vmat = sh != null ? new Material(sh) : CourseBuilder.MakeMaterial(Color.white);
        // The fixed seed gives the same crowd layout and colours on every run.
        var rnd = new System.Random(808);
        Color[] shirts = {
            new Color(0.85f, 0.12f, 0.10f), new Color(0.12f, 0.30f, 0.75f), new Color(0.95f, 0.80f, 0.15f),
            new Color(0.95f, 0.95f, 0.95f), new Color(0.15f, 0.55f, 0.25f), new Color(0.95f, 0.45f, 0.10f),
            new Color(0.55f, 0.20f, 0.60f), new Color(0.20f, 0.20f, 0.22f), new Color(0.40f, 0.70f, 0.90f),
            new Color(0.90f, 0.40f, 0.60f) };
        Color[] pants = { new Color(0.15f, 0.20f, 0.35f), new Color(0.12f, 0.12f, 0.13f), new Color(0.45f, 0.40f, 0.32f),
            new Color(0.30f, 0.32f, 0.36f) };
        Color[] skins = { new Color(0.92f, 0.74f, 0.60f), new Color(0.86f, 0.66f, 0.52f), new Color(0.70f, 0.50f, 0.36f),
            new Color(0.45f, 0.30f, 0.20f) };
        Color[] hairs = { new Color(0.15f, 0.10f, 0.06f), new Color(0.45f, 0.30f, 0.15f), new Color(0.85f, 0.72f, 0.40f),
            new Color(0.55f, 0.55f, 0.55f), new Color(0.08f, 0.07f, 0.06f) };
        for (int side = -1; side <= 1; side += 2)
        {
            // én række pr. side langs vejen omkring målstregen
            float s = -c.FinishBefore + (float)rnd.NextDouble() * 2.0f;
            while (s < 13f)
            {
                // Keeps a gap around s = 0 by stepping 3 at a time. For example, s = -2 becomes 1,
                // then 4, before a figure is placed.
                if (Mathf.Abs(s) < 2.5f) { s += 3f; continue; }
                c.FinishFrame(s, out Vector3 p, out Vector3 t, out float l, out float r);
                // This is t turned 90 degrees in the horizontal plane, a sideways direction across
                // the course.
                var nor = new Vector3(-t.z, 0, t.x);
                // Uses l for side +1 and r for side -1, then adds 1.6 to 2.2 of clearance.
                float offs = (side > 0 ? l : r) + 1.6f + (float)rnd.NextDouble() * 0.6f;
                var pos = p + nor * (side * offs);
                // The height comes from RoadSurfaceY at the offset point itself, not from p.y.
                pos.y = c.RoadSurfaceY(pos.x, pos.z);
                // spredning i højde
                float tall = 0.88f + 0.20f * (float)rnd.NextDouble();
                // Fifteen percent are scaled by 0.7, so a height of 1.0 becomes 0.7. Overall
                // heights range from 0.616 to 1.08.
                if (rnd.NextDouble() < 0.15) tall *= 0.7f;   // børn
                Color skin = skins[rnd.Next(skins.Length)];
                var go = new GameObject("Tilskuer");
                go.transform.SetParent(transform, false);
                go.transform.position = pos;
                // The figure faces -nor * side, the opposite of the direction it was pushed out,
                // with up to 15 degrees of random turn either way. Its face is modelled toward +z.
                go.transform.rotation = Quaternion.LookRotation(-nor * side, Vector3.up)
                                        * Quaternion.Euler(0, ((float)rnd.NextDouble() - 0.5f) * 30f, 0);
                go.transform.localScale = Vector3.one * tall;
                Part(go.transform, "Krop", Body(
                    shirts[rnd.Next(shirts.Length)], pants[rnd.Next(pants.Length)],
                    skin, hairs[rnd.Next(hairs.Length)], rnd.NextDouble() < 0.4), Vector3.zero);
                // Both arms of this figure share one mesh. Its sleeve colour is drawn separately
                // from the shirt picked for the body.
                var armMesh = Arm(shirts[rnd.Next(shirts.Length)], skin);
                var w = new Waver
                {
                    phase = (float)rnd.NextDouble() * 6.28f,
                    speed = 5f + 3f * (float)rnd.NextDouble(),
                    both = rnd.NextDouble() < 0.3
                };
                w.armR = Part(go.transform, "ArmH", armMesh, new Vector3(0.24f, 1.42f, 0));
                w.armL = Part(go.transform, "ArmV", armMesh, new Vector3(-0.24f, 1.42f, 0));
                wavers.Add(w);
                // The next figure is 1.6 to 3.4 further along the course.
                s += 1.6f + (float)rnd.NextDouble() * 1.8f;
            }
        }
        // Sets the arm pose at once, so the figures do not show the hanging pose before the first
        // Update.
        Animate(0);
    }

    void Update() { Animate(Time.time); }

    // farvesæt til de delte mesh-sæt for ekstra personer
    static readonly Color[] PShirts = { new Color(0.85f, 0.12f, 0.10f), new Color(0.12f, 0.30f, 0.75f), new Color(0.95f, 0.80f, 0.15f),
            new Color(0.95f, 0.95f, 0.95f), new Color(0.15f, 0.55f, 0.25f), new Color(0.95f, 0.45f, 0.10f),
            new Color(0.55f, 0.20f, 0.60f), new Color(0.20f, 0.20f, 0.22f), new Color(0.40f, 0.70f, 0.90f),
            new Color(0.90f, 0.40f, 0.60f) };
    static readonly Color[] PPants = { new Color(0.15f, 0.20f, 0.35f), new Color(0.12f, 0.12f, 0.13f), new Color(0.45f, 0.40f, 0.32f),
            new Color(0.30f, 0.32f, 0.36f) };
    static readonly Color[] PSkin = { new Color(0.92f, 0.74f, 0.60f), new Color(0.86f, 0.66f, 0.52f), new Color(0.70f, 0.50f, 0.36f),
            new Color(0.45f, 0.30f, 0.20f) };
    static readonly Color[] PHair = { new Color(0.15f, 0.10f, 0.06f), new Color(0.45f, 0.30f, 0.15f), new Color(0.85f, 0.72f, 0.40f),
            new Color(0.55f, 0.55f, 0.55f), new Color(0.08f, 0.07f, 0.06f) };

    /// <summary>
    /// Can run without Init, so it creates the material itself if none exists yet. The pool is
    /// built only once.
    /// </summary>
    void EnsureExtra()
    {
        if (vmat == null)
        {
            var sh2 = Shader.Find("Cykel/VoxelLit");
            if (sh2 == null) sh2 = Shader.Find("Cykel/VoxelUnlit");
            vmat = sh2 != null ? new Material(sh2) : CourseBuilder.MakeMaterial(Color.white);
        }
        if (poolBody != null) return;
        // A fixed seed and a fixed count give the same 28 sets on every run.
        var rnd = new System.Random(909);
        poolBody = new Mesh[28]; poolArm = new Mesh[28];
        for (int i = 0; i < poolBody.Length; i++)
        {
            var shirt = PShirts[rnd.Next(PShirts.Length)];
            var skin = PSkin[rnd.Next(PSkin.Length)];
            poolBody[i] = Body(shirt, PPants[rnd.Next(PPants.Length)], skin, PHair[rnd.Next(PHair.Length)],
                rnd.NextDouble() < 0.4);
            poolArm[i] = Arm(shirt, skin);
        }
    }

    /// <summary>Tilføj én person med et af de delte mesh-sæt.</summary>
    public void AddPerson(Vector3 pos, Vector3 face, float tall, bool wave, System.Random rnd)
    {
        // The rnd passed in by the caller decides which set is used, the turn and the wave timing,
        // so repeatable results depend on the caller's seed.
        EnsureExtra();
        int i = rnd.Next(poolBody.Length);
        // The facing direction is flattened to the horizontal. A near-zero vector falls back to
        // world forward, so LookRotation always gets a usable direction.
        face.y = 0; if (face.sqrMagnitude < 0.0001f) face = Vector3.forward;
        var go = new GameObject(wave ? "Tilskuer" : "Gaest");
        go.transform.SetParent(transform, false);
        go.transform.position = pos;
        go.transform.rotation = Quaternion.LookRotation(face.normalized, Vector3.up)
                                * Quaternion.Euler(0, ((float)rnd.NextDouble() - 0.5f) * 40f, 0);
        go.transform.localScale = Vector3.one * tall;
        Part(go.transform, "Krop", poolBody[i], Vector3.zero);
        var aR = Part(go.transform, "ArmH", poolArm[i], new Vector3(0.24f, 1.42f, 0));
        var aL = Part(go.transform, "ArmV", poolArm[i], new Vector3(-0.24f, 1.42f, 0));
        if (wave)
        {   // kun de vinkende animeres (så Update kun håndterer dem)
            wavers.Add(new Waver { armR = aR, armL = aL,
                phase = (float)rnd.NextDouble() * 6.28f, speed = 5f + 3f * (float)rnd.NextDouble(),
                both = rnd.NextDouble() < 0.3 });
        }
        else { aR.localRotation = Quaternion.Euler(0, 0, 6f); aL.localRotation = Quaternion.Euler(0, 0, -6f); }
    }

    void Animate(float time)
    {
        // kun de vinkende personer findes i listen
        if (wavers.Count == 0) return;
        foreach (var w in wavers)
        {
            // Each figure has its own speed (5 to 8) and phase, so the crowd does not wave in
            // step.
            float wv = Mathf.Sin(time * w.speed + w.phase);
            // The arm mesh hangs down from the shoulder. A Z turn of 125 to 175 degrees raises it
            // overhead.
            w.armR.localRotation = Quaternion.Euler(0, 0, 150f + 25f * wv);
            // A second waving arm runs 1.2 radians behind the first. Otherwise the left arm rests
            // at -6 degrees.
            w.armL.localRotation = w.both
                ? Quaternion.Euler(0, 0, -150f + 25f * Mathf.Sin(time * w.speed + w.phase + 1.2f))
                : Quaternion.Euler(0, 0, -6f);
        }
    }

    /// <summary>
    /// Adds a child renderer at the local offset given. sharedMesh and sharedMaterial let many
    /// figures point to the same assets.
    /// </summary>
    Transform Part(Transform parent, string n, Mesh m, Vector3 at)
    {
        var go = new GameObject(n);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = at;
        go.AddComponent<MeshFilter>().sharedMesh = m;
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = vmat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        return go.transform;
    }

    // ---------- voxel-mesh ----------

    Mesh Body(Color shirt, Color pant, Color sk, Color hairC, bool longHair)
    {
        var d = new Dictionary<Vector3Int, Color32>();
        // Fills every cell from round(a/VS) up to, but not including, round(b/VS) on each axis.
        // For example, x from -0.20 to -0.02 gives cells -4 to -1. A later box overwrites earlier
        // cells where they overlap.
        System.Action<float, float, float, float, float, float, Color> box = (x0, x1, y0, y1, z0, z1, c) =>
        {
            for (int Xi = Mathf.RoundToInt(x0 / VS); Xi < Mathf.RoundToInt(x1 / VS); Xi++)
                for (int Yi = Mathf.RoundToInt(y0 / VS); Yi < Mathf.RoundToInt(y1 / VS); Yi++)
                    for (int Zi = Mathf.RoundToInt(z0 / VS); Zi < Mathf.RoundToInt(z1 / VS); Zi++)
                        d[new Vector3Int(Xi, Yi, Zi)] = Jit(c, Xi, Yi, Zi);
        };
        var shoe = new Color(0.12f, 0.12f, 0.12f);
        box(-0.20f, -0.02f, 0.0f, 0.10f, -0.10f, 0.15f, shoe);     // sko
        box(0.02f, 0.20f, 0.0f, 0.10f, -0.10f, 0.15f, shoe);
        box(-0.20f, -0.02f, 0.10f, 0.90f, -0.10f, 0.10f, pant);    // ben
        box(0.02f, 0.20f, 0.10f, 0.90f, -0.10f, 0.10f, pant);
        box(-0.20f, 0.20f, 0.85f, 1.0f, -0.10f, 0.10f, pant);      // bækken
        box(-0.22f, 0.22f, 1.0f, 1.45f, -0.12f, 0.12f, shirt);     // torso
        // hoved/hår/ansigt mod +z (= kropsretningen)
        box(-0.05f, VS, 1.45f, 1.50f, -0.05f, VS, sk);             // hals
        box(-0.10f, 0.10f, 1.50f, 1.75f, -0.10f, 0.10f, sk);       // hoved
        box(-0.11f, 0.11f, 1.70f, 1.80f, -0.11f, 0.08f, hairC);    // hår
        box(-0.11f, 0.11f, 1.55f, 1.75f, -0.11f, -0.06f, hairC);   // over nakken
        if (longHair) box(-0.11f, 0.11f, 1.35f, 1.60f, -0.12f, -0.07f, hairC);
        var eye = new Color(0.08f, 0.07f, 0.06f);
        var mouth = new Color(0.60f, 0.25f, 0.22f);
        box(-0.10f, -0.05f, 1.65f, 1.70f, 0.05f, 0.10f, eye);
        box(0.05f, 0.10f, 1.65f, 1.70f, 0.05f, 0.10f, eye);
        box(-0.05f, 0.05f, 1.55f, 1.60f, 0.05f, 0.10f, mouth);
        return Build(d, "Tilskuer");
    }

    Mesh Arm(Color sleeve, Color sk)
    {   // hængende ned fra skulderen (delt mellem højre og venstre)
        var d = new Dictionary<Vector3Int, Color32>();
        // The arm is a 2×2×12 column of cells below the pivot, 0.6 long. The bottom three rows (y
        // below -9) use the skin colour as a hand.
        for (int y = -12; y < 0; y++)
            for (int x = -1; x < 1; x++)
                for (int z = -1; z < 1; z++)
                    d[new Vector3Int(x, y, z)] = Jit(y < -9 ? sk : sleeve, x, y, z);
        return Build(d, "Arm");
    }

    static Color32 Jit(Color c, int x, int y, int z)
    {
        // A hash of the cell coordinates, so the same cell always gets the same shade in every
        // mesh.
        uint h = (uint)(x * 374761393 + y * 668265263 + z * 1274126177);
        h = (h ^ (h >> 13)) * 1274126177u; h ^= h >> 16;
        // A brightness factor from 0.93 to just under 1.07. Each channel is clamped before the
        // byte cast, so bright colours do not wrap around.
        float f = 0.93f + 0.14f * ((h & 65535) / 65536f);
        return new Color32((byte)Mathf.Clamp(c.r * f * 255, 0, 255),
                           (byte)Mathf.Clamp(c.g * f * 255, 0, 255),
                           (byte)Mathf.Clamp(c.b * f * 255, 0, 255), 255);
    }

    static Mesh Build(Dictionary<Vector3Int, Color32> d, string name)
    {
        var verts = new List<Vector3>();
        var cols = new List<Color32>();
        var tris = new List<int>();
        // Emits a quad only where a neighbouring cell is empty, so faces inside the solid are
        // never built. The 48-cell arm gives 104 quads.
        foreach (var kv in d)
        {
            var p = kv.Key;
            for (int axis = 0; axis < 3; axis++)
                for (int dir = -1; dir <= 1; dir += 2)
                {
                    var nb = p; nb[axis] += dir;
                    if (d.ContainsKey(nb)) continue;
                    int u = (axis + 1) % 3, v = (axis + 2) % 3;
                    int bi = verts.Count;
                    for (int i = 0; i < 4; i++)
                    {
                        int du = (i == 1 || i == 2) ? 1 : 0, dv = (i >= 2) ? 1 : 0;
                        float[] co = { p.x, p.y, p.z };
                        // A face on the positive side of a cell sits one unit further along that
                        // axis.
                        if (dir > 0) co[axis] += 1;
                        co[u] += du; co[v] += dv;
                        // The four vertices of each quad are not shared with other quads.
                        // RecalculateNormals therefore gives each face its own flat normal.
                        verts.Add(new Vector3(co[0], co[1], co[2]) * VS);
                        cols.Add(kv.Value);
                    }
                    // A face on the negative side is wound the other way round, so it too faces out
                    // of the cell.
                    int b1 = dir > 0 ? bi + 1 : bi + 3, b3 = dir > 0 ? bi + 3 : bi + 1;
                    tris.Add(bi); tris.Add(b1); tris.Add(bi + 2); tris.Add(bi); tris.Add(bi + 2); tris.Add(b3);
                }
        }
        var m = new Mesh { name = name };
        // With more vertices than 16-bit indices can address, the mesh switches to 32-bit indices.
        if (verts.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        m.SetVertices(verts); m.SetColors(cols); m.SetTriangles(tris, 0);
        m.RecalculateBounds(); m.RecalculateNormals();
        return m;
    }
}
