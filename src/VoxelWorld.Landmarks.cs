using System;
using UnityEngine;

// Voxel landmarks and walls along the course. Grids are Vol volumes of
// Color32 cells (alpha 0 = air); walls are built as quads into the shared
// V/Cc/I buffers and flushed into one mesh per piece with MakeMesh.

public partial class VoxelWorld : MonoBehaviour
{
    // ============ landmark: the town-hall block ============
    // A brick block shell with window bays in its z=2 wall, a columned portico
    // on the +x side, a white cornice, a stepped tower and four clock faces,
    // topped by a brick box.
    private static Vol StormPVol()
    {
        // The grid is 48 wide, 32 tall and 26 deep; the cornice reaches x 0..47 and z 1..24, and
        // the tower reaches y 26, so every cell written below stays inside these bounds.
        Vol o = new Vol(48, 32, 26);
        Color32 wh = Col(0.95f, 0.94f, 0.90f, 1);     // column stone (slightly cool)
        Color32 trim = Col(0.38f, 0.45f, 0.52f, 1);   // slate
        Color32 dark = Col(0.30f, 0.30f, 0.32f, 1);   // base course
        Color32 terra = Col(0.27f, 0.20f, 0.17f, 1);  // clock rims

        // ---- the main block shell (x=1..46, z=2..23) ----
        for (int x = 1; x < 47; x++)
            for (int z = 2; z < 24; z++)
                for (int y = 0; y < 14; y++)
                {
                    // Only the four outer walls and a floor slab three cells thick (y 0..2) are
                    // filled, so the inside stays air; y 3 is filled only in the walls.
                    bool sh = x == 1 || x == 46 || z == 2 || z == 23 || y <= 2;
                    if (!sh) continue;
                    // Cells up to y 3 use the dark base colour; above that the brick shade varies
                    // per cell by 0.93 plus up to 0.09 of a hash of x, z and y.
                    o.Set(x, y, z, y <= 3 ? dark : Col(0.90f, 0.52f, 0.22f, 0.93f + 0.09f * Hash(x * 7 + z, y, 3)));
                }

        // ---- window bays: recesses cut into the z=2 wall at 5 bays ----
        foreach (int b in new[] { 6, 15, 24, 33, 42 })
        {
            // m and n bound a six-cell bay, for example b = 6 gives x 3..8. The loop also visits
            // one column beyond each side, but those cells match neither branch below and are left
            // unchanged.
            int m = b - 3, n = b + 2;
            for (int x = m - 1; x <= n + 1; x++)
                for (int y = 4; y <= 13; y++)
                {
                    // The recess has a stepped head: full width up to y 11, x m+1..n-1 at y 12 and
                    // x m+2..n-2 at y 13. For b = 6 that is x 3..8, then 4..7, then 5..6.
                    bool deep = y <= 11 || (y == 12 && x > m && x < n) || (y == 13 && x > m + 1 && x < n - 1);
                    bool recess = x >= m && x <= n && deep;
                    // The sill test runs first, so rows 4 and 5 stay solid white even where the
                    // recess would cut.
                    if (y <= 5 && x >= m && x <= n)       // window sill
                        o.Set(x, y, 2, wh);
                    else if (recess)
                    {
                        // The bay edges and the y 10 transom stay white in the wall plane; every
                        // other recess cell is cleared to air, and a slate cell is set one step
                        // inside at z 3 so the opening reads as glass.
                        bool rim = x == m || x == n || y == 10;
                        o.Set(x, y, 2, rim ? wh : default);
                        if (!rim) o.Set(x, y, 3, trim);
                    }
                }
            // The lintel and the ears sit at z 1, one cell in front of the wall face, so they
            // stand proud of it.
            for (int x = m; x <= n; x++) o.Set(x, 14, 1, wh);       // lintel
            o.Set(m - 1, 13, 1, wh); o.Set(n + 1, 13, 1, wh);       // ears
            o.Set(m - 1, 12, 1, wh); o.Set(n + 1, 12, 1, wh);
        }

        // ---- the portico on the +x side: columns and an opening on each side ----
        for (int z = 3; z < 23; z++)
            for (int y = 4; y <= 12; y++)
            {
                // d is the offset from the portico centre at z 13. Columns cover z 11..15, and
                // their y 11 capital narrows to z 12..14. Side openings are centred at d = ±6,
                // covering z 6..8 and z 18..20.
                int d = z - 13;
                bool col = Mathf.Abs(d) <= 2 && (y <= 10 || (y == 11 && Mathf.Abs(d) <= 1));
                bool gap = (Mathf.Abs(d - 6) <= 1 || Mathf.Abs(d + 6) <= 1) && y >= 6 && y <= 11;
                // The column wins over the opening where both tests hold. Its outer cells (|d| =
                // 2) and its capital are white, and its inner cells are dark.
                if (col)
                    o.Set(46, y, z, (Mathf.Abs(d) == 2 || y == 11 ? wh : Col(0.16f, 0.2f, 0.18f, 1)));
                else if (gap)
                    o.Set(46, y, z, trim);
            }

        // ---- white cornice round the roof edge, checkered below ----
        for (int x = 0; x <= 47; x++) for (int z = 1; z <= 24; z++)
                if (x == 0 || x == 47 || z == 1 || z == 24)
                {
                    // The cornice ring lies one cell outside the shell, at x 0/47 and z 1/24. The
                    // row below it is filled only where x + z is even, which gives the checker
                    // pattern.
                    o.Set(x, 14, z, wh);
                    if ((x + z) % 2 == 0) o.Set(x, 13, z, wh);
                }

        // ---- the tower: each storey steps in by one cube ----
        for (int f = 0; f < 13; f++)                       // storeys 15..27
            for (int x = f; x <= 47 - f; x++)
                for (int z = 1 + f; z <= 24 - f; z++)
                    o.Set(x, 15 + f, z, Col(0.66f, 0.31f, 0.2f, 0.88f + 0.14f * Hash(x, z, f) + (f % 2 == 0 ? 0f : 0.05f)));

        // ---- four clock faces on the z=3 side ----
        foreach (int cx in new[] { 10, 19, 28, 37 })
        {
            for (int x = cx - 2; x <= cx + 2; x++)
                for (int y = 16; y <= 21; y++)
                    for (int z = 3; z <= 7; z++)
                    {
                        // Only cells at z 3 belong to the dial face. Rows y 20 and 21 form a
                        // terracotta hood, and the columns at cx ± 2 form the side rims, both
                        // running back to z 7.
                        bool caseFace = z == 3;
                        bool hood = y >= 20;
                        // Inside the rim (x cx-1..cx+1, y 17..19) the dial is slate with a white
                        // hand in the centre column. At z 3, row y 16 and the edge columns fall
                        // through to the white rim colour.
                        if (caseFace && !hood && x > cx - 2 && x < cx + 2 && y > 16)
                            o.Set(x, y, z, x == cx ? wh : trim);                  // dial with a white hand
                        else if (caseFace || hood || x == cx - 2 || x == cx + 2)
                            o.Set(x, y, z, caseFace && !hood ? wh : terra);           // rim
                    }
        }

        // ---- the brick box on top ----
        Box(o, 26, 28, 22, 29, 13, 15, 0.58f, 0.27f, 0.2f, 0.12f, 9);
        return o;
    }

    // ============ serialized models (FrederiksbergModels.Data) ============
    // Records are "name|x,y,z|palette|runs": palette entries are r,g,b and a
    // noise amount in percent; runs are base64 (palette index, length) byte
    // pairs, index 0 = air.
    private static Vol DecodeModel(string s, out string name)
    {
        // Uses tile 1, so the noise varies per cube.
        return DecodeModel(s, out name, 1);
    }

    /// <summary>
    /// Splits the record into four '|' fields, builds a palette and expands the byte runs. Cells
    /// fill x fastest, then the third dims value, then the second; for dims 4,3,2 the run index 9
    /// lands at x 1, depth 0, height 1.
    /// </summary>
    private static Vol DecodeModel(string s, out string name, int tile)
    {
        var parts = s.Split('|');
        name = parts[0];
        var dims = parts[1].Split(',');
        int x = int.Parse(dims[0]), y = int.Parse(dims[1]), z = int.Parse(dims[2]);
        var palTok = parts[2].Split(';');
        // The palette has one more row than there are entries, so entry i is stored at index i + 1
        // and index 0 stays unused for air. A run index above the entry count throws
        // IndexOutOfRangeException.
        var pal = new int[palTok.Length + 1, 4];
        for (int i = 0; i < palTok.Length; i++)
        {
            var c = palTok[i].Split(',');
            for (int k = 0; k < 4; k++) pal[i + 1, k] = int.Parse(c[k]);
        }
        byte[] runs = Convert.FromBase64String(parts[3]);
        Vol o = new Vol(x, y, z);
        int idx = 0;
        // Bytes are read in (index, length) pairs, and a trailing odd byte is ignored. Air runs
        // still advance idx, so later cells keep their positions.
        for (int r = 0; r + 1 < runs.Length; r += 2)
        {
            int pi = runs[r], len = runs[r + 1];
            for (int t = 0; t < len; t++, idx++)
            {
                if (pi == 0) continue;
                int ix = idx % x, iz = (idx / x) % z, iy = idx / (x * z);
                // The noise factor is centred on 1. For a noise value of 20 percent it is 0.9 plus
                // 0.2 times the hash, so an entry of 0 gives a flat factor of 1.
                float noiseAmt = pal[pi, 3] / 100f;
                // per-cube noise; optional per-tile noise for big surfaces
                // (walls) so the tonal variation is coarse curtains rather
                // than per-cube confetti
                float noise = tile > 1
                    ? 1f - noiseAmt * 0.5f + noiseAmt * Hash((ix / tile) * 7 + (iz / tile), iy / tile, 11)
                    : 1f - noiseAmt * 0.5f + noiseAmt * Hash(ix * 7 + iz, iy, 11);
                // Colour channels are stored as 0..255 and scaled to 0..1 here.
                o.Set(ix, iy, iz, Col(pal[pi, 0] / 255f, pal[pi, 1] / 255f, pal[pi, 2] / 255f, noise));
            }
        }
        return o;
    }

    /// <summary>
    /// Returns the first record whose text begins with the name followed by '|', so a name never
    /// matches a longer name that begins with it. Returns null when no record matches.
    /// </summary>
    private static Vol FbgModel(string name)
    {
        foreach (var rec in FrederiksbergModels.Data)
            if (rec.StartsWith(name + "|"))
            {
                return DecodeModel(rec, out _);
            }
        return null;
    }

    // ============ Soendermark sandstone wall ============
    // A sandstone wall beside the road between two road points: 0.9 m posts
    // every 7 m, stone and terracotta caps, and an arch in each bay.
    private void BuildSoendermarkMur(Transform parent)
    {
        // L is stored before Pt is used, because Pt wraps every arc length with Mathf.Repeat over
        // L. Arc lengths below zero or past the course end therefore still resolve.
        L = course.TotalLength;
        float a, b;
        Func<float, Vector3> Pt, side;
        // Both road points must resolve or nothing is built. They are swapped if needed so the
        // loop runs with increasing arc length.
        if (!Road(-500f, -357f, out _, out a)) return;
        if (!Road(-733f, -345f, out _, out b)) return;
        if (b < a) { float t = a; a = b; b = t; }

        Pt = s => course.GetPosition(Mathf.Repeat(s, L));
        // The tangent is a central difference over ±1 m with its height removed. Rotating it to
        // (t.z, 0, -t.x) turns a +z heading into +x.
        side = s => // rightward unit normal of the travel tangent
        {
            var t = Pt(s + 1f) - Pt(s - 1f);
            t.y = 0f;
            t.Normalize();
            return new Vector3(t.z, 0f, -t.x);
        };

        V.Clear(); Cc.Clear(); I.Clear();
        var stone = Col(0.80f, 0.79f, 0.74f, 1);      // cap stone
        var terra = Col(0.50f, 0.22f, 0.17f, 1);      // terracotta cap
        var gap = Col(0.48f, 0.21f, 0.16f, 1);        // arch-void shade

        // The wall is built in 0.5 m runs. s2 is clamped to b, so the last run can be shorter.
        for (float s = a; s < b - 0.01f; s += 0.5f)
        {
            float s2 = Mathf.Min(s + 0.5f, b);
            var n1 = side(s); var n2 = side(s2);
            // The outer face sits 0.25 m beyond PavedExtent's value for side -1, and the inner
            // face sits 0.45 m further out. Ground heights are taken at each run end, so the wall
            // follows the road surface.
            var p1 = Pt(s) + n1 * (course.PavedExtent(Mathf.Repeat(s, L), -1) + 0.25f);
            var p2 = Pt(s2) + n2 * (course.PavedExtent(Mathf.Repeat(s2, L), -1) + 0.25f);
            float g1 = course.RoadSurfaceY(p1.x, p1.z) + 0.1f;
            float g2 = course.RoadSurfaceY(p2.x, p2.z) + 0.1f;
            Vector3 inner = p1 + n1 * 0.45f, inner2 = p2 + n2 * 0.45f;
            float shade = 0.9f + 0.14f * Hash((int)(s * 2f), 3, 7);      // per-run block shade
            var sndst = Col(0.62f, 0.3f, 0.22f, 1f * shade);

            // posts every 7 m
            float u = Mathf.Repeat(s - a, 7f);
            bool post = u < 0.9f;
            float topH = post ? 2.95f : 2.4f;
            float dip = post ? 0.18f : 0f;
            // Post runs widen by 0.18 m on each face, giving 0.81 m instead of 0.45 m. All faces
            // reach 0.4 m below the ground height so no gap shows on slopes.
            var o1 = p1 - n1 * dip; var o2 = p2 - n2 * dip;
            var i1 = inner + n1 * dip; var i2 = inner2 + n2 * dip;
            Q(new Vector3(o1.x, g1 - 0.4f, o1.z), new Vector3(o1.x, g1 + topH, o1.z),
              new Vector3(o2.x, g2 + topH, o2.z), new Vector3(o2.x, g2 - 0.4f, o2.z), sndst);
            Q(new Vector3(i2.x, g2 - 0.4f, i2.z), new Vector3(i2.x, g2 + topH, i2.z),
              new Vector3(i1.x, g1 + topH, i1.z), new Vector3(i1.x, g1 - 0.4f, i1.z), sndst);
            // A stone plinth band 0.35 m high is set 0.03 m in front of the outer face.
            Q(new Vector3(o1.x, g1 - 0.4f, o1.z) - n1 * 0.03f, new Vector3(o1.x, g1 + 0.35f, o1.z) - n1 * 0.03f,
              new Vector3(o2.x, g2 + 0.35f, o2.z) - n2 * 0.03f, new Vector3(o2.x, g2 - 0.4f, o2.z) - n2 * 0.03f, stone);

            // The cap overhangs each face by 0.07 m. The top is emitted twice in opposite vertex
            // order so it shows from both sides.
            float cap = topH + (post ? 0.22f : 0.14f);        // flat block caps
            var c1 = o1 - n1 * 0.07f; var c2 = i1 + n1 * 0.07f;
            var d1 = o2 - n2 * 0.07f; var d2 = i2 + n2 * 0.07f;
            var capCol = post ? stone : terra;                 // posts capped in stone, run in terracotta
            Q(new Vector3(c1.x, g1 + topH, c1.z), new Vector3(c1.x, g1 + cap, c1.z), new Vector3(d1.x, g2 + cap, d1.z), new Vector3(d1.x, g2 + topH, d1.z), capCol);
            Q(new Vector3(d2.x, g2 + topH, d2.z), new Vector3(d2.x, g2 + cap, d2.z), new Vector3(c2.x, g1 + cap, c2.z), new Vector3(c2.x, g1 + topH, c2.z), capCol);
            Q(new Vector3(c1.x, g1 + cap, c1.z), new Vector3(c2.x, g1 + cap, c2.z), new Vector3(d2.x, g2 + cap, d2.z), new Vector3(d1.x, g2 + cap, d1.z), capCol);
            Q(new Vector3(d1.x, g2 + cap, d1.z), new Vector3(d2.x, g2 + cap, d2.z), new Vector3(c2.x, g1 + cap, c2.z), new Vector3(c1.x, g1 + cap, c1.z), capCol);
            if (post)                                          // post end faces
            {
                // The run at u = 0 closes the post's start face and the run at u = 0.5 closes its
                // end face. Each end face is emitted in both windings.
                if (u < 0.5f)
                {
                    Q(new Vector3(o1.x, g1 - 0.4f, o1.z), new Vector3(i1.x, g1 - 0.4f, i1.z), new Vector3(i1.x, g1 + topH, i1.z), new Vector3(o1.x, g1 + topH, o1.z), sndst);
                    Q(new Vector3(o1.x, g1 - 0.4f, o1.z), new Vector3(o1.x, g1 + topH, o1.z), new Vector3(i1.x, g1 + topH, i1.z), new Vector3(i1.x, g1 - 0.4f, i1.z), sndst);
                }
                if (u + 0.5f >= 0.9f)
                {
                    Q(new Vector3(o2.x, g2 - 0.4f, o2.z), new Vector3(i2.x, g2 - 0.4f, i2.z), new Vector3(i2.x, g2 + topH, i2.z), new Vector3(o2.x, g2 + topH, o2.z), sndst);
                    Q(new Vector3(o2.x, g2 - 0.4f, o2.z), new Vector3(o2.x, g2 + topH, o2.z), new Vector3(i2.x, g2 + topH, i2.z), new Vector3(i2.x, g2 - 0.4f, i2.z), sndst);
                }
            }
            else
            {
                // semicircular arch at mid-bay
                const float aw = 6.1f;
                // u1 is the offset from the bay centre at u = 3.95, and ah = 2.7 is the arch
                // half-width. For example, u = 1.5 gives u1 = -2.45 and h1 = 1.55 + 0.5·√(7.29 −
                // 6.0025) ≈ 2.12, while u = 1.0 gives |u1| = 2.95 and no arch.
                float u1 = u - 0.9f - aw * 0.5f, u2 = u1 + 0.5f, ah = aw * 0.5f - 0.35f;
                if (Mathf.Abs(u1) < ah && Mathf.Abs(u2) < ah + 0.5f)
                {
                    float h1 = 1.55f + Mathf.Sqrt(Mathf.Max(0f, ah * ah - u1 * u1)) * 0.5f;
                    // u2 is clamped to ah so the square root never sees a negative argument at the
                    // arch end.
                    float h2 = 1.55f + Mathf.Sqrt(Mathf.Max(0f, ah * ah - Mathf.Min(ah, Mathf.Abs(u2)) * Mathf.Min(ah, Mathf.Abs(u2)))) * 0.5f;
                    Vector3 ib1 = p1 - n1 * 0.02f, ib2 = p2 - n2 * 0.02f;
                    // The void runs from 0.55 m to at most 2.15 m, so the crown is flat wherever
                    // the curve would rise higher. It sits 0.02 m in front of the outer face only,
                    // so it shows only on that side.
                    Q(new Vector3(ib1.x, g1 + 0.55f, ib1.z), new Vector3(ib1.x, g1 + Mathf.Min(h1, 2.15f), ib1.z),
                      new Vector3(ib2.x, g2 + Mathf.Min(h2, 2.15f), ib2.z), new Vector3(ib2.x, g2 + 0.55f, ib2.z), gap);
                }
            }
        }
        // The buffers are cleared after Spawn so the next builder starts empty.
        Spawn(MakeMesh("SoendermarkMur"), Vector3.zero, Quaternion.identity, parent, "SoendermarkMur", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }

    // ============ wall primitive: brick wall along a 2-D offset polyline ============
    // The 2-D sibling of BuildSoendermarkMur's per-run quad code: 0.9 m posts
    // every 7 m and at each segment end, an optional arch per bay, and a cap
    // in capCol (terracotta when null) with the posts capped in stone.
    // onGround=false: base at course.RoadSurfaceY + 0.1;
    // onGround=true: base at GroundAt(x,z) - 0.2, following the ground.
    // Appends into the shared buffers; the caller flushes with MakeMesh.
    private void BrickWallPoly(Vector2[] P, float off, float wallH = 2.4f, bool arches = true,
                                float br = 0.62f, float bg = 0.3f, float bb = 0.22f,
                                Color32? capCol = null, bool onGround = false)
    {
        // The gap shade below is derived from the brick colour, so a custom brick colour also
        // changes the arch-void colour.
        var stone = Col(0.80f, 0.79f, 0.74f, 1);
        var cap = capCol ?? Col(0.50f, 0.22f, 0.17f, 1); // terracotta by default
        var gap = Col(br * 0.77f, bg * 0.70f, bb * 0.73f, 1); // arch-void shade

        // carried adds up the length of earlier segments. It only feeds the shade hash, so shading
        // does not repeat at each new segment.
        float carried = 0f;
        for (int k = 0; k + 1 < P.Length; k++)
        {
            var A = P[k]; var B = P[k + 1];
            // Consecutive points must differ: a zero-length segment divides by zero here.
            float segLen = (B - A).magnitude;
            Vector2 d = (B - A) / segLen;                      // A->B unit tangent
            // n is the left side of the A->B direction; for d = (0, 1) it is (-1, 0, 0). The wall
            // starts off metres along n and extends a further 0.45 m.
            Vector3 n = new Vector3(-d.y, 0f, d.x);            // wall-side normal
            for (float s = 0f; s < segLen - 0.01f; s += 0.5f)  // 0.5 m runs
            {
                float s2 = Mathf.Min(s + 0.5f, segLen);
                Vector2 c1 = A + d * s, c2 = A + d * s2;
                // Polyline x maps to world x and polyline y maps to world z.
                Vector3 p1 = new Vector3(c1.x, 0f, c1.y) + n * off;
                Vector3 p2 = new Vector3(c2.x, 0f, c2.y) + n * off;
                float g1 = onGround ? GroundAt(p1.x, p1.z) - 0.2f : course.RoadSurfaceY(p1.x, p1.z) + 0.1f;
                float g2 = onGround ? GroundAt(p2.x, p2.z) - 0.2f : course.RoadSurfaceY(p2.x, p2.z) + 0.1f;
                Vector3 inner = p1 + n * 0.45f, inner2 = p2 + n * 0.45f;
                // per-run block shade keyed by the carried length
                Color32 blk = Col(br, bg, bb, 0.9f + 0.14f * Hash((int)((carried + s) * 2f), 5, 7));

                // posts every 7 m and at the segment end
                float u = Mathf.Repeat(s, 7f);
                bool post = u < 0.9f || s > segLen - 0.9f;
                float topH = post ? wallH + 0.55f : wallH;
                float dip = post ? 0.18f : 0f;
                var o1 = p1 - n * dip; var o2 = p2 - n * dip;
                var i1 = inner + n * dip; var i2 = inner2 + n * dip;
                QN(new Vector3(o1.x, g1 - 0.4f, o1.z), new Vector3(o1.x, g1 + topH, o1.z),
                   new Vector3(o2.x, g2 + topH, o2.z), new Vector3(o2.x, g2 - 0.4f, o2.z), -n, blk);
                QN(new Vector3(i2.x, g2 - 0.4f, i2.z), new Vector3(i2.x, g2 + topH, i2.z),
                   new Vector3(i1.x, g1 + topH, i1.z), new Vector3(i1.x, g1 - 0.4f, i1.z), n, blk);
                QN(new Vector3(o1.x, g1 - 0.4f, o1.z) - n * 0.03f, new Vector3(o1.x, g1 + 0.35f, o1.z) - n * 0.03f,
                   new Vector3(o2.x, g2 + 0.35f, o2.z) - n * 0.03f, new Vector3(o2.x, g2 - 0.4f, o2.z) - n * 0.03f, -n, stone);
                float capTop = topH + (post ? 0.22f : 0.14f);             // flat block caps
                var c1o = o1 - n * 0.07f; var c2o = o2 - n * 0.07f;
                var d1i = i1 + n * 0.07f; var d2i = i2 + n * 0.07f;
                Color32 capC = post ? stone : cap;                     // posts capped in stone
                QN(new Vector3(c1o.x, g1 + topH, c1o.z), new Vector3(c1o.x, g1 + capTop, c1o.z), new Vector3(c2o.x, g2 + capTop, c2o.z), new Vector3(c2o.x, g2 + topH, c2o.z), -n, capC);
                QN(new Vector3(d2i.x, g2 + topH, d2i.z), new Vector3(d2i.x, g2 + capTop, d2i.z), new Vector3(d1i.x, g1 + capTop, d1i.z), new Vector3(d1i.x, g1 + topH, d1i.z), n, capC);
                QN(new Vector3(c1o.x, g1 + capTop, c1o.z), new Vector3(d1i.x, g1 + capTop, d1i.z), new Vector3(d2i.x, g2 + capTop, d2i.z), new Vector3(c2o.x, g2 + capTop, c2o.z), Vector3.up, capC);
                QN(new Vector3(c2o.x, g2 + capTop, c2o.z), new Vector3(d2i.x, g2 + capTop, d2i.z), new Vector3(d1i.x, g1 + capTop, d1i.z), new Vector3(c1o.x, g1 + capTop, c1o.z), Vector3.up, capC);
                // The start and end faces of each segment are emitted once each, facing -d and +d,
                // and the flush only applies to the first and last runs.
                if (s == 0f)                                       // close the segment ends
                    QN(new Vector3(o1.x, g1 - 0.4f, o1.z), new Vector3(i1.x, g1 - 0.4f, i1.z),
                       new Vector3(i1.x, g1 + topH, i1.z), new Vector3(o1.x, g1 + topH, o1.z), -new Vector3(d.x, 0f, d.y), blk);
                if (s2 >= segLen) QN(new Vector3(o2.x, g2 - 0.4f, o2.z), new Vector3(o2.x, g2 + topH, o2.z),
                   new Vector3(i2.x, g2 + topH, i2.z), new Vector3(i2.x, g2 - 0.4f, i2.z), new Vector3(d.x, 0f, d.y), blk);
                if (post) continue;
                if (!arches) continue;
                { // semicircular arch at mid-bay
                    const float aw = 6.1f;                             // arch width
                    float u1 = u - 0.9f - aw * 0.5f, u2 = u1 + 0.5f, ah = aw * 0.5f - 0.35f;
                    // s - u1 is the bay centre, so s - u1 + ah is where the arch ends. A bay whose
                    // arch would cross the end post gets none; on a 20 m segment the bay starting
                    // at 14 m ends at 20.65, past 19.1, so it has no arch.
                    if (s - u1 + ah > segLen - 0.9f) continue;         // beyond the end post - skip the bay
                    if (Mathf.Abs(u1) >= ah || Mathf.Abs(u2) >= ah + 0.5f) continue;
                    float h1 = 1.55f + Mathf.Sqrt(Mathf.Max(0f, ah * ah - u1 * u1)) * 0.5f;
                    float ush = Mathf.Min(ah, Mathf.Abs(u2));
                    float h2 = 1.55f + Mathf.Sqrt(Mathf.Max(0f, ah * ah - ush * ush)) * 0.5f;
                    var ib1 = p1 - n * 0.02f; var ib2 = p2 - n * 0.02f;
                    // The void top is capped at wallH - 0.25, which is 2.15 m for the default
                    // height.
                    QN(new Vector3(ib1.x, g1 + 0.55f, ib1.z), new Vector3(ib1.x, g1 + Mathf.Min(h1, wallH - 0.25f), ib1.z),
                       new Vector3(ib2.x, g2 + Mathf.Min(h2, wallH - 0.25f), ib2.z), new Vector3(ib2.x, g2 + 0.55f, ib2.z), -n, gap);
                }
            }
            carried += segLen;
        }
    }

    // ============ Fasanvej: brick wall + zoo plank fence ============
    private void BuildFasanvejHjoerner(Transform parent)
    {
        // L is set because this builder makes its own Pt wrap for the fence below.
        L = course.TotalLength;
        V.Clear(); Cc.Clear(); I.Clear();
        // ---- the Fasanvej brick wall ----
        BrickWallPoly(new[] {
            new Vector2(-713.0f,-336.2f), new Vector2(-700.0f,-336.4f),
            new Vector2(-680.0f,-336.9f), new Vector2(-660.0f,-337.5f),
            new Vector2(-640.0f,-338.0f), new Vector2(-620.0f,-338.3f),
            new Vector2(-600.0f,-338.8f), new Vector2(-580.0f,-339.6f),
            new Vector2(-560.0f,-340.1f), new Vector2(-540.0f,-340.5f),
            new Vector2(-520.0f,-340.9f), new Vector2(-500.0f,-342.3f),
            new Vector2(-477.95f,-342.4f), new Vector2(-471.15f,-313.0f),
        }, 0.1f, 2.4f);
        // The wall is spawned before the fence's road points are looked up, so a failed lookup
        // below still leaves the wall in place.
        Spawn(MakeMesh("FasanvejMur"), Vector3.zero, Quaternion.identity, parent, "FasanvejMur", true);
        V.Clear(); Cc.Clear(); I.Clear();

        // ---- the zoo plank fence, 4 m beyond the paved edge, walked back from
        // the later road point: grey planks, a pale stretch, a gap, then dark
        // boards with a taller post every 2.5 m ----
        float a, b;
        if (!Road(-457.5f, -359f, out _, out a)) return;
        if (!Road(-404f, -368f, out _, out b)) return;
        // The points are swapped so that a is the larger arc length and the fence is walked
        // backwards from a toward b.
        if (b > a) { float t = a; a = b; b = t; }

        Func<float, Vector3> Pt = s => course.GetPosition(Mathf.Repeat(s, L));
        Func<float, Vector3> side = s => // rightward unit normal of the travel tangent
        {
            var t = Pt(s + 1f) - Pt(s - 1f);
            t.y = 0f;
            t.Normalize();
            return new Vector3(t.z, 0f, -t.x);
        };

        var trim = Col(0.22f, 0.18f, 0.15f, 1);      // posts
        var plank = Col(0.58f, 0.6f, 0.62f, 1);      // grey planks
        var pale = Col(0.92f, 0.92f, 0.9f, 1);       // pale stretch

        // k is the distance walked back from a in 0.25 m strips, and s2 is clamped to b.
        float span = a - b;
        for (float k = 0f; k < span - 0.01f; k += 0.25f)
        {
            float s1 = a - k;
            float s2 = Mathf.Max(a - k - 0.25f, b);
            var n1 = side(s1); var n2 = side(s2);
            // Fence faces stand 4 m beyond PavedExtent's value for side -1 and follow GroundAt
            // rather than the road.
            var p1 = Pt(s1) + n1 * (course.PavedExtent(Mathf.Repeat(s1, L), -1) + 4f);
            var p2 = Pt(s2) + n2 * (course.PavedExtent(Mathf.Repeat(s2, L), -1) + 4f);
            // The base sits 0.3 m below the ground and the top adds that 0.3 m back, so h is the
            // visible height.
            float g1 = GroundAt(p1.x, p1.z) - 0.3f;
            float g2 = GroundAt(p2.x, p2.z) - 0.3f;
            Color32 col;
            float h = 2.5f;
            // From 0 to 9 m the grey planks are shaded in groups of about 0.67 m, keyed by k·1.5.
            // From 9 to 13.5 m the fence is pale. From 13.5 to 15 m nothing is emitted.
            if (k < 9f)
            {
                col = Shade(plank, 0.85f + 0.3f * Hash((int)(k * 1.5f), 2, 9));
                h = 2.3f;
            }
            else if (k < 13.5f)
            {
                col = pale;
                h = 2.1f;
            }
            else
            {
                if (k < 15f) continue;                       // the gap
                // Past 15 m each 0.25 m board gets its own shade. The strip at the start of every
                // 2.5 m becomes a post 2.65 m tall.
                int board = (int)((k - 15f) / 0.25f);
                col = Col(0.3f, 0.24f, 0.2f, 0.85f + 0.25f * Hash(board, 4, 11));
                if (Mathf.Repeat(k - 15f, 2.5f) < 0.25f)
                {
                    col = trim;
                    h = 2.65f;
                }
            }
            // The fence is 0.12 m thick, but only the two faces and the top are emitted; the ends
            // stay open.
            var b1 = p1 + n1 * 0.12f; var b2 = p2 + n2 * 0.12f;
            float top1 = g1 + 0.3f + h, top2 = g2 + 0.3f + h;
            QN(new Vector3(p1.x, g1, p1.z), new Vector3(p1.x, top1, p1.z),
               new Vector3(p2.x, top2, p2.z), new Vector3(p2.x, g2, p2.z), -n1, col);
            QN(new Vector3(b2.x, g2, b2.z), new Vector3(b2.x, top2, b2.z),
               new Vector3(b1.x, top1, b1.z), new Vector3(b1.x, g1, b1.z), n1, col);
            QN(new Vector3(p1.x, top1, p1.z), new Vector3(b1.x, top1, b1.z),
               new Vector3(b2.x, top2, b2.z), new Vector3(p2.x, top2, p2.z), Vector3.up, col);
        }
        Spawn(MakeMesh("ZooPlankevaerk"), Vector3.zero, Quaternion.identity, parent, "ZooPlankevaerk", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }
}
