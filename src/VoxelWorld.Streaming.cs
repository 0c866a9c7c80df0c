/*
 * Streams terrain chunks and object cells around a focus point and culls large static meshes by
 * distance. IndexTreesAndHedges sorts trees and hedges into object cells once. Each frame,
 * StreamTick uses Scan to queue missing chunks and cells nearest first, and RunJob works through
 * that queue within a millisecond budget. Drop tears down whatever falls outside the drop radius.
 * BuildFarCull and SplitFar turn the other mesh renderers into FarItems, and UpdateFar enables or
 * disables them from the same focus point. The jobs queue, the live lists and each cell's step
 * counter are shared by all of these, and cell work resumes across calls. In land mode
 * BuildLandFinish and BuildLandTrees set up what the cells build (models, tree shapes), and
 * StampArmChunks measures the land arms for the chunk map and for ArmDistFast.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>Landbanens huse: modellerne fra LM.Data efter navn og husene i LM.Place ind i 64 m-felterne
    /// (de bygges, når feltet indlæses). Starter også det, som ellers intet starter: træer og hække ind
    /// i felterne, K9-bussen og S-toget ved Veksø. Returnerer antal huse med model.</summary>
    int BuildLandFinish()
    {
        bldParent = new GameObject("VoxelHuse").transform;
        bldParent.SetParent(transform, false);
        modelData = new Dictionary<string, string>();
        // Nøglen er navnet foran første '|'; første post med et navn vinder (som FbgModel)
        foreach (string rec in LM.Data) modelData.TryAdd(rec.Substring(0, rec.IndexOf('|')), rec);
        int n = 0;
        for (int i = 0; i < LM.Place.Length; i++)
        {
            ObjCellAt(LM.Place[i].X, LM.Place[i].Z).blds.Add(i);
            if (modelData.ContainsKey(LM.Place[i].Name)) n++;
        }
        IndexTreesAndHedges();
        BuildBusK9(transform);
        BuildSTog(transform);
        return n;
    }

    /// <summary>Træformerne, felterne sætter ud: fem slags (0 løvtræ, 1 busk, 2 fyr, 3 birk, 4 sten) med
    /// et par varianter hver. Returnerer antal træer i felterne.</summary>
    int BuildLandTrees()
    {
        treeParent = new GameObject("VoxelTraeer").transform;
        treeParent.SetParent(transform, false);
        var rng = new System.Random(course.seed * 31 + 5);
        Color tr = new Color(0.36f, 0.24f, 0.14f), birk = new Color(0.9f, 0.9f, 0.86f);
        treeKinds = new List<Mesh>[5];
        for (int k = 0; k < 5; k++) treeKinds[k] = new List<Mesh>();
        var sommer = new[] {
            P(0.3f, 0.65f, 0.15f, 0.4f, 0.75f, 0.2f, 0.25f, 0.55f, 0.15f),
            P(0.55f, 0.8f, 0.2f, 0.45f, 0.75f, 0.15f) };
        for (int j = 0; j < 4; j++)
            treeKinds[0].Add(VolMesh(Broadleaf(rng, 9 + rng.Next(5), 7 + rng.Next(3), sommer[j % 2], tr, false), "Loevtrae"));
        for (int j = 0; j < 3; j++)
            treeKinds[1].Add(VolMesh(Broadleaf(rng, 0, 3 + rng.Next(2), P(0.35f, 0.7f, 0.2f, 0.45f, 0.78f, 0.25f), tr, false), "Busk"));
        for (int j = 0; j < 3; j++)
            treeKinds[2].Add(VolMesh(Pine(rng, 20 + rng.Next(10), 5 + rng.Next(3), P(0.12f, 0.3f, 0.15f, 0.16f, 0.36f, 0.18f, 0.1f, 0.25f, 0.14f), tr), "Fyr"));
        for (int j = 0; j < 2; j++)
            treeKinds[3].Add(VolMesh(Broadleaf(rng, 13 + rng.Next(4), 5 + rng.Next(2), P(0.5f, 0.75f, 0.25f, 0.6f, 0.8f, 0.3f), birk, true), "Birk"));
        for (int j = 0; j < 3; j++) treeKinds[4].Add(VolMesh(Rock(rng, 3 + j * 2), "Sten"));
        int n = 0;
        foreach (var oc in objCells.Values) n += oc.trees.Count;
        return n;
    }

    /// <summary>Træer og hække ind i 64 m-felter.</summary>
    void IndexTreesAndHedges()
    {
        // T is read in groups of four floats: x, z, a kind index at +2 and a scale h at +3. Each
        // tree is stored in its cell by the offset i of its group.
        float[] T = LV.T;
        for (int i = 0; i + 3 < T.Length; i += 4)
        {
            float x = T[i], z = T[i + 1], h = T[i + 3];
            // The keep-out width grows with the scale h. For example, h = 2 skips any tree within
            // 10 m of an arm.
            if (ArmDistFast(x, z, 6f + 2f * h) < 6f + 2f * h) continue; // vognbanens bånd
            ObjCellAt(x, z).trees.Add(i);
        }
        float[] H = LV.H;
        var hedges = new List<int>();
        var hedgesNear = new List<bool>();
        // As read here, each hedge record is a count n, one further value, and then n x/z pairs.
        // The outer index jumps by 2 + 2n per record.
        for (int i = 0; i + 1 < H.Length;)
        {
            int n = (int)H[i]; int o = i; i += 2;
            int hi = hedges.Count; hedges.Add(o);
            // The near flag is computed from the hedge's first point only: within 70 m of a road
            // or of an arm.
            hedgesNear.Add(Road(H[i], H[i + 1], out float rd, out _) && rd < 70f || ArmDistFast(H[i], H[i + 1], 70f) < 70f);
            // A new set for each hedge ensures a cell lists a given hedge once, however many
            // samples land in it.
            var seen = new HashSet<long>();
            for (int k = 0; k < n; k++)
            {
                float px = H[i + 2 * k], pz = H[i + 2 * k + 1];
                if (k + 1 < n)
                {
                    float qx = H[i + 2 * k + 2], qz = H[i + 2 * k + 3];
                    // Each segment is sampled at parts + 1 evenly spaced points, no more than
                    // ChunkSize apart. A segment 2.5 ChunkSize long gives parts = 3, so it is
                    // sampled at u = 0, 1/3, 2/3 and 1, and no cell it crosses is missed.
                    int parts = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(new Vector2(px, pz), new Vector2(qx, qz)) / ChunkSize));
                    for (int p = 0; p <= parts; p++)
                    {
                        float u = p / (float)parts;
                        var c = ObjCellAt(Mathf.Lerp(px, qx, u), Mathf.Lerp(pz, qz, u));
                        if (seen.Add(CellKey(c.cx, c.cz))) c.hedges.Add(hi);
                    }
                }
                else { var c = ObjCellAt(px, pz); if (seen.Add(CellKey(c.cx, c.cz))) c.hedges.Add(hi); }
            }
            i += 2 * n;
        }
        // Cells refer to hedges by their index into these arrays.
        hedgeOff = hedges.ToArray();
        hedgeNear = hedgesNear.ToArray();
    }

    /// <summary>64 m-feltet, der indeholder (x, z); oprettes første gang, det nævnes.</summary>
    ObjCellData ObjCellAt(float x, float z)
    {
        int cx = Mathf.FloorToInt(x / ObjCell), cz = Mathf.FloorToInt(z / ObjCell);
        long k = CellKey(cx, cz);
        if (!objCells.TryGetValue(k, out var oc)) objCells[k] = oc = new ObjCellData { cx = cx, cz = cz };
        return oc;
    }

    // Spandenes sidelængde (m) for armstykkerne i armBuckets
    const float ArmBucket = 32f;

    /// <summary>Afstanden fra hvert chunks midte til nærmeste arm (armChunkD) og armstykkerne i 32 m-spande
    /// (armBuckets, to punkter pr. stykke) til ArmDistFast. Hvert stykke måles kun mod de chunks, der
    /// ligger inden for farRange + 20 m af det; længere ude bliver afstanden stående på 1e9.</summary>
    void StampArmChunks()
    {
        armChunkD = new float[ccw * cch];
        for (int i = 0; i < armChunkD.Length; i++) armChunkD[i] = 1e9f;
        armBuckets = new Dictionary<long, List<Vector2>>();
        float R = farRange + 20f;
        for (int a = 0; a < LA.Start.Length; a++)
            for (int k = LA.Start[a]; k < LA.Start[a] + LA.Count[a] - 1; k++)
            {
                Vector2 p = new Vector2(LA.X[k], LA.Z[k]), q = new Vector2(LA.X[k + 1], LA.Z[k + 1]);
                float x0 = Mathf.Min(p.x, q.x), x1 = Mathf.Max(p.x, q.x), z0 = Mathf.Min(p.y, q.y), z1 = Mathf.Max(p.y, q.y);
                // stykket kommer i hver spand, som dets boks rører
                for (int bx = Mathf.FloorToInt(x0 / ArmBucket); bx <= Mathf.FloorToInt(x1 / ArmBucket); bx++)
                    for (int bz = Mathf.FloorToInt(z0 / ArmBucket); bz <= Mathf.FloorToInt(z1 / ArmBucket); bz++)
                    {
                        long key = CellKey(bx, bz);
                        if (!armBuckets.TryGetValue(key, out var l)) armBuckets[key] = l = new List<Vector2>();
                        l.Add(p); l.Add(q);
                    }
                var sg = new Vector4(p.x, p.y, q.x, q.y);
                int jx0 = Mathf.Max(0, Mathf.FloorToInt((x0 - R) / ChunkSize) - ccx0), jx1 = Mathf.Min(ccw - 1, Mathf.FloorToInt((x1 + R) / ChunkSize) - ccx0);
                int jz0 = Mathf.Max(0, Mathf.FloorToInt((z0 - R) / ChunkSize) - ccz0), jz1 = Mathf.Min(cch - 1, Mathf.FloorToInt((z1 + R) / ChunkSize) - ccz0);
                for (int jz = jz0; jz <= jz1; jz++)
                    for (int jx = jx0; jx <= jx1; jx++)
                    {
                        float d = SegDist((ccx0 + jx + 0.5f) * ChunkSize, (ccz0 + jz + 0.5f) * ChunkSize, sg);
                        if (d < armChunkD[jz * ccw + jx]) armChunkD[jz * ccw + jx] = d;
                    }
            }
    }

    /// <summary>Vandret afstand fra (x, z) til nærmeste arm, dog højst maxD: kun spandene inden for maxD
    /// ses efter.</summary>
    float ArmDistFast(float x, float z, float maxD)
    {
        float best = maxD;
        for (int bx = Mathf.FloorToInt((x - maxD) / ArmBucket); bx <= Mathf.FloorToInt((x + maxD) / ArmBucket); bx++)
            for (int bz = Mathf.FloorToInt((z - maxD) / ArmBucket); bz <= Mathf.FloorToInt((z + maxD) / ArmBucket); bz++)
            {
                if (!armBuckets.TryGetValue(CellKey(bx, bz), out var l)) continue;
                for (int i = 0; i + 1 < l.Count; i += 2)
                    best = Mathf.Min(best, SegDist(x, z, new Vector4(l[i].x, l[i].y, l[i + 1].x, l[i + 1].y)));
            }
        return best;
    }

    Vector3 Focus()
    {
        var c = Camera.main;
        // Without a main camera, streaming centres on the course position at 0.
        return c != null ? WorldOrigin.ToData(c.transform.position) : course.GetPosition(0f);
    }

    void StreamTick()
    {
        Vector3 f = Focus();
        // The warm phase runs until the first area around the focus is fully built. It uses its
        // own budget, which differs while the start screen is showing.
        if (warm)
        {
            // A negative warmT0 marks the first warm frame, which starts the clock and applies far
            // culling immediately.
            if (warmT0 < 0f) { warmT0 = Time.realtimeSinceStartup; UpdateFar(f); }
            if (jobs.Count == 0) Scan(f, streamBuild);
            var timer = Stopwatch.StartNew();
            float budget = StartScreen.Showing ? warmBudgetMs : warmRideBudgetMs;
            int done = 0;
            warmFrames++;
            while (done < jobs.Count && timer.Elapsed.TotalMilliseconds < budget)
                if (RunJob(jobs[done])) done++;
            jobs.RemoveRange(0, done);
            if (jobs.Count > 0) return;
            lastScan = f;
            UpdateFar(f);
            // If nothing was built, the timer resets so the next frame rescans and stays in warm
            // mode.
            if (liveChunks.Count == 0) { warmT0 = -1f; return; }
            warm = false;
            StartTid.Mark("første område omkring kameraet bygget (lidt ad gangen)");
            Debug.Log("Løbende indlæsning: første område (" + liveChunks.Count + " jord-stykker, " + liveCells.Count + " felter) på " + (Time.realtimeSinceStartup - warmT0).ToString("F1") + " sek. fordelt på " + warmFrames + " billeder");
        }

        scanT -= Time.unscaledDeltaTime;
        var dx = f.x - lastScan.x; var dz = f.z - lastScan.z;
        // A rescan happens every 0.25 s, or sooner once the focus has moved far enough from the
        // last scan point.
        if (scanT <= 0f || dx * dx + dz * dz > ObjCell)
        {
            scanT = 0.25f; lastScan = f;
            Scan(f, streamBuild);
            Drop(f, streamDrop);
            UpdateFar(f);
        }
        if (jobs.Count == 0) return;

        var timerL = Stopwatch.StartNew();
        int d = 0;
        while (d < jobs.Count && timerL.Elapsed.TotalMilliseconds < streamBudgetMs)
        {
            double t0 = timerL.Elapsed.TotalMilliseconds;
            // The step is read before RunJob because RunJob advances it, and the log must name the
            // part that was just built.
            var slow = jobs[d]; int slowStep = slow.cell != null ? slow.cell.step : 0;
            if (RunJob(slow)) d++;
            // slowMax keeps the slowest single job seen. Logging of jobs over 10 ms stops after 30
            // messages.
            double ms = timerL.Elapsed.TotalMilliseconds - t0; if (ms > slowMax) slowMax = ms;
            if (ms > 10 && slowLogged < 30)
            {
                slowLogged++;
                // Step 0 builds trees, steps 1 to blds.Count build one house each, and any later
                // step builds the hedges.
                string what = slow.chunk >= 0 ? "jord" : slowStep == 0 ? "træer i felt" : slowStep - 1 >= slow.cell.blds.Count ? "hække i felt (" + slow.cell.hedges.Count + ")" : "hus " + LM.Place[slow.cell.blds[slowStep - 1]].Name;
                Debug.Log("Løbende indlæsning: langsomt stykke " + ms.ToString("F1") + " ms (" + what + ")");
            }
        }
        // Only finished jobs are removed. An unfinished cell stays first for the next frame.
        jobs.RemoveRange(0, d);
    }

    public void DropAround(Vector3 p) { if (streaming) Drop(p, streamDrop); }

    /// <summary>Færdigbygger stykker inden for r m af p nu (jord + træer/hække/huse).</summary>
    public void EnsureAround(Vector3 p, float r)
    {
        if (!streaming) return;
        Scan(p, r);
        // Each job is run until it reports done, with no time budget, so this can stall a frame
        // for as long as the area takes.
        foreach (var jb in jobs) while (!RunJob(jb)) { }
        jobs.Clear();
        UpdateFar(p);
    }

    static bool HasBehaviourUpTo(Transform t, Transform root)
    {
        // The walk stops before root, so behaviours on root itself are ignored.
        for (var x = t; x != null && x != root; x = x.parent)
            foreach (var b in x.GetComponents<MonoBehaviour>())
                if (b != null) return true;
        return false;
    }

    void BuildFarCull()
    {
        float t0 = Time.realtimeSinceStartup;
        farItems = new List<FarItem>();
        // Renderers under any of these parents are left alone, because their own builders and Drop
        // manage them.
        var skip = new HashSet<Transform>(); // hvad jord-, træ-, hæk- og husbyggerne samt skyerne ejer
        if (groundParent != null) skip.Add(groundParent);
        if (treeParent != null) skip.Add(treeParent);
        if (bldParent != null) skip.Add(bldParent);
        if (cloudT != null) skip.Add(cloudT);
        var rs = GetComponentsInChildren<MeshRenderer>(false);
        // The number of renderers per mesh decides later whether a split source mesh can be
        // destroyed without harming another renderer.
        var users = new Dictionary<Mesh, int>();
        foreach (var mr in rs)
        {
            var mf = mr.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) users[mf.sharedMesh] = users.TryGetValue(mf.sharedMesh, out var c) ? c + 1 : 1;
        }
        foreach (var mr in rs)
        {
            if (!mr.enabled) continue;
            bool sk = false;
            for (var t = mr.transform; t != null && t != transform; t = t.parent) if (skip.Contains(t)) { sk = true; break; }
            if (sk) continue;
            var mf = mr.GetComponent<MeshFilter>(); if (mf == null || mf.sharedMesh == null) continue;
            var b = mr.bounds;
            float wid = Mathf.Max(b.extents.x, b.extents.z);
            // Tall, narrow objects are skipped entirely: they are neither culled nor split, so
            // they stay as they are.
            if (b.size.y > 40f && wid < 40f) continue;
            // Small objects (half-width up to 96 m), objects with scripts on the way up to this
            // object, and meshes whose vertices can't be read are culled as a single item. Only
            // large, readable, script-free meshes are split.
            if (wid <= 96f || HasBehaviourUpTo(mr.transform, transform) || !mf.sharedMesh.isReadable)
            { farItems.Add(new FarItem { r = mr, x = b.center.x, z = b.center.z, rad = new Vector2(b.extents.x, b.extents.z).magnitude }); continue; }
            SplitFar(mr, mf);
            mr.enabled = false;
            // The mesh is destroyed only if this renderer was its sole user.
            if (users.TryGetValue(mf.sharedMesh, out var n) && n == 1)
            { var dead = mf.sharedMesh; mf.sharedMesh = null; Destroy(dead); }
            farSplit++;
        }
        FarInfo =
            "vej-felter: " + farItems.Count + " objekter, " + farSplit + " store meshes delt i " + farPieces + " felter";
        Debug.Log("Vej-felter: " + farItems.Count + " objekter styres efter afstand (" + farSplit + " store meshes delt i " + farPieces + " felter), " + (Time.realtimeSinceStartup - t0).ToString("F1") + " sek.");
    }

    void SplitFar(MeshRenderer mr, MeshFilter mf)
    {
        var m = mf.sharedMesh;
        var l2w = mr.transform.localToWorldMatrix;
        // Normals, UVs and colours are copied only when their arrays match the vertex count.
        // Otherwise they are left out, and normals are recalculated later.
        var src = m.vertices; var nml = m.normals; var uv = m.uv; var col = m.colors32;
        bool HasN = nml != null && nml.Length == src.Length, HasUV = uv != null && uv.Length == src.Length, HasCol = col != null && col.Length == src.Length;
        var wv = new Vector3[src.Length];
        // Vertices are baked into world space, so the pieces carry the source transform in their
        // geometry.
        for (int i = 0; i < src.Length; i++) wv[i] = l2w.MultiplyPoint3x4(src[i]);
        int subs = m.subMeshCount;
        var cells = new Dictionary<long, (Dictionary<int, int> idxMap, List<Vector3> v, List<Vector3> n, List<Vector2> u, List<Color32> c, List<int>[] tris)>();
        var tv = new int[3];
        for (int s = 0; s < subs; s++)
        {
            var tri = m.GetTriangles(s);
            for (int k = 0; k + 2 < tri.Length; k += 3)
            {
                int a = tri[k], b = tri[k + 1], c2 = tri[k + 2];
                float cx = (wv[a].x + wv[b].x + wv[c2].x) / 3f, cz = (wv[a].z + wv[b].z + wv[c2].z) / 3f;
                // Each triangle goes to the FarCell cell that holds its centroid. The key puts the
                // x cell in the high 32 bits and XORs in the z cell as unsigned, so negative z
                // does not spill into the x bits.
                long key = ((long)Mathf.FloorToInt(cx / FarCell) << 32) ^ (uint)Mathf.FloorToInt(cz / FarCell);
                if (!cells.TryGetValue(key, out var d)) { var lt = new List<int>[subs]; for (int q = 0; q < subs; q++) lt[q] = new List<int>(); d = (new Dictionary<int, int>(), new List<Vector3>(), new List<Vector3>(), new List<Vector2>(), new List<Color32>(), lt); cells[key] = d; }
                tv[0] = a; tv[1] = b; tv[2] = c2;
                for (int q = 0; q < 3; q++)
                {
                    int o = tv[q];
                    // idxMap renumbers source vertices within each cell. A vertex shared by
                    // triangles in two cells is copied into both pieces.
                    if (!d.idxMap.TryGetValue(o, out var id)) { id = d.v.Count; d.idxMap[o] = id; d.v.Add(wv[o]); if (HasN) d.n.Add(l2w.MultiplyVector(nml[o]).normalized); if (HasUV) d.u.Add(uv[o]); if (HasCol) d.c.Add(col[o]); }
                    d.tris[s].Add(id);
                }
            }
        }
        var mats = mr.sharedMaterials;
        foreach (var kv in cells)
        {
            var d = kv.Value;
            var nm = new Mesh { name = m.name + "_felt" };
            // 16-bit indices reach only 65535, so larger pieces switch to 32-bit.
            if (d.v.Count > 65000) nm.indexFormat = IndexFormat.UInt32;
            nm.SetVertices(d.v);
            if (HasUV) nm.SetUVs(0, d.u);
            if (HasCol) nm.SetColors(d.c);
            nm.subMeshCount = subs;
            for (int s = 0; s < subs; s++) nm.SetTriangles(d.tris[s], s);
            if (HasN) nm.SetNormals(d.n); else nm.RecalculateNormals();
            nm.RecalculateBounds();
            var go = new GameObject(mr.name + "_felt") { layer = mr.gameObject.layer };
            // The pieces sit under this object with the vertices already in world space, and every
            // submesh keeps its slot so the shared material array still lines up.
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = nm;
            var nr = go.AddComponent<MeshRenderer>();
            nr.sharedMaterials = mats; nr.shadowCastingMode = mr.shadowCastingMode; nr.receiveShadows = mr.receiveShadows;
            var b = nm.bounds;
            farItems.Add(new FarItem { r = nr, x = b.center.x, z = b.center.z, rad = new Vector2(b.extents.x, b.extents.z).magnitude });
            farPieces++;
        }
    }

    void UpdateFar(Vector3 f)
    {
        if (farItems == null) return;
        // The gap between the two thresholds gives hysteresis. With streamBuild = 300, an item at
        // 320 m stays on if it is already shown, and stays off if it is hidden.
        float shown = streamBuild, hide = streamBuild + 40f;
        for (int i = 0; i < farItems.Count; i++)
        {
            var it = farItems[i];
            if (it.r == null) continue;
            // Distance to the centre minus the horizontal half-diagonal of the bounds, so large
            // items turn on as soon as their edge comes into range.
            float d = Mathf.Sqrt((it.x - f.x) * (it.x - f.x) + (it.z - f.z) * (it.z - f.z)) - it.rad;
            bool want = it.r.enabled ? d <= hide : d <= shown;
            if (want != it.r.enabled) it.r.enabled = want;
        }
        int n = 0;
        foreach (var it in farItems) if (it.r != null && it.r.enabled) n++;
        FarShown = n;
    }

    /// <summary>Stykker + objektceller inden for r m af f, sorteret nærmest først.</summary>
    void Scan(Vector3 f, float r)
    {
        // The queue is rebuilt from scratch. Half-built cells lose nothing, because their progress
        // is kept in the cell itself.
        jobs.Clear();
        if (chunkGo != null)
        {
        int cx = Mathf.FloorToInt(f.x / ChunkSize) - ccx0, cz = Mathf.FloorToInt(f.z / ChunkSize) - ccz0;
        // The square is one chunk wider than the radius and clamped to the grid. The circular test
        // below then trims it.
        int half = Mathf.CeilToInt(r / ChunkSize) + 1;
        for (int z = Mathf.Max(0, cz - half); z <= Mathf.Min(cch - 1, cz + half); z++)
            for (int x = Mathf.Max(0, cx - half); x <= Mathf.Min(ccw - 1, cx + half); x++)
            {
                int ci = z * ccw + x;
                // A negative lodMap entry means there is no chunk at this position. Chunks already
                // built are not queued again.
                if (lodMap[ci] < 0 || chunkGo[ci] != null) continue;
                float cdx = (ccx0 + x + 0.5f) * ChunkSize - f.x, cdz = (ccz0 + z + 0.5f) * ChunkSize - f.z;
                float dd = Mathf.Sqrt(cdx * cdx + cdz * cdz);
                if (dd < r) jobs.Add(new Job { d = dd, chunk = ci });
            }
        }
        int ax = Mathf.FloorToInt(f.x / ObjCell), az = Mathf.FloorToInt(f.z / ObjCell);
        int oh = Mathf.CeilToInt(r / ObjCell) + 1;
        for (int x = ax - oh; x <= ax + oh; x++)
            for (int z = az - oh; z <= az + oh; z++)
            {
                if (!objCells.TryGetValue(CellKey(x, z), out var oc)) continue;
                // Only finished cells are skipped. Cells still building are queued again so they
                // can continue.
                if (oc.live != null && oc.step < 0) continue;
                float dx = (x + 0.5f) * ObjCell - f.x;
                float dz = (z + 0.5f) * ObjCell - f.z;
                float d = Mathf.Max(0f, Mathf.Sqrt(dx * dx + dz * dz) - 44.8f); // ca. cellens halve diagonal
                if (d < r) jobs.Add(new Job { d = d, chunk = -1, cell = oc });
            }
        // Nearest first, so the budget goes to what is closest to the camera.
        jobs.Sort((x, y) => x.d.CompareTo(y.d));
    }

    void Drop(Vector3 f, float r)
    {
        float r2 = r * r;
        // Iteration runs backwards with swap-remove, so removing an entry never skips one that has
        // not been checked yet.
        for (int i = liveChunks.Count - 1; i >= 0; i--)
        {
            int ci = liveChunks[i];
            int x = ci % ccw, z = ci / ccw;
            float dx = (ccx0 + x + 0.5f) * ChunkSize - f.x, dz = (ccz0 + z + 0.5f) * ChunkSize - f.z;
            if (dx * dx + dz * dz < r2) continue;
            var go = chunkGo[ci];
            if (go != null)
            {
                var mf = go.GetComponent<MeshFilter>();
                // The chunk's mesh is destroyed along with its GameObject, since destroying the
                // object alone would leave the mesh behind.
                if (mf != null) Destroy(mf.sharedMesh);
                Destroy(go);
            }
            chunkGo[ci] = null;
            liveChunks[i] = liveChunks[liveChunks.Count - 1];
            liveChunks.RemoveAt(liveChunks.Count - 1);
        }
        // Cells get the same 44.8 m margin that Scan subtracts, so a cell is dropped only well
        // outside the range that would queue it again.
        float r3 = (r + 44.8f) * (r + 44.8f);
        for (int i = liveCells.Count - 1; i >= 0; i--)
        {
            var oc = liveCells[i];
            float dx = (oc.cx + 0.5f) * ObjCell - f.x, dz = (oc.cz + 0.5f) * ObjCell - f.z;
            if (dx * dx + dz * dz < r3) continue;
            foreach (var go in oc.live) if (go != null) Destroy(go);
            foreach (var m in oc.own) if (m != null) Destroy(m);
            // Step 0 with live set to null lets the cell be rebuilt from the trees onward later.
            oc.live = null; oc.own = null; oc.step = 0;
            liveCells[i] = liveCells[liveCells.Count - 1];
            liveCells.RemoveAt(liveCells.Count - 1);
        }
    }

    /// <returns>true når jobbet er færdigt (eller ikke længere er aktuelt).</returns>
    bool RunJob(Job jb)
    {
        if (jb.chunk >= 0)
        {
            int c = jb.chunk;
            // The same chunk can be queued twice when EnsureAround and StreamTick overlap. The
            // second job finds it built and simply finishes.
            if (chunkGo[c] != null) return true; // nået via et andet scan
            int cx = c % ccw, cz = c / ccw;
            chunkGo[c] = BuildChunk(ccx0 + cx, ccz0 + cz, lodMap[c], groundParent);
            liveChunks.Add(c);
            return true;
        }
        var oc = jb.cell;
        // A cell is registered as live on its first job, so Drop can tear down even a half-built
        // cell.
        if (oc.live == null) { oc.live = new List<GameObject>(); oc.own = new List<Mesh>(); oc.step = 0; liveCells.Add(oc); }
        else if (oc.step < 0) return true;
        if (oc.step == 0)
        {
            var T = LV.T;
            foreach (int i in oc.trees)
            {
                float x = T[i], z = T[i + 1], h = T[i + 3];
                // The kind is clamped to the five tree lists. The variant and yaw come from Hash
                // of the tree's offset, so a rebuilt tree looks the same as before.
                var list = treeKinds[Mathf.Clamp((int)T[i + 2], 0, 4)];
                int k = Mathf.Min(list.Count - 1, (int)(Hash(i, 3, 77) * list.Count));
                // Trees are set 0.3 m below the ground height and scaled uniformly by h.
                var go = Spawn(list[k], new Vector3(x, GroundAt(x, z) - 0.3f, z), Quaternion.Euler(0, Hash(i, 5, 91) * 360f, 0), treeParent, "Trae", true);
                go.transform.localScale = Vector3.one * h;
                oc.live.Add(go);
            }
            oc.step = 1; return false;
        }
        int bi = oc.step - 1;
        if (bi < oc.blds.Count)
        {
            // The step is advanced before decoding, so a building without model data, or one that
            // fails to decode, is skipped rather than retried forever.
            oc.step++;
            var pl = LM.Place[oc.blds[bi]];
            if (!modelData.TryGetValue(pl.Name, out var enc)) return false;
            Vol vol = DecodeModel(enc, out _); if (vol == null) return false;
            var mesh = VolMesh(vol, pl.Name);
            // The mesh is listed in own so that Drop destroys it together with the cell.
            oc.own.Add(mesh);
            oc.live.Add(Spawn(mesh, new Vector3(pl.X, ModelBaseY(vol, pl), pl.Z), Quaternion.Euler(0, pl.Yaw, 0), bldParent, pl.Name, true));
            return false;
        }
        if (oc.hedges.Count > 0) BuildHedgeCell(oc);
        oc.step = -1; // færdig
        return true;
    }
}
