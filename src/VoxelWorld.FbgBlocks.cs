using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>
    /// Passes the red, green and blue channels of c to Col with v as the fourth argument, so the
    /// alpha of c is never used.
    /// </summary>
    private static Color32 C32(Color c, float v = 1f)
    {
        return Col(c.r, c.g, c.b, v);
    }

    /// <summary>
    /// Shoelace formula: positive for a counter-clockwise polygon in x/y, negative for clockwise, 0
    /// for an empty list; e.g. (0,0),(2,0),(2,2),(0,2) gives (0+4+4+0)*0.5 = 4.
    /// </summary>
    private static float SignedArea(List<Vector2> p)
    {
        float area = 0f;
        for (int i = 0; i < p.Count; i++)
        {
            Vector2 a = p[i];
            Vector2 b = p[(i + 1) % p.Count];
            area += a.x * b.y - b.x * a.y;
        }
        return area * 0.5f;
    }

    /// Flat roof over a counter-clockwise footprint, triangulated by ear clipping.
    private static void RoofCap(List<Vector2> poly, float y, Color32 col)
    {
        // idx holds the still-unclipped corners in polygon order; each clipped ear removes one
        // entry until three remain.
        var idx = new List<int>();
        for (int i = 0; i < poly.Count; i++) idx.Add(i);
        // guard caps the outer loop at 5000 passes, so degenerate input cannot loop forever.
        int guard = 0;
        while (idx.Count > 3 && guard++ < 5000)
        {
            bool clipped = false;
            for (int e = 0; e < idx.Count; e++)
            {
                int iPrev = idx[(e - 1 + idx.Count) % idx.Count];
                int iCur = idx[e];
                int iNext = idx[(e + 1) % idx.Count];
                Vector2 a = poly[iPrev];
                Vector2 b = poly[iCur];
                Vector2 c = poly[iNext];
                // Skips reflex or nearly collinear corners: for a counter-clockwise polygon, a
                // convex corner has a positive cross product of (b-a) and (c-a).
                if ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) <= 0.0001f) continue;
                bool inside = false;
                for (int m = 0; m < idx.Count && !inside; m++)
                {
                    int n = idx[m];
                    if (n == iPrev || n == iCur || n == iNext) continue;
                    Vector2 o = poly[n];
                    // A remaining corner lies inside or on the candidate triangle when all three
                    // edge cross products are non-negative; such a corner blocks the ear.
                    float e1 = (b.x - a.x) * (o.y - a.y) - (b.y - a.y) * (o.x - a.x);
                    float e2 = (c.x - b.x) * (o.y - b.y) - (c.y - b.y) * (o.x - b.x);
                    float e3 = (a.x - c.x) * (o.y - c.y) - (a.y - c.y) * (o.x - c.x);
                    inside = e1 >= 0f && e2 >= 0f && e3 >= 0f;
                }
                if (!inside)
                {
                    // Emits the ear as a, c, b, the reverse of footprint order, with the
                    // footprint's z taken from Vector2.y.
                    Tri(new Vector3(a.x, y, a.y), new Vector3(c.x, y, c.y), new Vector3(b.x, y, b.y), col);
                    idx.RemoveAt(e);
                    clipped = true;
                    break;
                }
            }
            // If a full pass finds no ear, clipping stops and the corners still in idx are left
            // without triangles.
            if (!clipped) break;
        }
        // A square footprint clips one ear on the first pass, leaving three corners that become
        // the second triangle here.
        if (idx.Count == 3)
        {
            Vector2 a = poly[idx[0]];
            Vector2 b = poly[idx[1]];
            Vector2 c = poly[idx[2]];
            Tri(new Vector3(a.x, y, a.y), new Vector3(c.x, y, c.y), new Vector3(b.x, y, b.y), col);
        }
    }

    /// <summary>
    /// start is read before the adds, so the three indices point at exactly the three entries
    /// appended here; V and Cc grow in step, one colour per added position.
    /// </summary>
    private static void Tri(Vector3 a, Vector3 b, Vector3 c, Color32 col)
    {
        int start = V.Count;
        V.Add(a);
        V.Add(b);
        V.Add(c);
        Cc.Add(col);
        Cc.Add(col);
        Cc.Add(col);
        I.Add(start);
        I.Add(start + 1);
        I.Add(start + 2);
    }

    /// <summary>
    /// Builds a vertical quad from y0 to y1 spanning distances u0..u1 along dir from A, pushed off
    /// units along n; positive off lifts trims and glass in front of the wall face drawn at off 0.
    /// </summary>
    private static void WallRect(Vector2 A, Vector2 dir, Vector2 n, float u0, float u1, float y0, float y1, float off, Color32 col)
    {
        Vector2 a = A + dir * u0 + n * off;
        Vector2 b = A + dir * u1 + n * off;
        Q(new Vector3(a.x, y0, a.y), new Vector3(a.x, y1, a.y), new Vector3(b.x, y1, b.y), new Vector3(b.x, y0, b.y), col);
    }

    /// Builds the house blocks from their encoded footprints and returns how many were built.
    private int BuildFbgBlocks(Transform parent)
    {
        // All meshes for this call are parented under one new FrederiksbergHuse object below
        // parent.
        Transform root = new GameObject("FrederiksbergHuse").transform;
        root.SetParent(parent, false);
        // Clearing first keeps leftover entries from earlier builds out of the first mesh.
        V.Clear();
        Cc.Clear();
        I.Clear();
        int built = 0;
        int part = 0;
        Color32 frameCol = Col(0.93f, 0.92f, 0.88f, 1f);
        Color32 glassCol = Col(0.16f, 0.22f, 0.3f, 1f);
        Color32 shopGlassCol = Col(0.12f, 0.15f, 0.19f, 1f);
        Color32 shopFrameCol = Col(0.25f, 0.25f, 0.27f, 1f);
        Color32 corniceCol = Col(0.92f, 0.9f, 0.85f, 1f);
        // flush turns everything gathered since the last flush into one mesh named FrbHuse plus a
        // running part number, then clears the lists; it does nothing while V is empty.
        Action flush = () =>
        {
            if (V.Count == 0) return;
            Spawn(MakeMesh("FrbHuse" + part), Vector3.zero, Quaternion.identity, root, "FrbHuse" + part, true);
            part++;
            V.Clear();
            Cc.Clear();
            I.Clear();
        };
        // Block indices listed in FrederiksbergHuse.Skip are never built.
        var skip = new HashSet<int>(FrederiksbergHuse.Skip);
        for (int j = 0; j < FrederiksbergBuildings.Blocks.Length; j++)
        {
            if (skip.Contains(j)) continue;
            string block = FrederiksbergBuildings.Blocks[j];
            // Header layout: char 0 kind, chars 1 to 3 single digits for floors, wall index and
            // roof index, char 4 is '1' for a shopfront; after the colon come space-separated
            // "dx,dz" pairs.
            int colon = block.IndexOf(':');
            char kind = block[0];
            int floors = block[1] - '0';
            int wallIdx = block[2] - '0';
            int roofIdx = block[3] - '0';
            bool shopfront = block[4] == '1';
            string[] coords = block.Substring(colon + 1).Split(' ');
            var pts = new List<Vector2>();
            int px = 0, pz = 0;
            // The first pair is absolute and later pairs are deltas, scaled by 0.5; "0,0 4,0 0,6"
            // gives (0,0), (2,0), (2,3). int.Parse throws on a malformed pair.
            for (int ci = 0; ci < coords.Length; ci++)
            {
                int comma = coords[ci].IndexOf(',');
                int dxCoord = int.Parse(coords[ci].Substring(0, comma));
                int dzCoord = int.Parse(coords[ci].Substring(comma + 1));
                if (ci == 0) { px = dxCoord; pz = dzCoord; }
                else { px += dxCoord; pz += dzCoord; }
                pts.Add(new Vector2(px * 0.5f, pz * 0.5f));
            }
            // Fewer than three corners cannot enclose an area, so the block is skipped without
            // counting.
            if (pts.Count < 3) continue;
            // Footprints are forced counter-clockwise, which RoofCap's ear test and the outward
            // normal (dir.y, -dir.x) below both rely on.
            if (SignedArea(pts) < 0f) pts.Reverse();

            // Walls start 1 below the lowest ground under any corner, so a block on a slope shows
            // no gap; floors start 0.4 above the highest corner.
            float groundMin = 1e9f, groundMax = -1e9f;
            foreach (Vector2 pt in pts)
            {
                float gy = GroundAt(pt.x, pt.y);
                groundMin = Mathf.Min(groundMin, gy);
                groundMax = Mathf.Max(groundMax, gy);
            }
            float baseY = groundMin - 1f;
            float floorY = groundMax + 0.4f;
            // Each floor is 3.1 tall plus a 0.2 parapet for kind 'v' or 0.6 otherwise; 3 floors
            // with highest ground at 10 give floorY 10.4 and top 10.4 + 9.3 + 0.6 = 20.3.
            float top = floorY + floors * 3.1f + (kind == 'v' ? 0.2f : 0.6f);
            // Kind 'v' wraps wallIdx modulo 4, while other kinds index FbWall directly, so their
            // wall digit must be within FbWall's length.
            Color wallCol = kind == 'v' ? FbVilla[wallIdx % 4]
                : kind == 'r' ? new Color(0.55f, 0.25f, 0.19f)
                : kind == 'p' ? new Color(0.86f, 0.8f, 0.66f)
                : FbWall[wallIdx];
            // Kind 'r' uses a fixed roof colour and every other kind indexes FbRoof with the roof
            // digit.
            Color32 roofCol = kind == 'r' ? Col(0.42f, 0.62f, 0.54f, 1f) : C32(FbRoof[roofIdx], 1f);

            for (int ei = 0; ei < pts.Count; ei++)
            {
                Vector2 p0 = pts[ei];
                Vector2 p1 = pts[(ei + 1) % pts.Count];
                float len = Vector2.Distance(p0, p1);
                // Edges shorter than 0.05 get no wall, which also avoids dividing by a near-zero
                // length.
                if (len < 0.05f) continue;
                Vector2 dir = (p1 - p0) / len;
                // For a counter-clockwise footprint this right-hand perpendicular points out of
                // the block.
                Vector2 nrm = new Vector2(dir.y, -dir.x);
                Vector2 mid = (p0 + p1) * 0.5f;
                bool facesRoad = false;
                // An edge faces the road only when Road reports a hit within 70 units of the edge
                // midpoint and the outward normal leans toward the course point at roadT with a
                // dot product above 0.25.
                if (Road(mid.x, mid.y, out float roadDist, out float roadT) && roadDist < 70f)
                {
                    Vector3 roadPos = course.GetPosition(roadT);
                    Vector2 toRoad = new Vector2(roadPos.x - mid.x, roadPos.z - mid.y).normalized;
                    facesRoad = Vector2.Dot(nrm, toRoad) > 0.25f;
                }
                // Only kind 'c' splits an edge into bays of about 14: a 30-long edge gives
                // RoundToInt(2.14) = 2 bays of 15; every other kind keeps one bay.
                int bays = kind == 'c' ? Mathf.Max(1, Mathf.RoundToInt(len / 14f)) : 1;
                float bayLen = len / bays;
                for (int bay = 0; bay < bays; bay++)
                {
                    float s0 = bay * bayLen;
                    float s1 = s0 + bayLen;
                    // hv is a per-block, per-edge, per-bay number from Hash; for kind 'c', bays
                    // where hv % 3 is not 0 pick another FbWall colour offset by hv, so
                    // neighbouring bays differ.
                    int hv = (int)(Hash(j, ei * 7 + bay, 21) * 1000f);
                    Color bayCol = kind == 'c' && hv % 3 != 0 ? FbWall[(wallIdx + hv) % FbWall.Length] : wallCol;
                    // Shade varies per bay through Hash and is passed with the colour to C32.
                    float shade = 0.94f + 0.08f * Hash(j, ei, bay);
                    WallRect(p0, dir, nrm, s0, s1, baseY, top, 0f, C32(bayCol, shade));
                    // Every kind except 'v' gets a 0.35-tall cornice strip slightly in front of
                    // the wall top.
                    if (kind != 'v')
                        WallRect(p0, dir, nrm, s0, s1, top - 0.35f, top, 0.04f, corniceCol);
                    // Windows go only on road-facing bays at least 2.4 long.
                    if (facesRoad && bayLen >= 2.4f)
                    {
                        // Columns are about 2.8 apart after a 0.8 margin: a 15-long bay gives
                        // floor(14.2 / 2.8) = 5 columns, each 3 wide, centred in its column.
                        int cols = Mathf.Max(1, Mathf.FloorToInt((bayLen - 0.8f) / 2.8f));
                        float colW = bayLen / cols;
                        for (int fl = 0; fl < floors; fl++)
                        {
                            float fy = floorY + fl * 3.1f;
                            bool shop = shopfront && fl == 0;
                            for (int wc = 0; wc < cols; wc++)
                            {
                                float centre = s0 + (wc + 0.5f) * colW;
                                if (shop)
                                {
                                    // On a shopfront ground floor, each pane is up to 1.3
                                    // half-wide; the frame is 0.1 wider and sits at offset 0.03,
                                    // behind the glass at 0.05, so it shows as a border.
                                    float half = Mathf.Min(1.3f, colW * 0.45f);
                                    WallRect(p0, dir, nrm, centre - half - 0.1f, centre + half + 0.1f, fy + 0.25f, fy + 2.85f, 0.03f, shopFrameCol);
                                    WallRect(p0, dir, nrm, centre - half, centre + half, fy + 0.35f, fy + 2.75f, 0.05f, shopGlassCol);
                                }
                                else
                                {
                                    // Upper-floor windows are 1.1 or 1.2 wide and span 0.9 to 2.5
                                    // above the floor line, framed the same way.
                                    float half = kind == 'v' ? 0.55f : 0.6f;
                                    WallRect(p0, dir, nrm, centre - half - 0.1f, centre + half + 0.1f, fy + 0.8f, fy + 2.6f, 0.03f, kind == 'r' ? Col(0.86f, 0.84f, 0.78f, 1f) : frameCol);
                                    WallRect(p0, dir, nrm, centre - half, centre + half, fy + 0.9f, fy + 2.5f, 0.05f, glassCol);
                                }
                            }
                        }
                        // Kind 'v' always has one bay, so the door goes at the middle of each
                        // road-facing edge longer than 6.
                        if (kind == 'v' && bay == 0 && len > 6f)
                        {
                            float doorAt = len * 0.5f;
                            WallRect(p0, dir, nrm, doorAt - 0.55f, doorAt + 0.55f, floorY, floorY + 2.2f, 0.05f, Col(0.3f, 0.22f, 0.16f, 1f));
                        }
                    }
                }
            }

            bool gabled = false;
            if (kind == 'v')
            {
                // For villas, each edge direction is tried as the axis of a bounding rectangle,
                // keeping the smallest one and its extents along edge (U) and perpendicular (V).
                float bestArea = 1e9f;
                Vector2 bestDir = Vector2.right;
                float minU = 0f, maxU = 0f, minV = 0f, maxV = 0f;
                for (int ei = 0; ei < pts.Count; ei++)
                {
                    Vector2 edge = pts[(ei + 1) % pts.Count] - pts[ei];
                    if (edge.sqrMagnitude < 0.01f) continue;
                    edge.Normalize();
                    Vector2 perp = new Vector2(-edge.y, edge.x);
                    float lu = 1e9f, hu = -1e9f, lv = 1e9f, hvv = -1e9f;
                    foreach (Vector2 pt in pts)
                    {
                        float pu = Vector2.Dot(pt, edge);
                        float pv = Vector2.Dot(pt, perp);
                        lu = Mathf.Min(lu, pu);
                        hu = Mathf.Max(hu, pu);
                        lv = Mathf.Min(lv, pv);
                        hvv = Mathf.Max(hvv, pv);
                    }
                    float area = (hu - lu) * (hvv - lv);
                    if (area < bestArea)
                    {
                        bestArea = area;
                        bestDir = edge;
                        minU = lu;
                        maxU = hu;
                        minV = lv;
                        maxV = hvv;
                    }
                }
                // A gabled roof is used only when the footprint fills more than 80% of that
                // rectangle; otherwise the block gets a flat cap.
                if (Mathf.Abs(SignedArea(pts)) / Mathf.Max(1f, bestArea) > 0.8f)
                {
                    gabled = true;
                    Vector2 axisU = bestDir;
                    Vector2 axisV = new Vector2(-axisU.y, axisU.x);
                    // This keeps the ridge along the longer side: the axes turn by 90 degrees and
                    // the V range is negated and swapped to match, e.g. V range 2..5 under the old
                    // U becomes -5..-2.
                    if (maxU - minU < maxV - minV)
                    {
                        Vector2 oldU = axisU;
                        axisU = axisV;
                        axisV = -oldU;
                        float oldMinU = minU;
                        float oldMaxU = maxU;
                        minU = minV;
                        maxU = maxV;
                        minV = -oldMaxU;
                        maxV = -oldMinU;
                    }
                    // Eaves overhang the rectangle by 0.35 on all sides.
                    float eaveU0 = minU - 0.35f;
                    float eaveU1 = maxU + 0.35f;
                    float eaveV0 = minV - 0.35f;
                    float eaveV1 = maxV + 0.35f;
                    float ridgeV = 0.5f * (minV + maxV);
                    // Rise is 0.42 of the depth, capped at 4.5: a 10-deep villa gets 4.2, anything
                    // deeper than about 10.7 gets 4.5.
                    float rise = Mathf.Min(4.5f, 0.42f * (maxV - minV));
                    // P maps rectangle coordinates (along U, across V, height) back to world x, y,
                    // z.
                    Func<float, float, float, Vector3> P = (along, across, height) =>
                    {
                        Vector2 flat = axisU * along + axisV * across;
                        return new Vector3(flat.x, height, flat.y);
                    };
                    Color32 tileCol = roofIdx == 0 ? Col(0.22f, 0.22f, 0.24f, 1f) : Col(0.62f, 0.28f, 0.2f, 1f);
                    float eaveY = top - 0.15f;
                    // Each slope is emitted twice with opposite winding, so both its faces are
                    // drawn; the gabled path takes its tile colour from roofIdx alone, 0 or
                    // non-zero.
                    Q(P(eaveU0, eaveV0, eaveY), P(eaveU0, ridgeV, eaveY + rise), P(eaveU1, ridgeV, eaveY + rise), P(eaveU1, eaveV0, eaveY), tileCol);
                    Q(P(eaveU1, eaveV0, eaveY), P(eaveU1, ridgeV, eaveY + rise), P(eaveU0, ridgeV, eaveY + rise), P(eaveU0, eaveV0, eaveY), tileCol);
                    Q(P(eaveU1, eaveV1, eaveY), P(eaveU1, ridgeV, eaveY + rise), P(eaveU0, ridgeV, eaveY + rise), P(eaveU0, eaveV1, eaveY), tileCol);
                    Q(P(eaveU0, eaveV1, eaveY), P(eaveU0, ridgeV, eaveY + rise), P(eaveU1, ridgeV, eaveY + rise), P(eaveU1, eaveV1, eaveY), tileCol);
                    Color32 gableCol = C32(wallCol, 0.96f);
                    // At both rectangle ends, a triangle from the wall top up to the ridge closes
                    // the gable, again in both windings, in the wall colour shaded by 0.96.
                    foreach (float gu in new float[] { minU, maxU })
                    {
                        Tri(P(gu, minV, top), P(gu, ridgeV, eaveY + rise), P(gu, maxV, top), gableCol);
                        Tri(P(gu, maxV, top), P(gu, ridgeV, eaveY + rise), P(gu, minV, top), gableCol);
                    }
                }
            }
            if (!gabled)
                RoofCap(pts, top, roofCol);
            built++;
            // The size check runs only between blocks, so one mesh can pass 60000 entries by up to
            // one block's worth before it is flushed.
            if (V.Count > 60000)
                flush();
        }
        // The last flush emits whatever remains; the count returned excludes skipped blocks and
        // footprints with fewer than three points.
        flush();
        return built;
    }

    /// <summary>
    /// Fills an 18 x 94 x 18 grid from the bottom up: a braced lattice shaft to y 59, a deck, a
    /// glazed cab, a smaller upper room, a stepped cap, a mast and a tip voxel at y 92.
    /// </summary>
    private static Vol ZooTowerVol()
    {
        var vol = new Vol(18, 94, 18);
        Color32 steel = Col(0.22f, 0.26f, 0.25f, 1f);
        Color32 concrete = Col(0.55f, 0.55f, 0.54f, 1f);
        Color32 glass = Col(0.22f, 0.3f, 0.36f, 1f);
        Color32 dark = Col(0.15f, 0.17f, 0.17f, 1f);
        // The shaft tapers: the inset grows from 3 at y 0 to 5 near y 60, since RoundToInt(2 * 59
        // / 60) is 2.
        Func<int, int> inset = level => 3 + Mathf.RoundToInt(2f * level / 60f);
        for (int y = 0; y < 60; y++)
        {
            int lo = inset(y);
            int hi = 17 - inset(y);
            // Each of the four corner legs is a 2 x 2 column at the corners of the lo..hi square.
            foreach (int cx in new int[] { lo, hi - 1 })
                foreach (int cz in new int[] { lo, hi - 1 })
                    for (int ox = 0; ox < 2; ox++)
                        for (int oz = 0; oz < 2; oz++)
                            vol.Set(cx + ox, y, cz + oz, steel);
            // Every sixth level is a full ring; in between, brace voxels follow two mirrored
            // diagonals across each face; with lo 3, hi 14 and phase 3, s runs from 7 to 10.
            int phase = y % 6;
            for (int s = lo; s <= hi; s++)
            {
                bool ring = phase == 0;
                bool brace = Mathf.Abs((s - lo) * 6 - phase * (hi - lo)) < hi - lo
                          || Mathf.Abs((hi - s) * 6 - phase * (hi - lo)) < hi - lo;
                if (ring || brace)
                {
                    vol.Set(s, y, lo, steel);
                    vol.Set(s, y, hi, steel);
                    vol.Set(lo, y, s, steel);
                    vol.Set(hi, y, s, steel);
                }
            }
            // Two diagonal voxels at the centre form a core through the whole shaft.
            vol.Set(8, y, 8, steel);
            vol.Set(9, y, 9, steel);
        }
        // Deck slab: concrete at y 60 with steel underneath at y 61, both covering x and z 1..16.
        for (int x = 1; x < 17; x++)
            for (int z = 1; z < 17; z++)
            {
                vol.Set(x, 60, z, concrete);
                vol.Set(x, 61, z, steel);
            }
        // Railing: a top rail on the deck edge at y 63 over posts every third voxel at y 62.
        for (int x = 1; x < 17; x++)
            for (int z = 1; z < 17; z++)
                if (x == 1 || z == 1 || x == 16 || z == 16)
                    vol.Set(x, 63, z, dark);
        for (int k = 1; k < 17; k += 3)
        {
            vol.Set(k, 62, 1, dark);
            vol.Set(k, 62, 16, dark);
            vol.Set(1, 62, k, dark);
            vol.Set(16, 62, k, dark);
        }
        // Cab walls from y 62 to 69 on the 4..13 square, with steel mullions every third voxel and
        // steel rows at the bottom and top, glass elsewhere.
        for (int y = 62; y < 70; y++)
            for (int x = 4; x < 14; x++)
                for (int z = 4; z < 14; z++)
                {
                    bool edgeX = x == 4 || x == 13;
                    bool edgeZ = z == 4 || z == 13;
                    if (!(edgeX || edgeZ)) continue;
                    bool mullion = ((x - 4) % 3 == 0 && edgeZ) || ((z - 4) % 3 == 0 && edgeX);
                    vol.Set(x, y, z, mullion || y == 62 || y == 69 ? steel : glass);
                }
        for (int x = 3; x < 15; x++)
            for (int z = 3; z < 15; z++)
                vol.Set(x, 70, z, steel);
        // The upper room's walls mix steel and glass in a diagonal pattern chosen by (x + z + y) %
        // 3.
        for (int y = 71; y < 77; y++)
            for (int x = 6; x < 12; x++)
                for (int z = 6; z < 12; z++)
                {
                    if (x != 6 && x != 11 && z != 6 && z != 11) continue;
                    vol.Set(x, y, z, (x + z + y) % 3 == 0 ? steel : glass);
                }
        // Each step of the cap shrinks by one voxel per side, from an 8 x 8 slab at y 77 to 2 x 2
        // at y 82.
        for (int step = 0; step < 6; step++)
            for (int x = 5 + step; x < 13 - step; x++)
                for (int z = 5 + step; z < 13 - step; z++)
                    vol.Set(x, 77 + step, z, steel);
        // The mast starts at y 81 inside the cap and ends at y 91, below the tip voxel.
        for (int y = 81; y < 92; y++)
            vol.Set(8, y, 8, dark);
        vol.Set(8, 92, 8, Col(0.85f, 0.72f, 0.3f, 1f));
        return vol;
    }

    /// <summary>
    /// Fills a 100 x 16 x 50 grid with a low wooden building under a larger flat canopy, with posts
    /// and a sign panel along the front.
    /// </summary>
    private static Vol ZooEntranceVol()
    {
        var vol = new Vol(100, 16, 50);
        Color32 woodDark = Col(0.34f, 0.27f, 0.2f, 1f);
        Color32 woodLight = Col(0.42f, 0.33f, 0.24f, 1f);
        Color32 glass = Col(0.2f, 0.28f, 0.34f, 1f);
        Color32 white = Col(0.95f, 0.95f, 0.93f, 1f);
        Color32 sign = Col(0.2f, 0.55f, 0.25f, 1f);
        for (int x = 2; x < 98; x++)
            for (int z = 10; z < 48; z++)
                for (int y = 0; y < 10; y++)
                {
                    // Voxels with x in 45..55 and z below 30 are left empty, cutting an open notch
                    // into the front; walls at x 44 and 56 line its sides.
                    if (x > 44 && x < 56 && z < 30) continue;
                    // Only the outline of the ground plan becomes wall, from y 0 to 9.
                    if (z == 10 || x == 2 || x == 97 || z == 47 || ((x == 44 || x == 56) && z < 30))
                    {
                        // The z 10 front is glass between y 1 and 8 except at every sixth x, which
                        // stays wood; other wall voxels alternate two wood tones by (x + z)
                        // parity.
                        Color32 col = z == 10 && y > 0 && y < 9 && x % 6 != 0 ? glass : (x + z) % 2 == 0 ? woodDark : woodLight;
                        vol.Set(x, y, z, col);
                    }
                }
        // The canopy slab at y 12 covers x 0..99 and z 2..49, with a one-voxel fascia at y 11
        // along its front and side edges.
        for (int x = 0; x < 100; x++)
            for (int z = 2; z < 50; z++)
            {
                vol.Set(x, 12, z, white);
                if (z == 2 || x == 0 || x == 99)
                    vol.Set(x, 11, z, white);
            }
        // Posts every 12 voxels from x 4 stand at z 3 and run from y 0 to 10, up to the canopy.
        for (int x = 4; x < 100; x += 12)
            for (int y = 0; y < 11; y++)
                vol.Set(x, y, 3, white);
        // The sign panel sits on the canopy front at z 3, x 8..21, y 13..15.
        for (int x = 8; x < 22; x++)
            for (int y = 13; y < 16; y++)
                vol.Set(x, y, 3, sign);
        return vol;
    }

    /// <summary>
    /// Fills a 20 x 122 x 20 grid: a hollow brick shaft, a clock face on each side, a gallery rim,
    /// a stepped copper roof and a spire with a tip voxel at y 121.
    /// </summary>
    private static Vol RaadhusTowerVol()
    {
        var vol = new Vol(20, 122, 20);
        Color32 stone = Col(0.86f, 0.84f, 0.78f, 1f);
        Color32 glass = Col(0.18f, 0.22f, 0.28f, 1f);
        Color32 copper = Col(0.42f, 0.64f, 0.56f, 1f);
        for (int y = 0; y < 104; y++)
            for (int x = 1; x < 19; x++)
                for (int z = 1; z < 19; z++)
                {
                    bool sideX = x == 1 || x == 18;
                    if (!(sideX || z == 1 || z == 18)) continue;
                    int along = sideX ? z : x;
                    // Windows use four vertical columns per face and five of every eight levels
                    // between y 5 and 91: y % 8 < 5 makes y 8 to 12 glass and y 13 to 15 brick.
                    bool glazed = y > 4 && y < 92
                        && (along == 5 || along == 9 || along == 10 || along == 14)
                        && y % 8 < 5;
                    // Brick voxels vary through Hash in the fourth argument of Col.
                    vol.Set(x, y, z, glazed ? glass : Col(0.55f, 0.25f, 0.19f, 0.92f + 0.12f * Hash(x * 3 + z, y, 31)));
                }
        // Each clock face is a disc of radius square root of 20 around (9.5, 96.5) on the outer
        // layer at 0 or 19, one voxel outside the shaft walls.
        for (int y = 92; y < 102; y++)
            for (int k = 5; k < 15; k++)
            {
                float cx = k - 9.5f;
                float cy = y - 96.5f;
                if (cx * cx + cy * cy > 20f) continue;
                // Two thin lines from the disc centre, one upward and one toward rising k, are
                // drawn dark as clock hands.
                Color32 col = (Mathf.Abs(cx) < 0.6f && cy > 0f) || (Mathf.Abs(cy) < 0.6f && cx > 0f) ? Col(0.1f, 0.1f, 0.1f, 1f) : stone;
                vol.Set(k, y, 0, col);
                vol.Set(k, y, 19, col);
                vol.Set(0, y, k, col);
                vol.Set(19, y, k, col);
            }
        // The gallery rim at y 103 runs around the outer layer.
        for (int x = 0; x < 20; x++)
            for (int z = 0; z < 20; z++)
                if (x == 0 || z == 0 || x == 19 || z == 19)
                    vol.Set(x, 103, z, stone);
        // Each copper step shrinks by one voxel per side, from 20 x 20 at y 104 to 2 x 2 at y 113.
        for (int step = 0; step < 10; step++)
            for (int x = step; x < 20 - step; x++)
                for (int z = step; z < 20 - step; z++)
                    vol.Set(x, 104 + step, z, copper);
        // The spire pairs two diagonal voxels from y 114 to 120.
        for (int y = 114; y < 121; y++)
        {
            vol.Set(9, y, 9, copper);
            vol.Set(10, y, 10, copper);
        }
        vol.Set(9, 121, 9, Col(0.85f, 0.72f, 0.3f, 1f));
        return vol;
    }

    /// <summary>
    /// Fills a 60 x 92 x 60 grid with an octagonal church around the voxel centre (34, 26): walls,
    /// a cornice, a stepped roof, a lantern, a cross and two gabled porches, each stage overwriting
    /// what lies in its voxels.
    /// </summary>
    private static Vol KirkeVol()
    {
        var v = new Vol(60, 92, 60);
        Color32 white = Col(0.95f, 0.94f, 0.9f, 1f);
        Color32 glass = Col(0.34f, 0.4f, 0.47f, 1f);
        Color32 slate = Col(0.21f, 0.22f, 0.25f, 1f);
        Color32 door = Col(0.3f, 0.22f, 0.16f, 1f);
        Color32 gold = Col(0.86f, 0.72f, 0.32f, 1f);
        // Octagonal distance: the larger of the Chebyshev distance and the diagonal projection, so
        // dist <= r is a regular octagon with apothem r; (10,10) gives max(10, 14.14) = 14.14.
        Func<float, float, float> octDist = (ox, oz) =>
            Mathf.Max(Mathf.Max(Mathf.Abs(ox), Mathf.Abs(oz)), (Mathf.Abs(ox) + Mathf.Abs(oz)) * 0.7071f);
        for (int x = 0; x < 60; x++)
            for (int z = 0; z < 60; z++)
            {
                // Sampling at voxel centres keeps the shape centred on x 34 and z 26.
                float gx = x + 0.5f - 34f;
                float gz = z + 0.5f - 26f;
                float dist = octDist(gx, gz);
                // ang is the position within the point's 45-degree sector, shifted so 0 and 45
                // fall on the octagon corners and 22.5 on the middle of a face.
                float ang = Mathf.Repeat(Mathf.Atan2(gz, gx) * Mathf.Rad2Deg + 22.5f, 45f);
                // Points with dist up to 19.7 get only a two-voxel floor; the shell from 19.7 to
                // 21 becomes wall from y 0 to 19.
                if (dist <= 21f)
                {
                    bool isWall = dist > 19.7f;
                    for (int y = 0; y < 20; y++)
                    {
                        if (!isWall)
                        {
                            if (y < 2) v.Set(x, y, z, Col(0.5f, 0.5f, 0.5f, 1f));
                            continue;
                        }
                        Color32 col;
                        // Corners within 3.2 degrees become pilasters, and each face gets a window
                        // from 15.5 to 29.5 degrees, y 4 to 16.
                        bool pilaster = ang < 3.2f || ang > 41.8f;
                        bool inWindow = y >= 4 && y <= 16 && ang > 15.5f && ang < 29.5f;
                        // From y 15 up, the window narrows to 17.5..27.5 degrees, giving it a
                        // shouldered top.
                        bool aboveWindow = y >= 15 && (ang < 17.5f || ang > 27.5f);
                        // Inside a window, frame voxels at the side edges, sill, head, centre
                        // mullion and transom at y 11 surround glass; on the gz > 3 side, Hash
                        // picks a patchy second colour.
                        if (y < 2)
                            col = Col(0.55f, 0.52f, 0.5f, 1f);
                        else if (pilaster)
                            col = white;
                        else if (inWindow && !aboveWindow)
                            col = ang < 17f || ang > 28f || y == 4 || y == 16 || Mathf.Abs(ang - 22.5f) < 0.8f || y == 11 ? white : glass;
                        else if (gz > 3f && Hash(x, y, z) < 0.75f)
                            col = Col(0.24f + 0.08f * Hash(z, x, y), 0.4f + 0.1f * Hash(y, z, x), 0.17f, 1f);
                        else
                            col = Col(0.88f, 0.67f, 0.57f, 0.94f + 0.08f * Hash(x * 3 + z, y, 7));
                        v.Set(x, y, z, col);
                    }
                }
                // The cornice at y 20 and 21 sticks out past the wall to dist 22.2.
                if (dist <= 22.2f && dist > 19.7f)
                {
                    v.Set(x, 20, z, white);
                    v.Set(x, 21, z, white);
                }
                // Roof: 27 rings from y 22, each 2.3 thick, shrinking by 18.5/27 per level, from
                // radius 21.8 at r 0 to about 4 at r 26.
                for (int r = 0; r < 27; r++)
                {
                    float rad = 21.8f - r * 18.5f / 27f;
                    if (dist <= rad && dist > rad - 2.3f)
                        v.Set(x, 22 + r, z, Col(0.21f, 0.22f, 0.25f, 0.9f + 0.15f * Hash(x, z, r)));
                }
                // A solid disc of radius 4.2 at y 49 and 50 closes the roof top and carries the
                // lantern.
                if (dist <= 4.2f)
                {
                    v.Set(x, 49, z, white);
                    v.Set(x, 50, z, white);
                }
                if (dist <= 3.4f && dist > 2.2f)
                {
                    for (int y = 51; y < 60; y++)
                    {
                        // Lantern openings run from y 53 to 58 across 9..36 degrees of each face,
                        // narrowed on the top row to 14..31 degrees.
                        bool opening = y >= 53 && y <= 58 && ang > 9f && ang < 36f && (y != 58 || (ang >= 14f && ang <= 31f));
                        v.Set(x, y, z, opening ? Col(0.12f, 0.12f, 0.14f, 1f) : white);
                    }
                }
                if (dist <= 4f)
                    v.Set(x, 60, z, white);
                // The slate cap steps in by 0.8 per level, from radius 3.2 at y 61 to 0.8 at y 64.
                for (int r = 0; r < 4; r++)
                    if (dist <= 3.2f - r * 0.8f)
                        v.Set(x, 61 + r, z, slate);
            }
        // A slate column from y 65 to 81 with four arms at y 70, then gold from y 82 to 87 with
        // arms at y 86, forming a cross.
        for (int y = 65; y < 82; y++)
            v.Set(34, y, 26, slate);
        v.Set(33, 70, 26, slate);
        v.Set(35, 70, 26, slate);
        v.Set(34, 70, 25, slate);
        v.Set(34, 70, 27, slate);
        v.Set(34, 82, 26, gold);
        v.Set(34, 83, 26, gold);
        for (int y = 84; y < 88; y++)
            v.Set(34, y, 26, gold);
        v.Set(33, 86, 26, gold);
        v.Set(35, 86, 26, gold);
        // porch builds a 12-long, 15-wide annex: with west true it runs along x from 3 to 14 at z
        // 19..33; otherwise along z from 57 down to 46 at x 27..41.
        Action<bool> porch = west =>
        {
            int length = 12;
            int halfWidth = 7;
            int wallH = 12;
            for (int i = 0; i < length; i++)
            {
                for (int k = -halfWidth; k <= halfWidth; k++)
                {
                    int px = west ? 15 - length + i : 34 + k;
                    int pz = west ? 26 + k : 45 + length - i;
                    // i 0 is the outer end wall; only that wall and the two sides at |k| = 7 get
                    // wall voxels up to height 11.
                    bool isEnd = i == 0;
                    bool isSide = Mathf.Abs(k) == halfWidth;
                    for (int h = 0; h < wallH; h++)
                    {
                        if (!(isEnd || isSide)) continue;
                        bool corner = (isSide && i <= 1) || (isEnd && Mathf.Abs(k) >= halfWidth - 1);
                        // The doorway is 5 wide and 7 high, and its centre 3 voxels reach one
                        // voxel higher.
                        bool doorway = isEnd && Mathf.Abs(k) <= 2 && (h < 7 || (h == 7 && Mathf.Abs(k) <= 1));
                        v.Set(px, h, pz, doorway ? door : corner || h == wallH - 1 ? white : Col(0.88f, 0.62f, 0.54f, 0.94f + 0.08f * Hash(px, h, pz)));
                    }
                    // Roof rows fall off with |k|, 8 at the centre line down to 1 at the sides,
                    // forming a ridge along the porch.
                    int roofRows = halfWidth + 1 - Mathf.Abs(k);
                    for (int r = 0; r < roofRows; r++)
                        v.Set(px, wallH + r, pz, isEnd && r == roofRows - 1 ? white : slate);
                    // The end wall fills its gable up to the roof: the bottom row and the sloping
                    // edge are white, the inside takes the wall colour.
                    if (isEnd)
                    {
                        for (int r = 0; r < roofRows - 1; r++)
                            if (Mathf.Abs(k) < halfWidth)
                                v.Set(px, wallH + r, pz, r == 0 || Mathf.Abs(k) + r >= halfWidth - 1 ? white : Col(0.88f, 0.62f, 0.54f, 1f));
                    }
                }
            }
        };
        // Porches are drawn after the octagon, so any voxels they share take the porch's values.
        porch(true);
        porch(false);
        return v;
    }
}
