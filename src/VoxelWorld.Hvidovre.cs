/*
 * Builds the Kbh course's static scenery around the town hall square, and every geometry builder
 * below works the same way. Each builder clears V, Cc and I, emits quads with QN, and turns the
 * result into one or more static-batched objects through MakeMesh and Spawn. Seeded System.Random
 * instances keep the buildings, tree rotations and cars the same from run to run.
 * BuildHvidovreGroent places the square's buildings first and then skips fence, hedge and tree
 * points for which InRaadhus7 is true. BuildFrihedenTrappe and BuildMotorvejBiler build their own
 * pieces from station and motorway tables.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour {
    void BuildRaadhus7(Transform parentRoot) {
        Raadhus7Init();
        // Nothing is built when Raadhus7Init leaves r7P null.
        if (r7P == null) return;

        var root = new GameObject("Raadhus7").transform;
        root.SetParent(parentRoot, false);
        // Only ShopVol draws from this generator, so the shop layout depends on course.seed alone.
        var rng = new System.Random(course.seed * 7 + 11);

        // slab top = highest terrain under the footprint + 0.5 m - 3 m.
        System.Action<Mesh, float, float, float, float, string> place = (m, b, frontDist, depthM, widthM, nm) => {
            // Each placement is measured from the point R7At gives for station b. The building's
            // centre is pushed out along n past R7Edge by frontDist plus half the depth, so its
            // near face sits frontDist beyond the edge. For LetKoeb (frontDist 6, depth 10) the
            // centre lands 11 m past the edge.
            if (!R7At(b, out var p, out var t, out var n)) return;
            Vector3 u = Vector3.Cross(Vector3.up, n);
            Vector3 c = p + n*(R7Edge(b) + frontDist + depthM*0.5f);
            float top = -1e9f;
            // Samples a 3×3 grid over the footprint at the corners, edge midpoints and centre. For
            // widthM 15.5 the du values are -7.75, 0 and 7.75. The +.01 keeps the last step from
            // being lost to float rounding.
            for (float du = -widthM*0.5f; du <= widthM*0.5f + .01f; du += widthM*0.5f)
                for (float dv = -depthM*0.5f; dv <= depthM*0.5f + .01f; dv += depthM*0.5f) {
                    Vector3 w = c + u*du + n*dv;
                    top = Mathf.Max(top, GroundAt(w.x, w.z));
                }
            Spawn(m, new Vector3(c.x, top - 3f + 0.5f, c.z), Quaternion.LookRotation(n), root,
                  nm, true);
            // Records the footprint as centre x and z with half-width along u and half-depth along
            // n, and stores u's XZ direction beside it in r7Dir.
            r7Rects.Add(new Vector4(c.x, c.z, widthM*0.5f, depthM*0.5f));
            r7Dir.Add(new Vector2(u.x, u.z).normalized);
        };

        // The call order fixes the order of the entries in r7Rects and r7Dir.
        place(VolMesh(ShopVol(rng, 30, 20, 2,
              new Color(0.6f, 0.3f, 0.21f), new Color(0.9f, 0.5f, 0.12f),
              new Color(0.15f, 0.3f, 0.65f), true), "LetKoeb"),
              283f, 6f, 10f, 15.5f, "LetKoeb");
        place(VolMesh(FamiliehusVol(), "Familiehus"), 183f, 14f, 17.5f, 35f, "Familiehus");
        place(VolMesh(RaadhusVol(), "Raadhus"), 88.5f, 30f, 14f, 107f, "Raadhus");

        // Flagpoles; skipped where the position leaves the R7 band.
        Mesh flag = VolMesh(FlagVol(), "Flagstang");
        foreach (float fB in new[] { 3f, 6.5f, 10f, 13.5f }) {
            if (!R7At(64f + fB, out var fc, out var ft, out var fn)) continue;
            // Each pole stands 19 beyond the R7 edge at its own station, and its height
            // comes from the ground under that one point instead of a footprint maximum.
            Vector3 fPtr = fc + fn*(R7Edge(64f + fB) + 19f);
            Spawn(flag, new Vector3(fPtr.x, GroundAt(fPtr.x, fPtr.z) + 0.5f,
                  fPtr.z), Quaternion.LookRotation(fn), root,
                  "Flagstang", true);
        }

        place(VolMesh(LibraryVol(), "Bibliotek"), 20f, 22f, 22f, 34f, "Bibliotek");
    }

    // Town hall square, hedges, board fences, trees, street markings and poplars (Kbh only).
    void BuildHvidovreGroent(Transform parent) {
        if (!course.Kbh) return;
        // The buildings are placed before the fence, hedge and tree loops, all of which skip
        // points for which InRaadhus7 is true.
        BuildRaadhus7(parent);
        BuildHvHaekke(parent);

        V.Clear(); Cc.Clear(); I.Clear();
        // HegnN gives the point count of each fence polyline, and Hegn holds their x,z pairs back
        // to back, so p moves on by 2*n after each polyline.
        int[] hn = HvGroent.HegnN;
        float[] hv = HvGroent.Hegn;
        for (int k = 0, p = 0; k < hn.Length; k++) {
            int n = hn[k];
            // Every third fence (k = 2, 5, 8…) uses the green colour.
            Color hc = (k % 3 == 2) ? new Color(0.2f, 0.31f, 0.24f)
                                    : new Color(0.16f, 0.16f, 0.15f);
            for (int i = 0; i < n - 1; i++) {
                Vector3 a = new Vector3(hv[p + 2*i], 0f, hv[p + 2*i + 1]);
                Vector3 b = new Vector3(hv[p + 2*i + 2], 0f, hv[p + 2*i + 3]);
                float segLen = Vector3.Distance(a, b);
                if (segLen < 0.05f) continue;
                Vector3 dir = (b - a)/segLen;
                Vector3 yw = new Vector3(-dir.z, 0f, dir.x)*0.03f; // panel normal
                // Cuts each segment into pieces of about 0.5 m. A 2.3 m segment gives round(4.6) =
                // 5 cuts of 0.46 m, and anything shorter than 0.25 m still gets one cut.
                int cuts = Mathf.Max(1, Mathf.RoundToInt(segLen/0.5f));
                float cutLen = segLen/cuts;
                for (int c = 0; c < cuts; c++) {
                    Vector3 a2 = a + dir*(c*cutLen), b2 = a + dir*((c + 1)*cutLen);
                    Vector3 m = 0.5f*(a2 + b2);
                    // The test is on each cut's midpoint, so a fence can stop partway along a
                    // segment at the square.
                    if (InRaadhus7(m.x, m.z)) continue;
                    float gm = GroundAt(a2.x, a2.z), gn = GroundAt(b2.x, b2.z);
                    // The panel runs from 0.3 m below the lower end's ground to 1.8 m above the
                    // higher end's ground, so its foot stays buried on slopes.
                    float lo = Mathf.Min(gm, gn) - 0.3f, hi = Mathf.Max(gm, gn) + 1.8f;
                    // Neighbouring cuts alternate the fourth Col argument between 1 and 0.82,
                    // giving a board-by-board pattern.
                    Color32 c32 = Col(hc.r, hc.g, hc.b, (c % 2 == 0) ? 1f : 0.82f);
                    Vector3 a0 = new Vector3(a2.x, lo, a2.z), b0 = new Vector3(b2.x, lo, b2.z);
                    Vector3 a1 = new Vector3(a2.x, hi, a2.z), b1 = new Vector3(b2.x, hi, b2.z);
                    // The two faces are offset by ±yw, which makes the panel 6 cm thick, and a top
                    // strip closes it between them.
                    QN(a0 + yw, b0 + yw, b1 + yw, a1 + yw, yw.normalized, c32);
                    QN(a0 - yw, a1 - yw, b1 - yw, b0 - yw, -yw.normalized, c32);
                    QN(a1 - yw, a1 + yw, b1 + yw, b1 - yw, Vector3.up, Col(hc.r, hc.g, hc.b, .7f));
                }
                // The size check runs once per segment, so a flushed mesh can overshoot 60000 by
                // up to one segment's cuts.
                if (V.Count > 60000) { Spawn(MakeMesh("HvPlankevaerk"), Vector3.zero,
                    Quaternion.identity, parent, "HvPlankevaerk", true); V.Clear(); Cc.Clear(); I.Clear(); }
            }
            p += 2*n;
        }
        if (V.Count > 0) Spawn(MakeMesh("HvPlankevaerk"), Vector3.zero, Quaternion.identity, parent, "HvPlankevaerk", true);
        V.Clear(); Cc.Clear(); I.Clear();

        System.Random trng = new System.Random(4150);
        Color trunk = new Color(0.33f, 0.27f, 0.2f);
        Color[] leaves = { new Color(0.26f, 0.5f, 0.16f), new Color(0.32f, 0.56f, 0.18f), new Color(0.22f, 0.44f, 0.13f) };
        var varieties = new List<Mesh>();
        // The four tree varieties draw from trng before any tree does, so the per-tree rotations
        // always start at the same point in the sequence.
        for (int v = 0; v < 4; v++)
            varieties.Add(VolMesh(Broadleaf(trng, 9 + trng.Next(4), 6 + trng.Next(3),
                leaves, trunk, false), "HvTrae"));
        // Traeer holds x, z and a scale for each tree.
        float[] trT = HvGroent.Traeer;
        for (int j = 0; j + 2 < trT.Length; j += 3) {
            // The random draw is still consumed for a skipped tree, so the trees after it keep the
            // same rotations whichever trees the square removes.
            if (InRaadhus7(trT[j], trT[j + 1])) { trng.NextDouble(); continue; }
            float gh = GroundAt(trT[j], trT[j + 1]);
            // Varieties cycle as j % 4 with j stepping by 3 (indices 0, 3, 2, 1, …), and each tree
            // is sunk 0.3 m below the ground.
            Spawn(varieties[j % varieties.Count], new Vector3(trT[j], gh - 0.3f, trT[j + 1]),
                  Quaternion.Euler(0f, (float)trng.NextDouble()*360f, 0f), parent, "HvTrae",
                  true).transform.localScale = Vector3.one*trT[j + 2];
        }
        V.Clear(); Cc.Clear(); I.Clear();

        // PTri holds six floats per triangle. The third vertex is passed twice to fill QN's four
        // corners.
        float[] ptT = HvGroent.PTri;
        var pn = Vector3.up;
        var arrowZone = Col(0.4f, 0.4f, 0.42f, 1f);
        var arrowMark = Col(0.93f, 0.93f, 0.9f, 1f);
        for (int i = 0; i + 5 < ptT.Length; i += 6) {
            var a = new Vector3(ptT[i], 0f, ptT[i + 1]);
            var b = new Vector3(ptT[i + 2], 0f, ptT[i + 3]);
            var c = new Vector3(ptT[i + 4], 0f, ptT[i + 5]);
            a.y = GroundAt(a.x, a.z) + 0.12f;
            b.y = GroundAt(b.x, b.z) + 0.12f;
            // The zone triangles lie 0.12 m above the ground and the stripes 0.14 m, so the
            // stripes sit 2 cm above any zone they overlap.
            c.y = GroundAt(c.x, c.z) + 0.12f;
            QN(a, b, c, c, pn, arrowZone);
        }
        // PStriber holds eight floats, four x,z corners, for each stripe quad. Stripes and
        // triangles go into the same RosenhoejP mesh.
        float[] psT = HvGroent.PStriber;
        for (int i = 0; i + 7 < psT.Length; i += 8) {
            var q = new Vector3[] { new Vector3(psT[i], 0f, psT[i + 1]), new Vector3(psT[i + 2], 0f, psT[i + 3]),
                new Vector3(psT[i + 4], 0f, psT[i + 5]), new Vector3(psT[i + 6], 0f, psT[i + 7]) };
            for (int j = 0; j < 4; j++) { q[j].y = GroundAt(q[j].x, q[j].z) + 0.14f; }
            QN(q[0], q[1], q[2], q[3], pn, arrowMark);
        }
        if (V.Count > 0) Spawn(MakeMesh("RosenhoejP"), Vector3.zero, Quaternion.identity, parent, "RosenhoejP", true);
        V.Clear(); Cc.Clear(); I.Clear();

        // Street poplar avenue.
        var prng = new System.Random(717);
        // Broadleaf draws from prng first, so the rotation and scale draws for the poplars follow
        // it in a fixed order.
        var poplarVol = VolMesh(Broadleaf(prng, 6, 4, new[] {
            new Color(0.22f, 0.42f, 0.14f), new Color(0.27f, 0.48f, 0.16f), new Color(0.19f, 0.37f, 0.12f) },
            trunk, false), "Poppel");
        float[] pop = HvGroent.Popler;
        for (int j = 0; j + 1 < pop.Length; j += 2) {
            Spawn(poplarVol, new Vector3(pop[j], GroundAt(pop[j], pop[j + 1]) - 0.3f, pop[j + 1]),
                Quaternion.Euler(0f, (float)prng.NextDouble()*360f, 0f), parent, "Poppel",
                true).transform.localScale = new Vector3(0.55f, 2.1f, 0.55f)
                    * (0.9f + 0.2f*(float)prng.NextDouble());
        }
    }

    /// <summary>
    /// Builds block hedges from Haek, laid out as a point count, a height, then the x,z pairs of
    /// that hedge. Each hedge becomes columns of cw-sized cubes whose heights snap to a cw grid,
    /// and the method returns how many HvHaek meshes it spawned.
    /// </summary>
    int BuildHvHaekke(Transform parent) {
        // fine is always true here, so cw is always 0.25.
        bool fine = true;

        V.Clear(); Cc.Clear(); I.Clear();
        Color[] palette = {
            new Color(0.2f, 0.4f, 0.12f), new Color(0.24f, 0.46f, 0.14f),
            new Color(0.17f, 0.35f, 0.11f), new Color(0.27f, 0.48f, 0.16f),
            new Color(0.22f, 0.43f, 0.15f),
        };
        float[] H = HvGroent.Haek;
        int parts = 0, p = 0;
        // Spawns the current geometry as HvHaek0, HvHaek1 and so on, and does nothing when V is
        // empty.
        System.Action flushHaek = () => {
            if (V.Count == 0) return;
            Spawn(MakeMesh("HvHaek" + parts), Vector3.zero, Quaternion.identity, parent,
                  "HvHaek" + parts, true);
            parts++; V.Clear(); Cc.Clear(); I.Clear();
        };
        // Both arrays are sized 16 to match csN's upper clamp. hl holds the current slice's column
        // heights and hpn the previous slice's.
        var hl = new float[16];
        var hpn = new float[16];
        while (p + 1 < H.Length) {
            int n = (int)H[p];
            float height = H[p + 1];
            p += 2;
            // Hedges taller than 2.5 are treated as closed: they are wider, wavier and more
            // rounded.
            bool closed = height > 2.5f;
            float w = closed ? 1.1f : 0.5f;
            float cw = fine ? 0.25f : 0.5f;
            // Closed hedges get round(2.2/0.25) = 9 columns and open ones 4. w is then reset to
            // 1.125 or 0.5, so the width fits a whole number of columns.
            int csN = Mathf.Clamp(Mathf.RoundToInt(2*w/cw), 2, 16);
            w = csN*cw*0.5f;
            bool first = true;
            Vector3 fr = Vector3.zero;
            for (int i = 0; i < n - 1; i++) {
                Vector3 a = new Vector3(H[p + 2*i], 0f, H[p + 2*i + 1]);
                Vector3 b = new Vector3(H[p + 2*i + 2], 0f, H[p + 2*i + 3]);
                float segLen = Vector3.Distance(a, b);
                if (segLen < 0.05f) continue;
                // A skipped segment resets first, so the next kept slice builds its back face down
                // to the base instead of against an unrelated neighbour.
                if (InRaadhus7(0.5f*(a.x + b.x), 0.5f*(a.z + b.z))) { first = true; continue; }
                Vector3 fwd = (b - a)/segLen;
                Vector3 right = new Vector3(-fwd.z, 0f, fwd.x);
                if (!first && Vector3.Dot(fwd, fr) < 0.9f) first = true; // local join - emit a fresh chain column
                fr = fwd;
                // Slices are about one cw long along the segment.
                int slices = Mathf.Max(1, Mathf.RoundToInt(segLen/cw));
                float sliceLen = segLen/slices;
                for (int s = 0; s < slices; s++) {
                    Vector3 c = a + fwd*((s + 0.5f)*sliceLen);
                    float gC = GroundAt(c.x, c.z);
                    // bT, 0.4 m below the slice-centre ground, is the base every side face drops
                    // to.
                    float bT = gC - 0.4f;
                    // The Perlin wave shifts the whole slice by up to ±0.8 m on closed hedges and
                    // ±0.225 m on open ones.
                    float wave = (Mathf.PerlinNoise(c.x*0.23f + 11f, c.z*0.23f + 5f) - 0.5f)
                        * (closed ? 1.6f : 0.45f);
                    for (int k = 0; k < csN; k++) {
                        float u = (k + 0.5f)*cw - w;
                        float bu = Mathf.Abs(u)/w; // 0 at the centre, 1 at the edge
                        // Heights snap to the cw grid.
                        Vector3 q = c + right*u;
                        int qx = Mathf.FloorToInt(q.x/cw), qz = Mathf.FloorToInt(q.z/cw);
                        // The height falls off as bu² toward the edges and gets a per-cell jitter
                        // from Hash. For a closed hedge with gC 10, height 3, no wave and a 0.5
                        // hash, the centre column gives 13. Edge column 0 (bu ≈ 0.889) gives about
                        // 12.29, which snaps to 12.25.
                        float hRaw = gC + height + wave - (closed ? 0.9f : 0.35f)*bu*bu
                            + (Hash(qx, qz, 31) - 0.5f)*cw*1.6f;
                        // The snap is relative to gC, and a column is never shorter than one cw
                        // above the base.
                        hl[k] = Mathf.Max(bT + cw, gC + Mathf.Round((hRaw - gC)/cw)*cw);
                    }
                    Vector3 hfwd = fwd*(sliceLen*0.5f), hrt = right*(cw*0.5f);
                    for (int k = 0; k < csN; k++) {
                        Vector3 cp = c + right*((k + 0.5f)*cw - w);
                        int qx = Mathf.FloorToInt(cp.x/cw), qz = Mathf.FloorToInt(cp.z/cw);
                        // Colour and brightness come from the grid cell the column centre falls
                        // in, so slices that land in the same cell share a shade.
                        Color col = palette[(int)(Hash(qx, qz, 17)*palette.Length) % palette.Length];
                        float br = 0.88f + 0.24f*Hash(qx, qz, 5);
                        var sideC = Col(col.r, col.g, col.b, br*0.92f);
                        var topC = Col(col.r, col.g, col.b, br*1.12f);
                        float hi = hl[k];
                        Vector3 w0 = cp - hfwd - hrt, w1 = cp + hfwd - hrt, w2 = cp + hfwd + hrt, w3 = cp - hfwd + hrt;
                        Vector3 top = Vector3.up*hi;
                        QN(w0 + top, w3 + top, w2 + top, w1 + top, Vector3.up, topC);
                        // Side faces only where the neighbour is lower.
                        float hNr = k == 0 ? bT : Mathf.Max(bT, hl[k - 1]);
                        // The left and right faces are drawn only where this column rises above
                        // its neighbour. The outermost columns drop to bT.
                        if (hi > hNr) QN(w0 + Vector3.up*hNr, w1 + Vector3.up*hNr, w1 + top, w0 + top, -right, sideC);
                        float hNl = k == csN - 1 ? bT : Mathf.Max(bT, hl[k + 1]);
                        if (hi > hNl) QN(w3 + Vector3.up*hNl, w3 + top, w2 + top, w2 + Vector3.up*hNl, right, sideC);
                        // The back face is drawn against the previous slice's same column, or down
                        // to bT at the start of a chain.
                        float hNb = first ? bT : Mathf.Max(bT, hpn[k]);
                        if (hi > hNb) QN(w0 + Vector3.up*hNb, w0 + top, w3 + top, w3 + Vector3.up*hNb, -fwd, sideC);
                        // Where the previous slice stands taller, the step is closed by a face on
                        // that slice's side facing forward.
                        if (!first && hpn[k] > hi) QN(w0 + top, w3 + top, w3 + Vector3.up*hpn[k],
                            w0 + Vector3.up*hpn[k], fwd, sideC);
                        // The last slice of the hedge's final segment gets a forward end cap down
                        // to the base.
                        if (i == n - 2 && s == slices - 1) QN(w1 + Vector3.up*bT, w2 + Vector3.up*bT,
                            w2 + top, w1 + top, fwd, sideC);
                    }
                    // Saves this slice's heights so the next slice can compare its back faces
                    // against them.
                    for (int k = 0; k < csN; k++) hpn[k] = hl[k];
                    first = false;
                    if (V.Count > 60000) flushHaek();
                }
            }
            p += 2*n;
        }
        flushHaek();
        return parts;
    }

    void BuildFrihedenTrappe(Transform parent) {
        if (!course.Kbh) return;
        float[] P = FrihedenBane.Perron;
        // Perron has six floats per entry: two x,z pairs, a height at index 4 and the value at
        // index 5 that the search below compares with 24.
        int nP = P.Length/6;
        if (nP < 3) return;
        int step = 0; float best = 1e9f;
        for (int i = 0; i < nP; i++) {
            // Picks the entry whose index-5 value is closest to 24. On a tie the earlier entry
            // wins.
            float d = Mathf.Abs(P[6*i + 5] - 24f);
            if (d < best) { best = d; step = i; }
        }
        int nxt = Mathf.Min(step + 1, nP - 1);
        // The centre is the midpoint of the entry's two x,z pairs, at the height stored in index
        // 4.
        Vector3 ctr = new Vector3(0.5f*(P[6*step] + P[6*step + 2]), P[6*step + 4],
                                  0.5f*(P[6*step + 1] + P[6*step + 3]));
        // The stair runs along the flattened direction toward the next entry's midpoint, and outv
        // is perpendicular to it in the ground plane.
        Vector3 dir = new Vector3(0.5f*(P[6*nxt] + P[6*nxt + 2]), 0f,
                                  0.5f*(P[6*nxt + 1] + P[6*nxt + 3])) - ctr;
        dir.y = 0f;
        dir.Normalize();
        Vector3 outv = new Vector3(-dir.z, 0f, dir.x);

        Color32 wall = Col(0.55f, 0.66f, 0.72f, 1f);
        Color32 stripe = Col(0.3f, 0.32f, 0.34f, 1f);
        Color32 roof = Col(0.24f, 0.25f, 0.27f, 1f);
        Color32 tie = Col(0.1f, 0.1f, 0.11f, 1f);
        Color32 handrail = Col(0.62f, 0.62f, 0.6f, 1f);

        V.Clear(); Cc.Clear(); I.Clear();
        // The box measures 7 m along dir, 3.2 m across and 2.6 m high.
        float halfLen = 3.5f, halfWide = 1.6f, h = 2.6f;
        var corners = new[] { ctr - dir*halfLen - outv*halfWide, ctr + dir*halfLen - outv*halfWide,
            ctr + dir*halfLen + outv*halfWide, ctr - dir*halfLen + outv*halfWide };
        // The floor quad is raised 2 cm above the corner height.
        QN(corners[0] + Vector3.up*0.02f, corners[1] + Vector3.up*0.02f, corners[2] + Vector3.up*0.02f, corners[3] + Vector3.up*0.02f, Vector3.up, tie);
        for (int i = 0; i < 4; i++) {
            Vector3 a = corners[i], b = corners[(i + 1) % 4];
            var n = Vector3.Cross(Vector3.up, b - a).normalized*-1f;
            // Only three walls are built, and the side from corners[3] back to corners[0] stays
            // open. Each wall is emitted with both normals and gets a 0.15 m stripe band at the
            // top.
            if (i != 3) {
                QN(a, b, b + Vector3.up*h, a + Vector3.up*h, n, wall);
                QN(a, b, b + Vector3.up*h, a + Vector3.up*h, -n, wall);
                QN(a + Vector3.up*(h - 0.15f), b + Vector3.up*(h - 0.15f), b + Vector3.up*h, a + Vector3.up*h, n, stripe);
            }
        }
        var top = Vector3.up*h;
        // The roof overhangs by 0.4 m along dir and 0.3 m across, and it is emitted with an up and
        // a down normal.
        QN(corners[0] + top - dir*0.4f - outv*0.3f, corners[1] + top + dir*0.4f - outv*0.3f,
           corners[2] + top + dir*0.4f + outv*0.3f, corners[3] + top - dir*0.4f + outv*0.3f, Vector3.up, roof);
        QN(corners[0] + top - dir*0.4f - outv*0.3f, corners[1] + top + dir*0.4f - outv*0.3f,
           corners[2] + top + dir*0.4f + outv*0.3f, corners[3] + top - dir*0.4f + outv*0.3f, Vector3.down, roof);
        // Guard rail with two posts.
        var guardBase = ctr - outv*7.5f;
        guardBase.y = GroundAt(guardBase.x, guardBase.z);
        Vector3 g0 = guardBase - dir*1.8f, g1 = guardBase + dir*1.8f, gn = -outv;
        // The panel spans -0.2 m to 2.6 m and 3.6 m wide. Two 0.4 m posts outside its ends and a
        // top bar from 2.6 m to 3 m frame it.
        QN(g0 - Vector3.up*0.2f, g1 - Vector3.up*0.2f, g1 + Vector3.up*2.6f, g0 + Vector3.up*2.6f, gn, tie);
        QN(g0 - dir*0.4f, g0, g0 + Vector3.up*3f, g0 - dir*0.4f + Vector3.up*3f, gn, handrail);
        QN(g1, g1 + dir*0.4f, g1 + dir*0.4f + Vector3.up*3f, g1 + Vector3.up*3f, gn, handrail);
        QN(g0 + Vector3.up*2.6f, g1 + Vector3.up*2.6f, g1 + Vector3.up*3f, g0 + Vector3.up*3f, gn, handrail);
        Spawn(MakeMesh("FrihedenTrappe"), Vector3.zero, Quaternion.identity, parent,
              "FrihedenTrappe", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }

    void BuildMotorvejBiler(Transform parent) {
        if (!course.Kbh || course.MotFloor == null) return;
        var floor = course.MotFloor;
        int n = HolbaekMotorvej.X.Length;
        var rnd = new System.Random(5150);
        var paints = new[] { Col(0.85f, 0.85f, 0.86f, 1f), Col(0.12f, 0.12f, 0.13f, 1f),
            Col(0.55f, 0.57f, 0.6f, 1f), Col(0.7f, 0.1f, 0.1f, 1f),
            Col(0.15f, 0.25f, 0.55f, 1f), Col(0.95f, 0.95f, 0.95f, 1f) };
        V.Clear(); Cc.Clear(); I.Clear();
        // Draws a box on base_ with half-length front along fwd and half-width side across it,
        // rising h. It has four sides and a top but no bottom face.
        System.Action<Vector3, Vector3, float, float, float, Color32> box =
            (base_, fwd, front, side, h, col) => {
                Vector3 left = new Vector3(-fwd.z, 0f, fwd.x);
                Vector3 up = Vector3.up*h;
                var p0 = base_ - fwd*front - left*side;
                var p1 = base_ + fwd*front - left*side;
                var p2 = base_ + fwd*front + left*side;
                var p3 = base_ - fwd*front + left*side;
                QN(p0, p1, p1 + up, p0 + up, -left, col);
                QN(p1, p2, p2 + up, p1 + up, fwd, col);
                QN(p2, p3, p3 + up, p2 + up, left, col);
                QN(p3, p0, p0 + up, p3 + up, -fwd, col);
                QN(p0 + up, p1 + up, p2 + up, p3 + up, Vector3.up, col);
            };
        // Tries at most 400 random stations to park up to 34 vehicles. Rejected stations still use
        // up a try, so fewer cars can appear.
        for (int spawned = 0, tries = 0; tries < 400 && spawned < 34; tries++) {
            // i falls in 14 … n-17, so i + 1 is always a valid index for At and floor.
            int i = 14 + rnd.Next(n - 30);
            if (HolbaekMotorvej.Depth[i] < 0.3f) continue;
            bool north = rnd.NextDouble() < 0.5;
            float edge = north ? HolbaekMotorvej.EN[i] : HolbaekMotorvej.ES[i];
            float branch = north ? HolbaekMotorvej.BN[i] : HolbaekMotorvej.BS[i];
            float sAbs = Mathf.Abs(branch - edge);
            // The strip between the edge and branch offsets is cut into 3.5 m lots. A 12 m strip
            // gives 3 lots, and lot 1 sits halfway across it.
            int lots = Mathf.Max(1, Mathf.FloorToInt(sAbs/3.5f));
            int lot = rnd.Next(lots);
            float s = Mathf.Lerp(edge, branch, (lot + 0.5f)/lots);
            var sp = HolbaekMotorvej.At(i, 0.5f, s);
            var sp2 = HolbaekMotorvej.At(i + 1, 0.5f, s);
            Vector3 dir = new Vector3(sp2.x - sp.x, 0f, sp2.y - sp.y).normalized;
            // The vehicle sits 6 cm above the average of the floor heights at the two stations.
            float groundY = Mathf.Lerp(floor[i], floor[i + 1], 0.5f) + 0.06f;
            var pos = new Vector3(sp.x, groundY, sp.y);
            bool truck = rnd.NextDouble() < 0.2;
            Color32 body = paints[rnd.Next(paints.Length)];
            var tyre = Col(0.08f, 0.08f, 0.08f, 1f);
            var glass = Col(0.16f, 0.2f, 0.24f, 1f);
            // The wheels sit ±1.4 m along dir and ±0.8 m across, each 0.66 m long, 0.24 m wide and
            // 0.66 m tall.
            foreach (float along in new[] { -1.4f, 1.4f }) {
                foreach (float across in new[] { -0.8f, 0.8f }) {
                    box(pos + dir*along + new Vector3(-dir.z, 0f, dir.x)*across,
                        dir, 0.33f, 0.12f, 0.66f, tyre); // wheels
                }
            }
            if (truck) {
                box(pos + Vector3.up*0.35f, dir, 2.6f, 0.95f, 2f, body); // cargo box
                // The windscreen is a 4 cm thick slab centred 2.62 m ahead, just past the cargo
                // box's front face at 2.6 m.
                box(pos + Vector3.up*1.4f + dir*2.62f, dir, 0.02f, 0.85f, 0.6f, glass); // cab windscreen
            } else {
                box(pos + Vector3.up*0.30f, dir, 2.2f, 0.9f, 0.75f, body); // lower body / bonnet
                box(pos + Vector3.up*1.05f - dir*0.2f, dir, 1.2f, 0.8f, 0.55f, glass); // canopy
                // The roof starts at 1.6 m, where the canopy (1.05 m plus 0.55 m) ends, and is
                // shifted back 0.2 m with it.
                box(pos + Vector3.up*1.6f - dir*0.2f, dir, 1.1f, 0.78f, 0.06f, body); // roof panel
            }
            spawned++;
        }
        Spawn(MakeMesh("MotorvejBiler"), Vector3.zero, Quaternion.identity, parent,
              "MotorvejBiler", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }
}
