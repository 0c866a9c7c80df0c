using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>
    /// Returns the number of chunks that get ground, meaning the lodMap entries that are 0 or 1.
    /// </summary>
    int BuildGround()
    {
        // FloorToInt keeps negative coordinates in the correct chunk; for example, with ChunkSize
        // 16 and cbx0 = -10, ccx0 is -1 rather than 0.
        ccx0 = Mathf.FloorToInt(cbx0 / ChunkSize);
        ccz0 = Mathf.FloorToInt(cbz0 / ChunkSize);
        // The width is a difference of floored indices, so the chunk holding cbx1 is not included;
        // for example, cbx0 = -10 and cbx1 = 100 with ChunkSize 16 gives ccx0 = -1 and ccw = 6 -
        // (-1) = 7, covering chunks -1 to 5.
        ccw = Mathf.FloorToInt(cbx1 / ChunkSize) - ccx0;
        cch = Mathf.FloorToInt(cbz1 / ChunkSize) - ccz0;
        // Row-major by z, one entry per chunk, read later by index jz * ccw + jx.
        lodMap = new int[ccw * cch];
        // Runs before the loop because that loop reads armChunkD whenever land is set.
        if (land) StampArmChunks();
        for (int jz = 0; jz < cch; jz++)
            for (int jx = 0; jx < ccw; jx++)
            {
                // Every distance test below is taken at the chunk centre.
                float wx = (ccx0 + jx + 0.5f) * ChunkSize, wz = (ccz0 + jz + 0.5f) * ChunkSize;
                int lod = -1;
                // Chunks where Road reports nothing stay at -1 unless the arm test below adds
                // them; d is ax minus 11.36, and d at or below fineRange gives 0, at or below
                // farRange gives 1.
                if (Road(wx, wz, out float ax, out _))
                {
                    float d = ax - 11.36f;
                    if (d <= farRange) lod = d <= fineRange ? 0 : 1;
                }
                // Armlandskab: afstanden til ARM-ruten på chunk-centret kan give (finere) jord
                if (land && lod != 0)
                {
                    // The arm distance can only refine: it upgrades to fine, or turns "no ground"
                    // into coarse, but never coarsens a chunk that is already fine, which the lod
                    // != 0 guard ensures.
                    float ad = armChunkD[jz * ccw + jx] - 11.36f;
                    if (ad <= fineRange) lod = 0;
                    else if (lod < 0 && ad <= farRange) lod = 1;
                }
                // Only coarse chunks are checked, so a -1 chunk never gains ground from an FBG
                // zone.
                if (lod == 1)                                   // FBG-zone ved centret eller hjørnerne → fin jord
                {
                    // Samples the centre and four points 8 units diagonally away from it; a hit at
                    // any one of them promotes the whole chunk to fine.
                    float off = 8f;
                    if (course.FbgInZone(wx, wz) || course.FbgInZone(wx - off, wz - off) || course.FbgInZone(wx + off, wz - off)
                        || course.FbgInZone(wx - off, wz + off) || course.FbgInZone(wx + off, wz + off))
                        lod = 0;
                }
                lodMap[jz * ccw + jx] = lod;
            }
        // SetParent with false keeps the local transform, so chunk positions stay relative to this
        // object.
        var parent = new GameObject("VoxelJord").transform;
        parent.SetParent(transform, false);
        int n = 0;
        // In streaming mode no mesh is built here; groundParent and one chunkGo slot per chunk are
        // kept, and the returned count is the same one the immediate path would give.
        if (streaming)
        {
            groundParent = parent;
            chunkGo = new GameObject[ccw * cch];
            for (int i = 0; i < lodMap.Length; i++) if (lodMap[i] >= 0) n++;
            return n;
        }
        // Immediate mode builds every chunk with lod 0 or 1 under the new parent.
        for (int jz = 0; jz < cch; jz++)
            for (int jx = 0; jx < ccw; jx++)
            {
                int lod = lodMap[jz * ccw + jx];
                if (lod < 0) continue;
                BuildChunk(ccx0 + jx, ccz0 + jz, lod, parent);
                n++;
            }
        return n;
    }

    // ----------------- vertex-klodser med lys -----------------
    static Color32 Shade(Color32 c, float f)
        => new Color32((byte)Mathf.Min(255, c.r * f), (byte)Mathf.Min(255, c.g * f),
                       (byte)Mathf.Min(255, c.b * f), 255);
    // AO: antal skyggende naboklodser (begge sider = 3) -> lysstyrke
    static byte AoA(bool s1, bool s2, bool corner)
        => (byte)(255f * (1f - 0.17f * (s1 && s2 ? 3 : (s1 ? 1 : 0) + (s2 ? 1 : 0) + (corner ? 1 : 0))));
    // Alfa pr. hjørne i vertex-rækkefølgen
    static void Q4(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color32 col,
                   byte a0, byte a1, byte a2, byte a3)
    {
        // o is the index of the first new vertex; the quad is split into triangles (a,b,c) and
        // (a,c,d), so a–d must go around the quad in winding order, and the alpha of col is
        // replaced by the per-corner bytes a0–a3.
        int o = V.Count;
        V.Add(a); V.Add(b); V.Add(c); V.Add(d);
        Cc.Add(new Color32(col.r, col.g, col.b, a0));
        Cc.Add(new Color32(col.r, col.g, col.b, a1));
        Cc.Add(new Color32(col.r, col.g, col.b, a2));
        Cc.Add(new Color32(col.r, col.g, col.b, a3));
        I.Add(o); I.Add(o + 1); I.Add(o + 2); I.Add(o); I.Add(o + 2); I.Add(o + 3);
    }
    /// <summary>
    /// Same quad with all four corner alphas at 255, meaning no corner darkening.
    /// </summary>
    static void Q(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color32 col)
        => Q4(a, b, c, d, col, 255, 255, 255, 255);
    // Firkant med retning n: vindingen vendes efter n, så de samme hjørner med n og -n giver en
    // tosidet flade (diagonalernes krydsprodukt tåler også et gentaget hjørne)
    static void QN(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 n, Color32 col)
    {
        if (Vector3.Dot(Vector3.Cross(c - a, d - b), n) >= 0f) Q(a, b, c, d, col);
        else Q(a, d, c, b, col);
    }

    // Byg mesh for ét chunk
    GameObject BuildChunk(int cx, int cz, int lod, Transform parent)
    {
        // Fine chunks use voxelSize and coarse chunks use coarseVoxelSize, so every height and
        // offset below is counted in cells of this size.
        float vs = lod == 0 ? voxelSize : coarseVoxelSize;
        // For example, ChunkSize 16 with vs 0.5 gives 32 cells per axis.
        int size = Mathf.RoundToInt(ChunkSize / vs);           // lokale celler pr. akse
        // The extra ring of cells is sampled from neighbouring ground, so AO and side walls at
        // chunk edges see real neighbour heights.
        int S = size + 2;                                      // + 1 kantcelle hver vej
        float ox = cx * ChunkSize, oz = cz * ChunkSize;

        // topA holds column heights in cells, topC the top colour, cropA the plant kind (3 or more
        // means crop tops, where 4 is raps; 1 or 2 means blades, where 2 adds a flower) and flo
        // the flower colour.
        int[] topA = new int[S * S];
        Color32[] topC = new Color32[S * S];
        int[] cropA = new int[S * S];
        Color32[] flo = new Color32[S * S];
        // Grid index 0 is the border cell, so its centre lies at ox - vs/2.
        for (int gz = 0; gz < S; gz++)
            for (int gx = 0; gx < S; gx++)
                Column(ox + (gx - 1 + 0.5f) * vs, oz + (gz - 1 + 0.5f) * vs,
                       vs, lod, out topA[gz * S + gx], out topC[gz * S + gx],
                       out cropA[gz * S + gx], out flo[gz * S + gx]);

        // Clears the shared buffers so this chunk's mesh holds only its own quads.
        V.Clear(); Cc.Clear(); I.Clear();
        // For example, vs 0.5 gives 6 cells and vs 1.5 gives 2; either way the skirt is at least 3
        // m.
        int lodStep = Mathf.CeilToInt(3f / vs);                // kun for LOD-skel: ≥3 m falder pr. celle
        // Directions follow Side's k order: +x, -x, +z, -z.
        int[] nx = { 1, -1, 0, 0 }, nz = { 0, 0, 1, -1 };
        for (int gz = 1; gz <= size; gz++)
            for (int gx = 1; gx <= size; gx++)
            {
                int idx = gz * S + gx;
                int a = topA[idx];
                // Coordinates are local to the chunk, whose GameObject is placed at (ox, 0, oz).
                float xa = (gx - 1) * vs, xb = gx * vs, za = (gz - 1) * vs, zb = gz * vs;
                Color32 tc = topC[idx];
                // The top face sits at the column height times the cell size.
                float y = a * vs;
                // n1 and n2 test the -x and +x neighbours, n3 and n4 test -z and +z, and c2–c5
                // test the diagonals; each is true only when that column is higher.
                bool n1 = topA[gz * S + gx - 1] > a, n2 = topA[gz * S + gx + 1] > a;
                bool n3 = topA[(gz - 1) * S + gx] > a, n4 = topA[(gz + 1) * S + gx] > a;
                bool c2 = topA[(gz - 1) * S + gx - 1] > a, c3 = topA[(gz + 1) * S + gx - 1] > a;
                bool c4 = topA[(gz + 1) * S + gx + 1] > a, c5 = topA[(gz - 1) * S + gx + 1] > a;
                // The corners go (xa,za), (xa,zb), (xb,zb), (xb,za), and each gets AO from its two
                // edge neighbours and the diagonal between them. If both sides are higher the
                // count is 3, giving 255·(1-0.51) = 124; one side plus the corner gives 2, giving
                // 168.
                Q4(new Vector3(xa, y, za), new Vector3(xa, y, zb), new Vector3(xb, y, zb),
                   new Vector3(xb, y, za), tc,
                   AoA(n1, n3, c2), AoA(n1, n4, c3), AoA(n2, n4, c4), AoA(n2, n3, c5));
                // Afgrøde/tuer: rigtige planter eller knæk i toppen af afgrødestænglerne
                if (cropA[idx] >= 3) CropTops(cx * size + gx, cz * size + gz, xa, za, y, vs, tc, cropA[idx] == 4);
                else if (cropA[idx] > 0) Blades(cx * size + gx, cz * size + gz, xa, za, y, vs, tc, cropA[idx] == 2, flo[idx]);
                // Walls are only emitted on this chunk's side where the neighbour is lower, so
                // each wall is drawn once; plant indices use cx * size + gx so the hash seeds are
                // stable across chunks.
                for (int k = 0; k < 4; k++)
                {
                    int gx2 = gx + nx[k], gz2 = gz + nz[k];
                    // For border cells this is the sampled height just outside the chunk.
                    int nb = topA[gz2 * S + gx2];
                    // Kant mod et andet chunk (eller mod ingen jord): på LOD-skel falder fladen med lodStep
                    // pr. celle, så de grove klodser aldrig svæver hen over en fin chunk.
                    if (gx2 < 1 || gz2 < 1 || gx2 > size || gz2 > size)
                    {
                        // Works out which neighbouring chunk the border cell belongs to, including
                        // diagonal offsets.
                        int ox2 = cx + (gx2 < 1 ? -1 : gx2 > size ? 1 : 0);
                        int oz2 = cz + (gz2 < 1 ? -1 : gz2 > size ? 1 : 0);
                        // Against a chunk of a different level, the wall is forced to at least
                        // lodStep cells; for example, a = 10 and lodStep 6 give nb ≤ 4, a
                        // six-block skirt.
                        if (LodAt(ox2, oz2) != lod) nb = Mathf.Min(nb, a - lodStep);
                    }
                    // Neighbours at the same height or higher need no wall.
                    if (nb >= a) continue;
                    // Only the topmost block of the wall takes the top colour; blocks below it use
                    // shaded Dirt.
                    int bStart = a - 1;
                    // At most 8 individual blocks are emitted; for example, a = 20 and nb = 5 give
                    // runLo = 12.
                    int runLo = Mathf.Max(nb, a - 8);
                    if (a - nb > 8)                // dybt fald: resten under de 8 klodser som én jordflade
                    {
                        // Covers nb up to a - 8 with one Dirt quad whose alpha runs from 140 at
                        // the bottom to 170 at the top, continuing the example from 5·vs to 12·vs.
                        Side(k, xa, xb, za, zb, nb * vs, (a - 8) * vs, Dirt, 140, 170);
                    }
                    for (int yb = runLo; yb < a; yb++)
                    {
                        // mørkere nedad langs siden
                        byte bot = (byte)(255f * Mathf.Max(0.55f, 1f - 0.09f * (a - yb)));
                        // topV is one block less deep than bot; the top block goes 232 at its
                        // bottom to 255 at its top, and both floor at 0.55, which is 140.
                        byte topV = (byte)(255f * Mathf.Max(0.55f, 1f - 0.09f * (a - yb - 1)));
                        // The dirt shade varies between 0.8 and 1.0 by hash of the local column
                        // and the block height.
                        Side(k, xa, xb, za, zb, yb * vs, (yb + 1) * vs,
                             yb >= bStart ? tc : Shade(Dirt, 0.8f + 0.2f * Hash(gx, yb, 9)), bot, topV);
                    }
                }
            }

        // The name carries the chunk indices.
        var go = new GameObject("Jord " + cx + "," + cz);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(ox, 0, oz);
        // Marking it static lets Unity combine chunks into static batches.
        go.isStatic = true;                               // til statisk batching
        var mf = go.AddComponent<MeshFilter>();
        var mr = go.AddComponent<MeshRenderer>();
        // Chunks both cast and receive shadows, using the shared material.
        mr.sharedMaterial = mat; mr.shadowCastingMode = ShadowCastingMode.On; mr.receiveShadows = true;
        // MakeMesh reads the buffers filled above, so this must come after every quad has been
        // added.
        mf.sharedMesh = MakeMesh("Jord");
        return go;
    }

    // Blad som spids trekant: bredde w ved roden, spidsen forskudt med lean
    static void Blade(Vector3 p, float ang, float h, float w, float lean, Color32 baseC, Color32 tipC)
    {
        // (hx, hz) is the leaf direction; the two base vertices sit ±w along it, and the tip is
        // pushed sideways by lean along the perpendicular (-hz, hx).
        float hx = Mathf.Cos(ang), hz = Mathf.Sin(ang);
        int o = V.Count;
        V.Add(new Vector3(p.x + hx * w, p.y, p.z + hz * w));
        V.Add(new Vector3(p.x - hx * w, p.y, p.z - hz * w));
        V.Add(new Vector3(p.x - hz * lean, p.y + h, p.z + hx * lean));
        // The colour goes from baseC at the root to tipC at the tip, which gives a gradient.
        Cc.Add(baseC); Cc.Add(baseC); Cc.Add(tipC);
        I.Add(o); I.Add(o + 1); I.Add(o + 2);
    }

    /// <summary>
    /// Adds three hashed blades to a cell, and a small flower when flower is set; gx and gz are
    /// only hash seeds.
    /// </summary>
    void Blades(int gx, int gz, float xa, float za, float y, float vs, Color32 tc,
                bool flower, Color32 flo)
    {
        // The dark base colour is the top colour scaled per channel, with alpha 190.
        var darkC = new Color32((byte)(tc.r * 0.72f), (byte)(tc.g * 0.78f), (byte)(tc.b * 0.6f), 190);
        // The light tip colour is brightened and clamped to 255.
        var lightC = new Color32((byte)Mathf.Min(255f, tc.r * 1.3f), (byte)Mathf.Min(255f, tc.g * 1.25f),
                                 (byte)Mathf.Min(255f, tc.b * 1.1f), 255);
        for (int i = 0; i < 3; i++)                                  // FBG: 3 tynde, spidsede blade
        {
            // Roots stay in the middle 70% of the cell, from 0.15 to 0.85 of vs.
            var p = new Vector3(xa + vs * (0.15f + 0.7f * Hash(gx, gz, 20 + i)), y,
                                za + vs * (0.15f + 0.7f * Hash(gx, gz, 30 + i)));
            // Heights range from 0.22 to 0.54.
            float h = 0.22f + 0.32f * Hash(gx, gz, 40 + i);
            // 6.2832 turns the hash into an angle in 0..2π, and lean ranges from 0.05 to 0.12.
            Blade(p, Hash(gx, gz, 50 + i) * 6.2832f, h, 0.05f,
                  0.05f + 0.07f * Hash(gx, gz, 60 + i), darkC, lightC);
        }
        // The flower stalk stands at the cell centre with a fixed angle and no lean; its head is a
        // flat 0.14-wide square at the stalk tip, coloured flo.
        if (flower)
        {
            // Blomst: tynd stilk med mini-blomst i toppen (lille firkant-hoved)
            var q = new Vector3(xa + vs * 0.5f, y, za + vs * 0.5f);
            float h = 0.34f, r = 0.07f;
            Blade(q, 1.1f, h, 0.025f, 0.0f, darkC, lightC);
            var h2 = new Vector3(q.x, y + h, q.z);
            Q(h2 + new Vector3(-r, 0, -r), h2 + new Vector3(-r, 0, r),
              h2 + new Vector3(r, 0, r), h2 + new Vector3(r, 0, -r), flo);
        }
    }

    /// <summary>
    /// Adds two stalks per cell, each topped by a flat rectangle; raps uses fixed green and yellow,
    /// and other crops derive both colours from tc.
    /// </summary>
    void CropTops(int gx, int gz, float xa, float za, float y, float vs, Color32 tc, bool raps)
    {
        // Raps: stængler med gul blomst i toppen; ellers stængel med flad top
        var stalk = raps
            ? new Color32(70, 120, 40, 220)
            : new Color32((byte)(tc.r * 0.85f), (byte)(tc.g * 0.85f), (byte)(tc.b * 0.7f), 220);
        // Non-raps tips brighten red and green but scale blue down to 0.95.
        var light = raps
            ? new Color32(250, 225, 40, 255)
            : new Color32((byte)Mathf.Min(255f, tc.r * 1.12f), (byte)Mathf.Min(255f, tc.g * 1.08f),
                          (byte)(tc.b * 0.95f), 255);
        // Seeds 70–101 keep these hashes apart from the seeds Blades uses.
        for (int i = 0; i < 2; i++)
        {
            var p = new Vector3(xa + vs * (0.15f + 0.7f * Hash(gx, gz, 70 + i)), y,
                                za + vs * (0.15f + 0.7f * Hash(gx, gz, 80 + i)));
            // Raps stalks are 0.30–0.48 tall and other stalks are 0.22–0.40.
            float h = (raps ? 0.30f : 0.22f) + 0.18f * Hash(gx, gz, 90 + i);
            Blade(p, Hash(gx, gz, 100 + i) * 6.2832f, h, 0.03f, 0.03f, stalk, light);
            var t = new Vector3(p.x, y + h, p.z);
            // rr is the half-width in x and e the half-depth in z: raps gets a 0.18 square, other
            // crops a 0.10 × 0.20 rectangle.
            float rr = raps ? 0.09f : 0.05f, e = raps ? 0.09f : 0.1f;
            Q(t + new Vector3(-rr, 0, -e), t + new Vector3(-rr, 0, e),
              t + new Vector3(rr, 0, e), t + new Vector3(rr, 0, -e), light);
        }
    }

    // Sideflade; k: 0 +x · 1 −x · 2 +z · 3 −z.
    // aBot/aTop: alfa for under- og overkanten af fladen
    static void Side(int k, float xa, float xb, float za, float zb, float y0, float y1,
                     Color32 col, byte aBot = 255, byte aTop = 255)
    {
        // Each wall lies in the plane at xb, xa, zb or za; its vertices go bottom, top, top,
        // bottom, so aBot and aTop land on the lower and upper edges.
        if (k == 0) Q4(new Vector3(xb, y0, za), new Vector3(xb, y1, za), new Vector3(xb, y1, zb),
                       new Vector3(xb, y0, zb), col, aBot, aTop, aTop, aBot);
        else if (k == 1) Q4(new Vector3(xa, y0, za), new Vector3(xa, y1, za), new Vector3(xa, y1, zb),
                            new Vector3(xa, y0, zb), col, aBot, aTop, aTop, aBot);
        else if (k == 2) Q4(new Vector3(xa, y0, zb), new Vector3(xa, y1, zb), new Vector3(xb, y1, zb),
                            new Vector3(xb, y0, zb), col, aBot, aTop, aTop, aBot);
        else Q4(new Vector3(xa, y0, za), new Vector3(xa, y1, za), new Vector3(xb, y1, za),
                new Vector3(xb, y0, za), col, aBot, aTop, aTop, aBot);
    }

    /// <summary>
    /// Builds a mesh from the current contents of V, Cc and I.
    /// </summary>
    static Mesh MakeMesh(string name)
    {
        var m = new Mesh { name = name };
        // Above 65000 vertices the 16-bit index limit of 65535 would overflow, so 32-bit indices
        // are used.
        if (V.Count > 65000) m.indexFormat = IndexFormat.UInt32;
        m.SetVertices(V); m.SetColors(Cc); m.SetTriangles(I, 0);
        // After UploadMeshData(true) the mesh is no longer readable from script.
        m.RecalculateBounds(); m.UploadMeshData(true);            // frigiv CPU-kopien
        return m;
    }

    // ----------------- skyer -----------------
    static bool CloudAt(int cgx, int cgz)                 // glat værdistøj over cellerne
    {
        // The 25 cells are split into 5 lattice points, 5 cells apart.
        const int R = 25;                                   // mønstret gentages hver 25. celle (5x5 støjpunkter)
        // Repeat wraps negative indices too; for example, cgx = -3 gives 22, so ux = 4.4.
        float ux = Mathf.Repeat(cgx, R) / 5f, uz = Mathf.Repeat(cgz, R) / 5f;
        // Min(4) keeps x0 inside the 5-point lattice.
        int x0 = Mathf.Min(4, (int)ux), z0 = Mathf.Min(4, (int)uz);
        float fx = ux - x0, fz = uz - z0;
        // Smoothstep easing softens the lattice edges.
        fx = fx * fx * (3 - 2 * fx); fz = fz * fz * (3 - 2 * fz);
        // Wrapping with % 5 ties the last lattice point to the first, so the tile repeats without
        // seams; in the example above, x0 = 4 pairs with 0.
        float a = Hash(x0, z0, 77), b = Hash((x0 + 1) % 5, z0, 77),
              c = Hash(x0, (z0 + 1) % 5, 77), d = Hash((x0 + 1) % 5, (z0 + 1) % 5, 77);
        float n = Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fz);
        return n > 0.56f;
    }
    /// <summary>
    /// Builds one cloud mesh of 120 × 120 cells, each ChunkSize wide and 6 tall.
    /// </summary>
    void BuildClouds()
    {
        // This is the middle of the grid given by gx0, gw, gz0 and gh.
        float cx = gx0 + gw * Cell * 0.5f, cz = gz0 + gh * Cell * 0.5f;                   // gitterets centrum
        // Snapped to a multiple of 400; for example, 1234 becomes 1200.
        cx = Mathf.Round(cx / 400f) * 400f; cz = Mathf.Round(cz / 400f) * 400f;     // skyblokken ligger i blokgitteret
        V.Clear(); Cc.Clear(); I.Clear();
        var top = new Color32(250, 250, 252, 255);
        // Cell indices run from -60 to 59, so the slab is centred on the object's position.
        for (int jz = -60; jz < 60; jz++)
            for (int jx = -60; jx < 60; jx++)
            {
                if (!CloudAt(jx, jz)) continue;
                float x0 = jx * ChunkSize, x1 = x0 + ChunkSize, z0 = jz * ChunkSize, z1 = z0 + ChunkSize;
                // Sideflader mod nabo-skyceller udelades, så indre sømme ikke tegnes.
                Q(new Vector3(x0, 6, z0), new Vector3(x0, 6, z1), new Vector3(x1, 6, z1), new Vector3(x1, 6, z0), top);
                // The bottom face lists its corners in the opposite order from the top.
                Q(new Vector3(x0, 0, z0), new Vector3(x1, 0, z0), new Vector3(x1, 0, z1), new Vector3(x0, 0, z1), top);
                // A side wall is added only where the neighbouring cell is empty.
                if (!CloudAt(jx + 1, jz)) Side(0, x0, x1, z0, z1, 0, 6, top);
                if (!CloudAt(jx - 1, jz)) Side(1, x0, x1, z0, z1, 0, 6, top);
                if (!CloudAt(jx, jz + 1)) Side(2, x0, x1, z0, z1, 0, 6, top);
                if (!CloudAt(jx, jz - 1)) Side(3, x0, x1, z0, z1, 0, 6, top);
            }
        var go = new GameObject("Skyer");
        go.transform.SetParent(transform, false);
        // The snapped x is kept in cloudX0.
        cloudX0 = cx;
        // The height is taken from the course's position at 0 plus cloudHeight.
        go.transform.position = new Vector3(cx, course.GetPosition(0).y + cloudHeight, cz);
        // Each call creates a new material from litShader and sets _Fog, _GndAmb and _SkyAmb on
        // it.
        var cmat = new Material(litShader);
        cmat.SetFloat("_Fog", 0f); cmat.SetColor("_GndAmb", new Color(0.88f, 0.9f, 0.97f));
        cmat.SetColor("_SkyAmb", new Color(1f, 1f, 1f));
        var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = cmat;
        // Clouds neither cast nor receive shadows.
        mr.shadowCastingMode = ShadowCastingMode.Off; mr.receiveShadows = false;
        go.AddComponent<MeshFilter>().sharedMesh = MakeMesh("Skyer");
        cloudT = go.transform;
    }
    /// <summary>
    /// Scales each channel by v and clamps it to 0–255 before truncating; for example, (0.5, 0.4,
    /// 0.3) with v 1.2 gives (153, 122, 91).
    /// </summary>
    static Color32 Col(float r, float g, float b, float v)
        => new Color32((byte)Mathf.Clamp(r * v * 255f, 0, 255), (byte)Mathf.Clamp(g * v * 255f, 0, 255),
                       (byte)Mathf.Clamp(b * v * 255f, 0, 255), 255);
    static Color32 Col(float r, float g, float b) => Col(r, g, b, 1f);

    // Løvtræ: stamme + krone sammensat af flere kugle-blobbe.
    // pal = farvepalet for løvet.
    static Vol Broadleaf(System.Random rnd, int trunkH, int R, Color[] pal, Color trunk, bool birch)
    {
        // S leaves a 5-cell margin beyond R on each side, and Hy covers the trunk, the crown and 6
        // spare layers.
        int S = 2 * R + 10, Hy = trunkH + 2 * R + 6;
        var v = new Vol(S, Hy, S);
        int cx = S / 2, cz = S / 2;
        // Trunks 13 or taller are 3 cells wide; shorter ones are 2.
        int tw = trunkH >= 13 ? 3 : 2;                                       // høje træer får bredere stamme
        // The trunk reaches R/2 into the crown.
        int y0 = trunkH + R / 2;
        for (int y = 0; y < y0; y++)
            for (int dx = 0; dx < tw; dx++)
                for (int dz = 0; dz < tw; dz++)
                {
                    // Each trunk cell gets a brightness between 0.85 and 1.15.
                    float s = 0.85f + 0.30f * (float)rnd.NextDouble();
                    var c = trunk;
                    // Birch trunks get dark cells with probability 0.18.
                    if (birch && rnd.NextDouble() < 0.18) c = new Color(0.15f, 0.15f, 0.15f);
                    // This centres the trunk: width 2 covers cx-1..cx and width 3 covers
                    // cx-1..cx+1.
                    v.Set(cx - tw / 2 + dx, y, cz - tw / 2 + dz, Col(c.r, c.g, c.b, s));
                }
        // tre grene skråt opad fra stammen ind i kronen
        for (int i = 0; i < 3; i++)
        {
            // Each branch starts at trunkH-1 and rises one layer every two steps outward, for a
            // length of at least 3.
            double a = rnd.NextDouble() * Mathf.PI * 2;
            int len = Mathf.Max(3, R / 2);
            for (int s = 0; s < len; s++)
                v.Set(cx + (int)(Mathf.Cos((float)a) * s), trunkH - 1 + s / 2, cz + (int)(Mathf.Sin((float)a) * s),
                      Col(trunk.r, trunk.g, trunk.b, 0.9f));
        }
        // Each Vector4 holds a blob centre in xyz and its radius in w.
        var blobs = new List<Vector4>();
        // The main blob is centred 0.7R above trunkH with radius R.
        float c0y = trunkH + R * 0.7f;
        blobs.Add(new Vector4(cx, c0y, cz, R));
        // 2 to 4 extra blobs are added.
        int n = 2 + rnd.Next(3);
        for (int i = 0; i < n; i++)
        {
            double a = rnd.NextDouble() * Mathf.PI * 2;
            // Extra blobs sit 0.35R–0.7R out from the axis, between 0.15R below and 0.35R above
            // the main centre, with radius 0.55R–0.75R.
            float rr = R * (0.35f + 0.35f * (float)rnd.NextDouble());
            blobs.Add(new Vector4(cx + Mathf.Cos((float)a) * rr,
                                  c0y + ((float)rnd.NextDouble() - 0.3f) * R * 0.5f,
                                  cz + Mathf.Sin((float)a) * rr, R * (0.55f + 0.2f * (float)rnd.NextDouble())));
        }
        // The loop's z is compared with the blob's x and written as the first coordinate of v.Set,
        // and x is treated the same way, so the swaps cancel.
        for (int y = 0; y < Hy; y++)
            for (int x = 0; x < S; x++)
                for (int z = 0; z < S; z++)
                {
                    // 9 starts above any distance of interest; the result is the nearest blob
                    // distance in units of blob radius.
                    float dmin = 9f;
                    foreach (var b in blobs)
                    {
                        // Dividing y by 0.82·w flattens each blob vertically.
                        float dx = (z - b.x) / b.w, dy = (y - b.y) / (b.w * 0.82f), dz = (x - b.z) / b.w;
                        float d = Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
                        if (d < dmin) dmin = d;
                    }
                    // Cells outside every blob stay empty.
                    if (dmin > 1f) continue;
                    // Toward the edge the crown thins out: kill falls from 1 at dmin 0.72 to 0.25
                    // at 1.0; for example, dmin 0.86 gives 0.625, and cells whose hash exceeds
                    // that are skipped.
                    if (dmin > 0.72f)                                       // løv bliver tyndere/uregelmæssigt mod kanten
                    {
                        float kill = 1f - (dmin - 0.72f) / 0.28f * 0.75f;
                        if (Hash(z * 7 + 3, x * 13 + y, 11) > kill) continue;
                    }
                    // The % guards the index against a hash of exactly 1.
                    Color c = pal[(int)(Hash(z, x, y) * pal.Length) % pal.Length];
                    // hn rises from 0 at trunkH - 0.2R to 1 at 1.6R above trunkH, so leaves get
                    // brighter toward the top.
                    float hn = Mathf.Clamp01((y - (trunkH - R * 0.2f)) / (R * 1.8f));
                    // s2 runs from 0.72 to 1.10, plus or minus 0.09 of hash jitter.
                    float s2 = 0.72f + 0.38f * hn + (Hash(y, z, x) - 0.5f) * 0.18f;
                    v.Set(z, y, x, Col(c.r, c.g, c.b, s2));
                }
        return v;
    }

    /// <summary>
    /// Builds a trunk with stacked discs that shrink upward into a cone.
    /// </summary>
    static Vol Pine(System.Random rnd, int H, int R, Color[] pal, Color trunk)
    {
        // S leaves a 4-cell margin beyond R.
        int S = 2 * R + 8;
        var v = new Vol(S, H + 4, S);
        // The crown starts at a quarter of the height, but never below layer 3.
        int cx = S / 2, cz = S / 2, crownBase = Mathf.Max(3, H / 4);
        // The 2 × 2 trunk stops 2 layers below the top.
        for (int y = 0; y < H - 2; y++)
            for (int dx = 0; dx < 2; dx++)
                for (int dz = 0; dz < 2; dz++)
                    v.Set(cx - 1 + dx, y, cz - 1 + dz, Col(trunk.r, trunk.g, trunk.b, 0.8f + 0.3f * (float)rnd.NextDouble()));
        for (int y = crownBase; y < H; y++)
        {
            // t runs from 0 at the crown base toward 1 at the top.
            float t = (float)(y - crownBase) / (H - crownBase);
            // The radius shrinks linearly to a minimum of 0.8.
            float r = Mathf.Max(0.8f, R * (1f - t));
            // Every fourth layer from the crown base is widened by 1.3 to form a ridge; for
            // example, R = 5 at the base gives r = 6.3 and ir = 7.
            if ((y - crownBase) % 4 == 0) r += 1.3f;                  // krans-trin hvert 4. lag
            int ir = Mathf.CeilToInt(r);
            for (int dz = -ir; dz <= ir; dz++)
                for (int dx = -ir; dx <= ir; dx++)
                {
                    float d = Mathf.Sqrt(dx * dx + dz * dz);
                    if (d > r) continue;
                    // Cells in the outer 1.2 of each disc are dropped when their hash is below
                    // 0.35.
                    if (d > r - 1.2f && Hash(dx + cx, dz + cz, y) < 0.35f) continue;
                    Color c = pal[(int)(Hash(dx + 50, dz, y) * pal.Length) % pal.Length];
                    // Brightness rises with height from 0.7 toward 1.15, plus or minus 0.075 of
                    // jitter.
                    float s = 0.7f + 0.45f * t + (Hash(y, dx, dz) - 0.5f) * 0.15f;
                    v.Set(cx + dx, y, cz + dz, Col(c.r, c.g, c.b, s));
                }
        }
        return v;
    }

    /// <summary>
    /// Builds a half-ellipsoid sitting on y = 0, with radii 1.1R in x, 0.75R in y and 0.95R in z.
    /// </summary>
    static Vol Rock(System.Random rnd, int R)
    {
        // The ellipsoid's centre is at c in x and z.
        int S = 2 * R + 4;
        var v = new Vol(S, R + 4, S);
        int c = S / 2;
        for (int y = 0; y < v.sy; y++)
            for (int x = 0; x < S; x++)
                for (int z = 0; z < S; z++)
                {
                    float dx = (x - c) / (R * 1.1f), dy = (y - 0) / (R * 0.75f), dz = (z - c) / (R * 0.95f);
                    // The squared normalised distance is compared directly, so no square root is
                    // taken.
                    float d = dx * dx + dy * dy + dz * dz;
                    if (d > 1f) continue;
                    // The outer shell (d > 0.7) loses cells whose hash is below 0.4.
                    if (d > 0.7f && Hash(x, z, y + 99) < 0.4f) continue;
                    // Grey shades from 0.45 to 0.70, with blue raised by 5%.
                    float g = 0.45f + 0.25f * Hash(x, y, z);
                    v.Set(x, y, z, Col(g, g, g * 1.05f, 1f));
                }
        return v;
    }

    // Scenevolumen: én farve pr. celle, indekseret (y*sz+z)*sx+x; alfa 0 = luft
    class Vol
    {
        public int sx, sy, sz;
        public Color32[] d;
        public Vol(int sx, int sy, int sz) { this.sx = sx; this.sy = sy; this.sz = sz; d = new Color32[sx * sy * sz]; }
        // Celler uden for volumenet ignoreres
        public void Set(int x, int y, int z, Color32 c)
        {
            if (x < 0 || y < 0 || z < 0 || x >= sx || y >= sy || z >= sz) return;
            d[(y * sz + z) * sx + x] = c;
        }
        public bool Has(int x, int y, int z)
            => x >= 0 && y >= 0 && z >= 0 && x < sx && y < sy && z < sz && d[(y * sz + z) * sx + x].a != 0;
    }

    // Vertex-farvet mesh for et scenevolumen, lokalt centreret (pivot i bunden-midt)
    Mesh VolMesh(Vol v, string name)
    {
        // Uses the fine voxelSize, so trees and rocks match fine ground blocks.
        V.Clear(); Cc.Clear(); I.Clear();
        float s = voxelSize;
        for (int y = 0; y < v.sy; y++)
            for (int z = 0; z < v.sz; z++)
                for (int x = 0; x < v.sx; x++)
                {
                    // The volume is indexed as (y·sz + z)·sx + x.
                    Color32 c = v.d[(y * v.sz + z) * v.sx + x];
                    // An alpha of 0 marks an empty cell.
                    if (c.a == 0) continue;
                    for (int axis = 0; axis < 3; axis++)
                        for (int sign = -1; sign <= 1; sign += 2)
                        {
                            int nx = x + (axis == 0 ? sign : 0), ny = y + (axis == 1 ? sign : 0),
                                nz = z + (axis == 2 ? sign : 0);
                            // A face is emitted only where v.Has reports nothing in front of it.
                            if (v.Has(nx, ny, nz)) continue;
                            AddFace(v, x, y, z, axis, sign, c, s);
                        }
                }
        // Keeps AO from AddFace but emits one quad per visible face.
        return MakeMesh(name);
    }

    // Greedy meshing: samme synlige flader som VolMesh, men naboflader med samme farve
    // slås sammen til store quads (uden AO)
    Mesh VolMeshGreedy(Vol v, string name)
    {
        // Emits merged quads with alpha 255, so it has no AO.
        V.Clear(); Cc.Clear(); I.Clear();
        float s = voxelSize;
        int sx = v.sx, sy = v.sy, sz = v.sz;
        int[] dims = { sx, sy, sz };
        var corner = new Vector3[4];
        var p = new float[3];
        for (int axis = 0; axis < 3; axis++)
        {
            // u and w are the two axes that span the slice.
            int u = (axis + 1) % 3, w = (axis + 2) % 3;
            int nu = dims[u], nw = dims[w];
            // The masks are reused for every slice and sign along this axis.
            int[] mask = new int[nu * nw];
            Color32[] maskC = new Color32[nu * nw];
            // Negative and positive faces along the axis are handled in separate passes.
            for (int sign = -1; sign <= 1; sign += 2)
                for (int slice = 0; slice < dims[axis]; slice++)
                {
                    // maske over skiven: farvekode for synlige flader, ellers -1
                    for (int j = 0; j < nw; j++)
                        for (int i = 0; i < nu; i++)
                        {
                            int mi = j * nu + i;
                            mask[mi] = -1;
                            // i runs along u and j along w.
                            int x = axis == 0 ? slice : u == 0 ? i : j;
                            int y = axis == 1 ? slice : u == 1 ? i : j;
                            int z = axis == 2 ? slice : u == 2 ? i : j;
                            if (!v.Has(x, y, z)) continue;
                            if (v.Has(x + (axis == 0 ? sign : 0), y + (axis == 1 ? sign : 0), z + (axis == 2 ? sign : 0))) continue;
                            Color32 c = v.d[(y * sz + z) * sx + x];
                            // Packs the 24-bit RGB into a non-negative code, leaving -1 free to
                            // mean "no face"; alpha is not part of the code.
                            mask[mi] = c.r << 16 | c.g << 8 | c.b;
                            maskC[mi] = c;
                        }
                    // slå ens farvede flader sammen: først i bredden, så i højden
                    for (int j = 0; j < nw; j++)
                        for (int i = 0; i < nu; i++)
                        {
                            int mi = j * nu + i;
                            int code = mask[mi];
                            if (code < 0) continue;
                            int width = 1;
                            while (i + width < nu && mask[j * nu + i + width] == code) width++;
                            int height = 1;
                            bool grow = true;
                            // Then adds whole rows along w only while every cell of the row
                            // matches.
                            while (j + height < nw && grow)
                            {
                                for (int t = 0; t < width; t++)
                                    if (mask[(j + height) * nu + i + t] != code) { grow = false; break; }
                                if (grow) height++;
                            }
                            // Clears the merged cells so they are not used again in a later quad.
                            for (int b = 0; b < height; b++)
                                for (int a = 0; a < width; a++)
                                    mask[(j + b) * nu + i + a] = -1;
                            // Corner order in (u, w) is (0,0), (width,0), (width,height),
                            // (0,height), as in AddFace.
                            for (int q = 0; q < 4; q++)
                            {
                                // Positive faces lie on the far plane of the slice.
                                p[axis] = slice + (sign > 0 ? 1 : 0);
                                p[u] = i + (q == 1 || q == 2 ? width : 0);
                                p[w] = j + (q >= 2 ? height : 0);
                                // Centred in x and z with y starting at 0; for example, sx = 10
                                // with s 0.5 spans -2.5 to 2.5.
                                corner[q] = new Vector3((p[0] - sx * 0.5f) * s, p[1] * s, (p[2] - sz * 0.5f) * s);
                            }
                            Q4(corner[0], corner[1], corner[2], corner[3], maskC[mi], 255, 255, 255, 255);
                        }
                }
        }
        return MakeMesh(name);
    }

    /// <summary>
    /// Looks up a cell from a three-element coordinate array.
    /// </summary>
    static bool HasA(Vol v, int[] p) => v.Has(p[0], p[1], p[2]);

    // Én voxelflade; AO pr. hjørne ud fra de tre naboklodser foran fladen
    static void AddFace(Vol v, int x, int y, int z, int axis, int sign, Color32 c, float vs)
    {
        // u and w span the face, and corner k sits at offsets (du, dw) along them.
        int u = (axis + 1) % 3, w = (axis + 2) % 3;
        var corners = new Vector3[4];
        var ao = new byte[4];
        for (int k = 0; k < 4; k++)
        {
            // k = 0 gives (0,0), k = 1 gives (1,0), k = 2 gives (1,1) and k = 3 gives (0,1).
            int du = k == 1 || k == 2 ? 1 : 0, dw = k >= 2 ? 1 : 0;
            // Coordinates are centred like VolMeshGreedy, with the pivot at the bottom middle.
            float[] p = { x - v.sx * 0.5f, y, z - v.sz * 0.5f };
            if (sign > 0) p[axis] += 1;
            p[u] += du; p[w] += dw;
            corners[k] = new Vector3(p[0] * vs, p[1] * vs, p[2] * vs);
            // front is the empty cell the face looks into; the AO neighbours are taken around it.
            int[] front = { x, y, z };
            front[axis] += sign;
            // du·2 - 1 turns 0 or 1 into -1 or +1; for example, corner 0 checks u-1, w-1 and the
            // diagonal (u-1, w-1).
            int[] side1 = (int[])front.Clone(); side1[u] += du * 2 - 1;
            int[] side2 = (int[])front.Clone(); side2[w] += dw * 2 - 1;
            int[] diag = (int[])side1.Clone(); diag[w] += dw * 2 - 1;
            ao[k] = AoA(HasA(v, side1), HasA(v, side2), HasA(v, diag));
        }
        // The per-corner AO goes into alpha through Q4.
        Q4(corners[0], corners[1], corners[2], corners[3], c, ao[0], ao[1], ao[2], ao[3]);
    }

    // Farvepalet ud fra r,g,b-tripler
    static Color[] P(params float[] rgb)
    {
        // The length is rounded down, so leftover values are ignored; for example, 7 floats give 2
        // colours.
        var pal = new Color[rgb.Length / 3];
        for (int i = 0; i < pal.Length; i++) pal[i] = new Color(rgb[i * 3], rgb[i * 3 + 1], rgb[i * 3 + 2]);
        return pal;
    }

    // Nøgle for 3-m-cellen, der indeholder (x, z)
    static long CellKey(float x, float z)
        => (long)Mathf.FloorToInt(x / 3f) << 32 ^ Mathf.FloorToInt(z / 3f);
    // Nøgle for 64-m-objektcellen (cx, cz)
    static long CellKey(int cx, int cz)
        => ((long)cx << 32) ^ (uint)cz;
}
