/*
 * Builds one town square under the given parent, and only when course.Kbh is set. Ground polygons
 * given as east/north coordinate lists are filled cell by cell, parking stripes are laid over the
 * lot, and the result is spawned as one mesh. A second batch of boxes and rings (planter, statues,
 * benches, cabinet, fence, digger, stacks) is spawned as another. Finally a single tree mesh is
 * built and placed many times. The local lambdas VOX, Pl, InPoly and FillPaved serve every step,
 * and each batch starts after the three Clear calls.
 */
using System;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    void BuildToftegaardsPlads(Transform parent)
    {
        // ---- Toftegårds Plads: paved areas, parking stripes, hedges, a round
        //      planter with statues, benches, a cabinet, a fence, a small
        //      yellow digger, stacked material blocks and trees.
        //      Deterministic (fixed seed) -- the same scene should read the
        //      same on every rebuild.
        if (!course.Kbh) return;
        System.Random rnd = new System.Random(4712);

        // ---------------- palette ----------------
        Color32 YARD       = Col(0.740f, 0.680f, 0.560f);
        Color32 YARD2      = Col(0.500f, 0.420f, 0.320f);
        Color32 KERB2      = Col(0.580f, 0.500f, 0.380f);
        Color32 TARMAC     = Col(0.400f, 0.400f, 0.420f);
        Color32 SLAB       = Col(0.700f, 0.690f, 0.660f);
        Color32 PLANTING   = Col(0.300f, 0.480f, 0.620f);
        Color32 STATUE     = Col(0.220f, 0.260f, 0.220f);
        Color32 BENCH      = Col(0.500f, 0.360f, 0.220f);
        Color32 BENCH_LEG  = Col(0.160f, 0.170f, 0.180f);
        Color32 DIGGER     = Col(0.920f, 0.720f, 0.120f);
        Color32 IRON       = Col(0.120f, 0.120f, 0.130f);
        Color32 CABINET    = Col(0.240f, 0.360f, 0.260f);
        Color32 CHALK      = Col(0.920f, 0.920f, 0.900f);

        // ---- an open box: footprint centred on p, half length a along u,
        // half width w across it, height h; four sides and a top.
        System.Action<Vector3, Vector3, float, float, float, Color32> VOX = (p, u, a, w, h, col) =>
        {
            // side is u turned a quarter turn about the vertical, so u=(1,0,0) gives side=(0,0,1);
            // only u.x and u.z feed it, and a non-unit u scales the footprint, so every caller
            // here passes a unit vector such as (0.8,0,0.6).
            Vector3 side = new Vector3(-u.z, 0, u.x);
            Vector3 up = Vector3.up * h;
            Vector3 b0 = p - u * a - side * w;
            Vector3 b1 = p + u * a - side * w;
            Vector3 b2 = p + u * a + side * w;
            Vector3 b3 = p - u * a + side * w;
            // Four walls and a lid, each with its outward normal; no bottom face is emitted, so
            // the box is open underneath.
            QN(b0, b1, b1 + up, b0 + up, -side, col);
            QN(b1, b2, b2 + up, b1 + up, u, col);
            QN(b2, b3, b3 + up, b2 + up, side, col);
            QN(b3, b0, b0 + up, b3 + up, -u, col);
            QN(b0 + up, b1 + up, b2 + up, b3 + up, Vector3.up, col);
        };

        // ---- flat list of east/north pairs -> polygon points.
        System.Func<float[], Vector2[]> Pl = a =>
        {
            // Integer division drops an unpaired trailing value, so an odd-length list yields one
            // point fewer than half its length rounded up.
            Vector2[] pts = new Vector2[a.Length / 2];
            for (int k = 0; k < pts.Length; k++) pts[k] = new Vector2(a[2 * k], a[2 * k + 1]);
            return pts;
        };

        // ---- even-odd point-in-polygon test.
        System.Func<Vector2[], float, float, bool> InPoly = (P, x, z) =>
        {
            bool inside = false;
            // i1 trails i0 so the closing edge from the last point back to the first is tested
            // too; the strict y comparisons skip horizontal edges, which keeps the division away
            // from zero, and an empty polygon returns false.
            for (int i0 = 0, i1 = P.Length - 1; i0 < P.Length; i1 = i0++)
                if ((P[i0].y > z) != (P[i1].y > z) && x < (P[i1].x - P[i0].x) * (z - P[i0].y) / (P[i1].y - P[i0].y) + P[i0].x)
                    inside = !inside;
            return inside;
        };

        // ---- pour a flat polygon (east-north metres) into the ground as
        // one-metre cells lifted slightly above the terrain.
        System.Action<Vector2[], Color32, Color32, float> FillPaved = (P, c0, c1, lift) =>
        {
            // An empty polygon leaves these at their sentinels, so Floor(1e9) is never below -1e9
            // and no cell is drawn.
            float x0 = 1e9f, x1 = -1e9f, z0 = 1e9f, z1 = -1e9f;
            foreach (var v in P) { x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x); z0 = Mathf.Min(z0, v.y); z1 = Mathf.Max(z1, v.y); }
            // Cells run from the floor of the minimum to below the maximum; x from -517.3 to
            // -515.5 tries gx = -518, -517 and -516.
            for (float gx = Mathf.Floor(x0); gx < x1; gx++)
                for (float gz = Mathf.Floor(z0); gz < z1; gz++)
                {
                    // Each cell is tested only at its centre, so a cell counts as paved when its
                    // middle lies inside the polygon and course.LandArmPaved is false there.
                    if (!InPoly(P, gx + 0.5f, gz + 0.5f) || course.LandArmPaved(gx + 0.5f, gz + 0.5f)) continue;
                    float hh = GroundAt(gx + 0.5f, gz + 0.5f) + lift;
                    // Hash on the integer cell and the constant 91 picks c0 or c1 per cell, so the
                    // two-tone pattern is fixed for a given cell and never changes between
                    // rebuilds.
                    QN(new Vector3(gx, hh, gz), new Vector3(gx + 1, hh, gz), new Vector3(gx + 1, hh, gz + 1), new Vector3(gx, hh, gz + 1),
                        Vector3.up, Hash((int)gx, (int)gz, 91) > 0.5f ? c0 : c1);
                }
        };
        Vector2[] BLDG = Pl(new float[] { -517, -1418f, -515.5f, -1430.5f, -519, -1430.5f, -513.5f, -1467,
                                    -508.5f, -1466.5f, -507, -1479,
                                    -540.5f, -1483.5f, -543, -1464f, -548.5f, -1465f, -551, -1445,
                                    -555.5f, -1445.5f, -560, -1424.5f });
        Vector2[] KBHIUS = Pl(new float[] { -547, -1568.5f, -551, -1566.5f, -551, -1563,
                                         -539.5f, -1537, -530, -1529, -516, -1523,
                                         -503.5f, -1520, -475.5f, -1520.5f, -473, -1523, -469.5f, -1523,
                                         -467.5f, -1524.5f, -465, -1527.5f, -465.5f, -1537, -469,-1544.5f,
                                         -471,-1550.5f, -478,-1565f, -487,-1562f, -544,-1561.5f,
                                         -546,-1565.5f });
        Vector2[] TGA   = Pl(new float[] { -545, -1563, -549, -1593, -523, -1594, -538.5f, -1604.5f, -509.5f, -1604.5f,
                             -496.5f, -1597.5f, -488, -1584, -486, -1563.5f });

        // Everything from here until the first Spawn forms the ground batch.
        V.Clear(); Cc.Clear(); I.Clear();

        // ---- the paved areas and the parking lot --------
        FillPaved(BLDG, YARD, Col(0.700f, 0.640f, 0.530f), 0.04f);
        FillPaved(KBHIUS, YARD2, KERB2, 0.04f);
        FillPaved(TGA,   TARMAC, Col(0.420f, 0.420f, 0.440f), 0.04f);

        // ---- white parking stripes on the lot, with a gap across the middle.
        for (float gx = -545; gx < -488; gx += 2.5f)
            for (float gz = -1592; gz < -1565; gz += 1.0f)
                if (InPoly(TGA, gx, gz) && InPoly(TGA, gx, gz + 1))
                    if (!(gz >= -1582 && gz <= -1576))
                    {
                        // Stripes sit 0.05 above ground, 1 cm over the paving's 0.04 lift; each is
                        // a 0.12 m wide, 1 m long segment drawn only when both its ends lie in
                        // TGA, and skipping gz -1582 to -1576 leaves a gap from z -1582 to -1575.
                        float hh = GroundAt(gx, gz) + 0.05f;
                        QN(new Vector3(gx - 0.06f, hh, gz), new Vector3(gx + 0.06f, hh, gz),
                            new Vector3(gx + 0.06f, hh, gz + 1), new Vector3(gx - 0.06f, hh, gz + 1), Vector3.up, CHALK);
                    }
        // The stripes must be added before this call because they belong to the same spawned
        // ground mesh.
        Spawn(MakeMesh("TgPladsFlader"), Vector3.zero, Quaternion.identity, parent, "TgPladsFlader");

        // Cleared again so the decoration batch does not include the ground quads already spawned.
        V.Clear(); Cc.Clear(); I.Clear();

        // ---- hedges along the yard's edges.
        foreach (float[] run in new[] {
            new float[] { -550.5f, -1445f, -548f, -1464.5f }, new float[] { -558.5f, -1426.5f, -555.5f, -1445.5f },
            new float[] { -518f, -1443.5f, -519.5f, -1432.5f, -524.5f, -1433.5f }, new float[] { -540.5f, -1423, -554.5f, -1425f },
            new float[] { -525f, -1429.5f, -526.5f, -1421, -535, -1422.5f },
            new float[] { -536.5f, -1482f, -517.5f, -1479.5f, -519.5f, -1471f }, new float[] { -542.5f, -1464.5f, -540.5f, -1480.5f },
            new float[] { -520.5f, -1467.5f, -514.5f, -1467f, -516f, -1454.5f } })
        {
            // Each run is an open list of east/north points turned into a polyline by Pl.
            HedgePoly(Pl(run), 1.7f, 1.0f, false, Col(0.220f, 0.400f, 0.160f));
        }
        // ---- round planter: a low ring wall with a pedestal in the middle ----
        {
            Vector2 c = new Vector2(-533.2f, -1432.6f);
            float by = GroundAt(c.x, c.y);
            // 28 segments of 360/28, about 12.9 degrees each, make the ring; the wall is 0.4
            // thick, outer radius 3.2 and inner 2.8.
            float rr = 3.2f; int n = 28;
            for (int ch = 0; ch < n; ch++)
            {
                float a0 = ch * Mathf.PI * 2 / n, a1 = (ch + 1) * Mathf.PI * 2 / n;
                Vector3 o0 = new Vector3(c.x + Mathf.Cos(a0) * rr, by, c.y + Mathf.Sin(a0) * rr);
                Vector3 o1 = new Vector3(c.x + Mathf.Cos(a1) * rr, by, c.y + Mathf.Sin(a1) * rr);
                Vector3 g0 = new Vector3(c.x + Mathf.Cos(a0) * (rr - 0.4f), by, c.y + Mathf.Sin(a0) * (rr - 0.4f));
                Vector3 g1 = new Vector3(c.x + Mathf.Cos(a1) * (rr - 0.4f), by, c.y + Mathf.Sin(a1) * (rr - 0.4f));
                Vector3 hh = Vector3.up * 0.50f;
                Vector3 nn = new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0));
                // Outer face 0.5 high, inner face from 0.5 down to 0.30 where the planting surface
                // sits, then the rim top joining them.
                QN(o0, o1, o1 + hh, o0 + hh, nn, SLAB);
                QN(g0 + hh, g1 + hh, g1 + Vector3.up * 0.30f, g0 + Vector3.up * 0.30f, -nn, SLAB);
                QN(o0 + hh, o1 + hh, g1 + hh, g0 + hh, Vector3.up, SLAB);
                // The fourth corner repeats the third, so each piece is a wedge from the centre to
                // the inner rim at 0.30; the 28 wedges cover the planting disc.
                QN(new Vector3(c.x, by + 0.30f, c.y), g0 + Vector3.up * 0.30f, g1 + Vector3.up * 0.30f, g1 + Vector3.up * 0.30f, Vector3.up, PLANTING);
            }
            // The pedestal rises from the planting surface at 0.30 to 1.4, which is exactly where
            // the 1.2 m square cap below starts.
            VOX(new Vector3(c.x, by + 0.30f, c.y), Vector3.right, 0.35f, 0.35f, 1.1f, SLAB);
            VOX(new Vector3(c.x, by + 1.4f, c.y), Vector3.right, 0.6f, 0.6f, 0.15f, SLAB);
            // statues on plinths; y holds the figure's height.
            foreach (Vector3 at in new[] { new Vector3(-538.4f, 1.8f, -1456.2f), new Vector3(-528, 1.6f, -1468.4f), new Vector3(-599.6f, 2.4f, -1400.9f) })
            {
                float gy2 = GroundAt(at.x, at.z);
                VOX(new Vector3(at.x, gy2, at.z), Vector3.right, 0.7f, 0.7f, 1.1f, SLAB);
                // Plinth 1.4 m square and 1.1 high, then a body of height at.y on top; for at.y
                // 1.8 the body spans gy2+1.1 to gy2+2.9.
                VOX(new Vector3(at.x, gy2 + 1.1f, at.z), Vector3.right, 0.35f, 0.25f, at.y, STATUE);
                // With u = forward this crosspiece is 0.4 along z and 0.9 across x, placed at 55%
                // of the body height (gy2+2.09 for the first statue).
                VOX(new Vector3(at.x + 0.15f, gy2 + 1.1f + at.y * .55f, at.z), Vector3.forward, 0.2f, 0.45f, 0.18f, STATUE);
                VOX(new Vector3(at.x, gy2 + 1.1f + at.y, at.z), Vector3.right, 0.15f, 0.15f, 0.3f, STATUE);
            }

            // ---- benches: two legs, a seat and a backrest, facing a centre point ----
            float[] bb = { -555.3f, -1565f, -549.7f, -1552.8f, -553.1f, -1566.2f, -525.8f, -1479.6f, -517.6f, -1452.1f, -566f, -1429.9f, -518f, -1447.8f, -534.1f, -1480.7f, -534.2f, -1423.4f,
                        -516.5f, -1459f, -547.4f, -1425.5f, -518f, -1466.4f, -529.7f, -1422.7f, -555.9f, -1432.8f, -534.1f, -1483.1f, -529.9f, -1482.6f, -525.8f, -1482.1f, -522.1f, -1481.8f, -518f, -1481.3f,
                        -596, -1404.4f };
            // The guard stops at the last full pair, so an unpaired trailing value is ignored.
            for (int k = 0; k + 1 < bb.Length; k += 2)
            {
                Vector3 p = new Vector3(bb[k], 0, bb[k + 1]); p.y = GroundAt(p.x, p.z);
                // Benches north of z -1540 face (-533,-1452) and the rest face (-510,-1545); for
                // (-555.3,-1565) dd is (45.3,0,20).
                Vector3 dd = new Vector3(-533 - p.x, 0, -1452 - p.z);
                if (p.z < -1540) dd = new Vector3(-510 - p.x, 0, -1545 - p.z);
                // ee is dd turned a quarter turn, so legs at ±0.75 and the 1.8 m seat run across
                // the facing direction while the backrest sits 0.22 behind, away from the centre
                // point.
                Vector3 ee = new Vector3(dd.z, 0, -dd.x); Vector3 nn = ee.normalized; Vector3 along = dd.normalized;
                VOX(p - nn * 0.75f, nn, 0.04f, 0.2f, 0.42f, BENCH_LEG); VOX(p + nn * 0.75f, nn, 0.04f, 0.2f, 0.42f, BENCH_LEG);
                VOX(p + Vector3.up * 0.42f, nn, 0.9f, 0.22f, 0.06f, BENCH); VOX(p - along * 0.22f + Vector3.up * 0.5f, nn, 0.9f, 0.03f, 0.4f, BENCH);
            }

            // ---- a green cabinet with a dark lid ----
            Vector3 cab = new Vector3(-523.3f, 0, -1435.9f); cab.y = GroundAt(cab.x, cab.z);
            // A 2.8 by 2.0 m body 2.6 high; the lid overhangs it by 0.2 on every side.
            VOX(cab, Vector3.right, 1.4f, 1.0f, 2.6f, CABINET);
            VOX(cab + Vector3.up * 2.6f, Vector3.right, 1.6f, 1.2f, 0.15f, IRON);

            // ---- steel fence around the second paved area, closed back to its first point.
            SteelFencePoly(new Vector2[] { KBHIUS[0], KBHIUS[1], KBHIUS[2], KBHIUS[3], KBHIUS[4], KBHIUS[5], KBHIUS[6], KBHIUS[7], KBHIUS[8], KBHIUS[9],
                KBHIUS[10], KBHIUS[11], KBHIUS[12], KBHIUS[13], KBHIUS[14], KBHIUS[15], KBHIUS[16], KBHIUS[17], KBHIUS[18], KBHIUS[0] },
                2.0f, false, 0, Col(0.620f, 0.640f, 0.640f));

            // ---- a small yellow digger: two tracks, body, cab with window, arm and bucket.
            Vector3 bo = new Vector3(-505, 0, -1543); bo.y = GroundAt(bo.x, bo.z);
            // ne is a unit heading (0.8,0,0.6) and lat is its sideways twin, so tracks sit 1.1 m
            // either side of the centre line.
            Vector3 ne = new Vector3(0.8f, 0, 0.6f);
            Vector3 lat = new Vector3(-ne.z, 0, ne.x);
            VOX(bo + lat * 1.1f, ne, 1.9f, 0.35f, 0.8f, IRON);
            VOX(bo - lat * 1.1f, ne, 1.9f, 0.35f, 0.8f, IRON);
            VOX(bo + Vector3.up * 0.8f, ne, 1.5f, 1.3f, 1.2f, DIGGER);
            // The cab stands on the body, whose top is at 0.8+1.2 = 2.0.
            VOX(bo + Vector3.up * 2f + ne * 0.6f + lat * 0.6f, ne, 0.6f, 0.55f, 1.3f, DIGGER);
            // The window box is 0.02 m longer at the front than the cab and slightly narrower, so
            // only its front face shows past the cab.
            VOX(bo + Vector3.up * 2.05f + ne * 0.62f + lat * 0.6f, ne, 0.62f, 0.5f, 1.0f, Col(0.25f,0.32f,0.38f));
            for (int k = 0; k < 8; k++)
            {
                float u = k / 7f;
                // u runs 0 to 1 over eight blocks; height is 2.2 plus 2.2·sin(2.6u), peaking near
                // 4.39 at k=4 and ending near 3.33 at k=7, while reach grows from 1.4 to 5.8.
                Vector3 r2 = bo + Vector3.up * (2.2f + Mathf.Sin(u * 2.6f) * 2.2f) + ne * (1.4f + u * 4.4f);
                VOX(r2, ne, 0.35f, 0.2f, 0.4f, DIGGER); }
            // The bucket sits on the ground 6.2 m ahead.
            VOX(bo + ne * 6.2f, ne, 0.5f, 0.5f, 0.7f, IRON);
            // stacked material blocks; y holds the stack height.
            foreach (Vector3 at in new[] { new Vector3(-488, 1.6f, -1535), new Vector3(-525, 1.2f, -1548), new Vector3(-480, 0.9f, -1552) })
            {
                float fy = GroundAt(at.x, at.z);
                // Four layers each at.y/4 tall, shrinking 0.75 and 0.6 in half size per layer; for
                // at.y 1.6 the bottom is 6.4 by 5.2 and the top 1.9 by 1.6, with colours
                // alternating.
                for (int st = 0; st < 4; st++)
                    VOX(new Vector3(at.x, fy + st * at.y / 4, at.z), Vector3.right,
                        3.2f - st * 0.75f, 2.6f - st * 0.6f, at.y / 4, st % 2 == 0 ? YARD2 : KERB2);
            }
            // Ends the decoration batch; the trees below are spawned from their own mesh instead.
            Spawn(MakeMesh("TgPladsPynt"), Vector3.zero, Quaternion.identity, parent, "TgPladsPynt", true);

            // ---- trees: one shared crown mesh, randomly turned and scaled. ----
            V.Clear(); Cc.Clear(); I.Clear();
            Color bark = new Color(0.330f, 0.270f, 0.220f);    // trunk bark
            // Built once and reused for every tree; rnd is handed to Broadleaf before any yaw or
            // scale is drawn.
            Mesh TR = VolMesh(Broadleaf(rnd, 8, 5, P(new float[] {
                 0.28f, 0.52f, 0.17f,
                 0.34f, 0.58f, 0.19f,
                 0.24f, 0.46f, 0.14f
                 }), bark, false), "TgPladsTrae");
            float[] tr = { -543, -1542, -561, -1579, -558, -1574, -551, -1556, -568, -1596,
                        -563, -1584, -566, -1590, -547, -1549, -556, -1568, -553, -1562,
                        -528, -1480, -536, -1482, -532, -1481, -523, -1479,
                        -484, -1505, -474, -1505, -467, -1505, -456, -1504,
                        -668, -1503, -659, -1502, -599, -1496, -614, -1499, -654, -1523, -663, -1525, -672, -1526, -623, -1501, -632, -1503, -624, -1630,
                        -519, -1479, -515, -1469, -514, -1478, -514, -1474, -509, -1477, -510, -1468, -509, -1473,
                        -454, -1581 };
            // Each tree draws yaw then scale from rnd in list order, so inserting, removing or
            // reordering entries changes the look of every later tree.
            for (int k = 0; k + 1 < tr.Length; k += 2)
            {
                // Trees sink 0.2 below the ground, turn by 0 to 360 degrees and scale by 0.85 to
                // 1.15.
                Spawn(TR, new Vector3(tr[k], GroundAt(tr[k], tr[k + 1]) - 0.2f,
                    tr[k + 1]), Quaternion.Euler(0, (float)rnd.NextDouble() * 360, 0),
                    parent, "TgPladsTrae", true).transform.localScale = Vector3.one * (0.85f + 0.3f * (float)rnd.NextDouble());
            }
        }
    }
}
