using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>
    /// Everything emitted between the clear below and the clear after the mast block feeds the one
    /// MakeMesh call there, so the whole track scenery becomes a single mesh named FrihedenBane.
    /// </summary>
    void BuildFrihedenBane(Transform parent)
    {
        if (!course.Kbh)
        {
            return;
        }
        V.Clear(); Cc.Clear(); I.Clear();
        Color32 beton = Col(.66f, .66f, .63f, 1), skæ = Col(.52f, .52f, .5f, 1),
                græ = Col(.33f, .52f, .22f, 1), pladsC = Col(.47f, .45f, .42f, 1),
                jord = Col(.36f, .3f, .25f, 1), fod = Col(.4f, .38f, .36f, 1),
                røR = Col(.55f, .58f, .6f, 1), mur = Col(.62f, .6f, .57f, 1),
                hvidC = Col(.88f, .86f, .8f, 1), mørkC = Col(.25f, .26f, .28f, 1),
                metal = Col(.5f, .52f, .54f, 1), standR = Col(.8f, .12f, .12f, 1),
                standH = Col(.95f, .95f, .93f, 1);

        // Closes the solid between a bottom ring b and a top ring t of four corners each: four
        // sides, top, and a bottom with its corners reversed. Each side's outward direction is its
        // face centre minus the centroid of all eight corners, made horizontal, so tapered sides
        // still get a level direction. A side centred straight above the centroid falls back to
        // forward.
        System.Action<Vector3[], Vector3[], Color32> prisme = delegate (Vector3[] b, Vector3[] t, Color32 c)
        {
            Vector3 c0 = Vector3.zero;
            for (int k = 0; k < 4; k++) c0 += b[k] + t[k];
            c0 /= 8;
            for (int k2 = 0; k2 < 4; k2++)
            {
                int j = (k2 + 1) % 4;
                Vector3 ud = (b[k2] + b[j] + t[k2] + t[j]) * .25f - c0;
                ud.y = 0;
                if (ud.sqrMagnitude < 1e-6f) ud = Vector3.forward;
                QN(b[k2], t[k2], t[j], b[j], ud.normalized, c);
            }
            QN(t[0], t[1], t[2], t[3], Vector3.up, c);
            QN(b[0], b[3], b[2], b[1], Vector3.down, c);
        };
        // kasse fra punktet: retningen, den halve længde, den halve bredde og højden
        System.Action<Vector3, Vector3, float, float, float, Color32> kasse = delegate (Vector3 p, Vector3 u,
            float a, float w, float h, Color32 c)
        {
            // n is u turned a quarter turn about the vertical, so the box runs a along u and w
            // across it, rising h from p as its base centre; both extents scale with u's length.
            // Example: a = w = .45 gives a .9 square column.
            Vector3 n = new Vector3(-u.z, 0, u.x);
            Vector3[] b = { p - u * a - n * w, p + u * a - n * w, p + u * a + n * w, p - u * a + n * w },
                      t = new Vector3[4];
            for (int k = 0; k < 4; k++) t[k] = b[k] + Vector3.up * h;
            prisme(b, t, c);
        };

        // Each table holds four floats per point: x, y, z and a fourth value used only for its
        // crossings of -2.5 and 0. NB and SB hold one flag per point, read as paved above .5.
        foreach (float[] side in new[] { FrihedenBane.N, FrihedenBane.S })
        {
            int n = side.Length / 4;
            Vector3 P(int k) { return new Vector3(side[4 * k], side[4 * k + 1], side[4 * k + 2]); }
            float[] sb = side == FrihedenBane.N ? FrihedenBane.NB : FrihedenBane.SB;
            System.Func<int, bool> pavet = k => sb[k] > .5f;
            // tværsnittets retning vinkelret på banen
            System.Func<int, Vector3> ud = k =>
            {
                // Central difference over the neighbours, clamped at the ends; adjacent segments
                // share the cross direction at their common point, so their edges meet.
                Vector3 t = P(Mathf.Min(n - 1, k + 1)) - P(Mathf.Max(0, k - 1));
                t.y = 0; t.Normalize();
                return new Vector3(-t.z, 0, t.x);
            };
            // Leftover distance to the next cross piece, carried from segment to segment so the
            // .65 spacing continues over joins.
            float rest = 0;
            for (int k = 0; k + 1 < n; k++)
            {
                Vector3 a = P(k), b3 = P(k + 1), ua = ud(k), ub = ud(k + 1);
                Vector3 seg = b3 - a; seg.y = 0;
                // Plan length, so spacing and rail lengths follow horizontal distance, not slope.
                float len = seg.magnitude;
                seg /= len;

                // Both ends paved: a 5.8 wide concrete deck from 1.85 to .55 below the track
                // points, with railings. Otherwise an embankment is built.
                if (pavet(k) && pavet(k + 1))
                {
                    Vector3[] b = { a - ua * 2.9f + Vector3.down * 1.85f,
                                    b3 - ub * 2.9f + Vector3.down * 1.85f,
                                    b3 + ub * 2.9f + Vector3.down * 1.85f,
                                    a + ua * 2.9f + Vector3.down * 1.85f },
                                  t = new Vector3[4];
                    for (int k2 = 0; k2 < 4; k2++) t[k2] = b[k2] + Vector3.up * 1.3f;
                    prisme(b, t, beton);
                    foreach (float sd in new[] { -1f, 1f })
                    {
                        // Railing base is .55 down, 2.75 out. Rails span the segment from its
                        // midpoint. The post stands only at the segment start, so the table's last
                        // point gets none.
                        Vector3 a2 = a + ua * (2.75f * sd) + Vector3.down * .55f,
                                b2 = b3 + ub * (2.75f * sd) + Vector3.down * .55f;
                        kasse((a2 + b2) * .5f + Vector3.up * 1.0f, seg, len * .5f, .04f, .08f, røR);
                        kasse((a2 + b2) * .5f + Vector3.up * .5f, seg, len * .5f, .03f, .05f, røR);
                        kasse(a2, seg, .04f, .04f, 1.08f, røR); // stolpe
                    }
                }
                else
                {
                    foreach (float sd in new[] { -1f, 1f })
                    {
                        // The shoulder edge is 3.1 out and .55 down. The slope runs outward 1.5
                        // for every unit the edge stands above GroundAt, and its toe is set .3
                        // under the ground at the new spot. Example: an edge 4 above ground
                        // reaches 6 further out. An edge at or below ground gives a vertical strip
                        // instead.
                        Vector3 g1 = a + ua * (3.1f * sd) + Vector3.down * .55f,
                                g2 = b3 + ub * (3.1f * sd) + Vector3.down * .55f;
                        float dy1 = GroundAt(g1.x, g1.z), dy2 = GroundAt(g2.x, g2.z);
                        float d1 = Mathf.Max(0, g1.y - dy1) * 1.5f, d2 = Mathf.Max(0, g2.y - dy2) * 1.5f;
                        Vector3 i1 = g1 + ua * (d1 * sd), i2 = g2 + ub * (d2 * sd);
                        i1.y = GroundAt(i1.x, i1.z) - .30f;
                        i2.y = GroundAt(i2.x, i2.z) - .30f;
                        QN(g1, g2, i2, i1, (ua * sd + Vector3.up).normalized, græ);
                        // Flat strip from 2 to 3.1 out, between the bed's foot and the slope top.
                        Vector3 y1 = a + ua * (2 * sd) + Vector3.down * .55f,
                                y2 = b3 + ub * (2 * sd) + Vector3.down * .55f;
                        QN(y1, y2, g2, g1, Vector3.up, pladsC);
                    }
                }
                // A bed for every segment, paved or not: a trapezoid from ±2 at .55 down to ±1.6
                // at .2 down.
                Vector3[] g = { a - ua * 2f + Vector3.down * .55f, b3 - ub * 2f + Vector3.down * .55f,
                                b3 + ub * 2f + Vector3.down * .55f, a + ua * 2f + Vector3.down * .55f };
                Vector3[] fl = { a - ua * 1.6f + Vector3.down * .2f, b3 - ub * 1.6f + Vector3.down * .2f,
                                 b3 + ub * 1.6f + Vector3.down * .2f, a + ua * 1.6f + Vector3.down * .2f };
                prisme(g, fl, pladsC);
                // fuger i fladen på tværs af strygningen
                for (; rest < len; rest += .65f)
                {
                    float t = rest / len;
                    Vector3 c = Vector3.Lerp(a, b3, t) + Vector3.down * .2f;
                    // ua turned a quarter turn is the along-track direction, so each piece is .24
                    // along the track and 2.6 across.
                    kasse(c, new Vector3(-ua.z, 0, ua.x), .12f, 1.3f, .06f, jord);
                }
                rest -= len;
                // Two rails, .72 either side of the centre and .14 tall. The extra .02 of
                // half-length overlaps the neighbouring segments, so bends show no gap.
                foreach (float sd in new[] { -.72f, .72f })
                {
                    kasse((a + ua * sd + Vector3.down * .14f + b3 + ub * sd + Vector3.down * .14f) * .5f,
                        seg, len * .5f + .02f, .04f, .14f, fod);
                }
                // Where paved and unpaved points meet, an end block stands at the unpaved point.
                // Its top is 6.8 wide just under the deck. Its base widens by 1.5 per unit of
                // ende.y - .55 above dyg, e.g. 4 gives a half-width of 3.4 + 6 = 9.4. It is 1.2
                // long along the segment.
                if (pavet(k) != pavet(k + 1))
                {
                    Vector3 ende = pavet(k) ? b3 : a;
                    Vector3 ug = pavet(k) ? ub : ua;
                    float dyg = GroundAt(ende.x, ende.z) - .5f;
                    float h = 3.4f + 1.5f * Mathf.Max(0, ende.y - .55f - dyg);
                    Vector3 gb = new Vector3(ende.x, dyg, ende.z), gt = new Vector3(ende.x, ende.y - .45f, ende.z);
                    Vector3[] gbs = { gb - seg * .6f - ug * h, gb + seg * .6f - ug * h,
                                      gb + seg * .6f + ug * h, gb - seg * .6f + ug * h },
                              gts = { gt - seg * .6f - ug * 3.4f, gt + seg * .6f - ug * 3.4f,
                                      gt + seg * .6f + ug * 3.4f, gt - seg * .6f + ug * 3.4f };
                    prisme(gbs, gts, skæ);
                }
            }
            // søjlerne under broen, hvor banen krydser -2,5
            for (int k = 0; k + 1 < n; k++)
            {
                // A segment counts when its ends' offsets from -2.5 differ in sign or one is zero.
                // t is the crossing, e.g. -2 and -4 give t = .25.
                float a = side[4 * k + 3], b = side[4 * (k + 1) + 3];
                if ((a + 2.5f) * (b + 2.5f) > 0) continue;
                float t = (-2.5f - a) / (b - a);
                Vector3 p = Vector3.Lerp(P(k), P(k + 1), t), tv = ud(k), u = P(k + 1) - P(k);
                u.y = 0; u.Normalize();
                // Two .9 square pillars stand 1.4 either side of the centre. They rise from the
                // fixed level 8.99 to 1.85 under the track, the deck's underside.
                const float bundKote = 8.99f;
                foreach (float sd in new[] { -1.4f, 1.4f })
                    kasse(new Vector3(p.x, bundKote, p.z) + tv * sd, u, .45f, .45f, p.y - 1.85f - bundKote, beton);
            }
        }
        // søjlerne under banen
        float[] soe = FrihedenBane.Soejler;
        // Five floats per column: x, z, top height and a horizontal direction. The base starts .5
        // under GroundAt there.
        for (int k = 0; k + 4 < soe.Length; k += 5)
        {
            Vector3 u = new Vector3(soe[k + 3], 0, soe[k + 4]);
            float y = GroundAt(soe[k], soe[k + 1]) - .5f;
            kasse(new Vector3(soe[k], y, soe[k + 1]), u, .45f, .45f, soe[k + 2] - y, beton);
        }
        // skiltet med S, hvor banen passerer nulpunktet
        foreach (float[] side in new[] { FrihedenBane.N, FrihedenBane.S })
        {
            int n = side.Length / 4;
            float[] opp = side == FrihedenBane.N ? FrihedenBane.S : FrihedenBane.N;
            for (int k = 0; k + 1 < n; k++)
            {
                float a = side[4 * k + 3], b = side[4 * (k + 1) + 3];
                // Only the first segment per side whose fourth value changes sign or touches zero
                // gets a sign, because of the break below. t = a/(a-b) is the zero crossing, e.g.
                // 1 and -3 give .25.
                if (a * b > 0) continue;
                float t = a / (a - b);
                Vector3 p = Vector3.Lerp(new Vector3(side[4 * k], side[4 * k + 1], side[4 * k + 2]),
                                         new Vector3(side[4 * (k + 1)], side[4 * (k + 1) + 1], side[4 * (k + 1) + 2]), t);
                // side[4k+4] and side[4k+6] are the next point's x and z, so u is the segment's
                // plan direction.
                Vector3 u = new Vector3(side[4 * k + 4] - side[4 * k], 0,
                                        side[4 * k + 6] - side[4 * k + 2]).normalized;
                Vector3 ud = new Vector3(-u.z, 0, u.x);
                // The opposite table's point at the same index, clamped to its last point, is the
                // reference for the flip.
                int ko = Mathf.Min(k, opp.Length / 4 - 1);
                Vector3 mod = new Vector3(opp[4 * ko], 0, opp[4 * ko + 2]);
                if (Vector3.Dot(ud, p - mod) < 0) ud = -ud; // væk fra det modsatte spor
                // Board centre is 2.95 out and 1.2 down. The red board spans .7 above and below
                // it, 1.4 wide and .12 thick along ud.
                Vector3 sk = p + ud * 2.95f + Vector3.down * 1.2f;
                kasse(sk + Vector3.down * .7f, ud, .06f, .7f, 1.4f, standR);
                // Letter cells start .07 out, just past the board face at .06. si runs across the
                // board.
                Vector3 fo = sk + ud * .07f, si = new Vector3(-ud.z, 0, ud.x);
                string[] g = {
                    "01110", "10001", "10000", "01110", "00001", "10001", "01110"
                }; // S
                // Each '1' becomes a .16 square cell. Column 2 is centred. Row 0's base is .4
                // above the board centre and row 6's is .56 below, so the glyph covers .8 by 1.12
                // within the 1.4 board.
                for (int r = 0; r < 7; r++) for (int kk = 0; kk < 5; kk++)
                        if (g[r][kk] == '1')
                            kasse(fo + si * ((kk - 2) * .16f) + Vector3.up * ((3 - r) * .16f - .08f),
                                 ud, .02f, .08f, .16f, standH);
                break;
            }
        }
        float[] helle = FrihedenBane.Helle;
        const float kote = 8.99f - .2f;
        List<Vector3> tb = new List<Vector3>(), tt = new List<Vector3>();
        for (int k = 0; k < 4; k++)
        {
            // Four x, z corner pairs taken in order make a .35 thick slab whose underside lies .2
            // below the pillar level 8.99.
            tb.Add(new Vector3(helle[2 * k], kote, helle[2 * k + 1])); tt.Add(new Vector3(helle[2 * k], kote, helle[2 * k + 1]) + Vector3.up * .35f);
        }
        prisme(tb.ToArray(), tt.ToArray(), beton);

        // perronen, hævet over terrænet
        {
            float[] pe = FrihedenBane.Perron;
            // Six floats per row: one edge's x, z, the other edge's x, z, a height, and a sixth
            // value. Each row pairs with the next to form one piece.
            int n = pe.Length / 6;
            for (int k = 0; k + 1 < n; k++)
            {
                Vector3 b1 = new Vector3(pe[6 * k], pe[6 * k + 4], pe[6 * k + 1]),
                        b2 = new Vector3(pe[6 * k + 2], pe[6 * k + 4], pe[6 * k + 3]),
                        o1 = new Vector3(pe[6 * k + 6], pe[6 * k + 10], pe[6 * k + 7]),
                        o2 = new Vector3(pe[6 * k + 8], pe[6 * k + 10], pe[6 * k + 9]);
                // Rows more than 4 apart are not joined, so one table can hold separate platform
                // runs.
                if (Vector3.Distance(b1, o1) > 4) continue;
                // The wall reaches from .5 below the lower ground at the start points up to the
                // surface.
                float bund = Mathf.Min(GroundAt(b1.x, b1.z), GroundAt(b2.x, b2.z)) - .5f;
                Vector3[] fb = { new Vector3(b1.x, bund, b1.z), new Vector3(o1.x, bund, o1.z),
                                 new Vector3(o2.x, bund, o2.z), new Vector3(b2.x, bund, b2.z) },
                          ft = { b1, o1, o2, b2 };
                prisme(fb, ft, mur);
                Vector3 u = (b2 - b1).normalized, us = (o2 - o1).normalized;
                // .4 wide strips along both long edges, lifted .01 above the surface.
                QN(b1 + Vector3.up * .01f, o1 + Vector3.up * .01f, o1 + us * .4f + Vector3.up * .01f,
                    b1 + u * .4f + Vector3.up * .01f, Vector3.up, hvidC);
                QN(b2 - u * .4f + Vector3.up * .01f, o2 - us * .4f + Vector3.up * .01f, o2 + Vector3.up * .01f,
                    b2 + Vector3.up * .01f, Vector3.up, hvidC);
                // Rows whose sixth value is below 85 get a roof 6.4 wide and .25 thick, 3.3 above
                // the surface. When k is a multiple of 4, the roof also gets a .24 square post.
                if (pe[6 * k + 5] < 85)
                {
                    Vector3 pm = (b1 + b2) * .5f, om = (o1 + o2) * .5f;
                    Vector3 us2 = (b2 - b1).normalized;
                    Vector3[] pb = { pm - us2 * 3.2f + Vector3.up * 3.3f, om - us2 * 3.2f + Vector3.up * 3.3f,
                                     om + us2 * 3.2f + Vector3.up * 3.3f, pm + us2 * 3.2f + Vector3.up * 3.3f },
                              pt = new Vector3[4];
                    for (int k2 = 0; k2 < 4; k2++) pt[k2] = pb[k2] + Vector3.up * .25f;
                    prisme(pb, pt, mørkC);
                    if (k % 4 == 0)
                    {
                        kasse(pm, (om - pm).normalized, .12f, .12f, 3.3f, mørkC);
                    }
                }
            }
        }

        // kørestrømsmasterne med udligger
        {
            float[] v = FrihedenBane.Master;
            // Five floats per mast: x, z, height, then a horizontal arm direction. The height is
            // lowered by .6.
            for (int k = 0; k + 4 < v.Length; k += 5)
            {
                Vector3 p = new Vector3(v[k], v[k + 2] - .6f, v[k + 1]), u = new Vector3(v[k + 3], 0, v[k + 4]);
                float y = Mathf.Min(p.y, GroundAt(p.x, p.z));
                // The foot goes .3 under the lower of p.y and the ground, and the top always ends
                // 6.5 above p. The arm sits 6.2 to 6.32 above p and reaches 3.8 along u when u is
                // unit length.
                kasse(new Vector3(p.x, y - .3f, p.z), u, .15f, .15f, p.y + 3.4f * 2 - y, metal);
                kasse(p + Vector3.up * 6.2f + u * 1.9f, u, 1.9f, .05f, .12f, metal); // udligger
            }
            // The table coordinates are used as world positions, so the mesh is placed at the
            // origin unrotated.
            Spawn(MakeMesh("FrihedenBane"), Vector3.zero, Quaternion.identity, parent, "FrihedenBane", true);
            V.Clear(); Cc.Clear(); I.Clear();
        }

    }
    void BuildSTog(Transform parent)
    {
        // With Kbh the train is parked at station 0. With only Land it runs on VeksoeTracks.
        bool kunLand = !course.Kbh && course.Land;
        if (!course.Kbh && !kunLand) return;

        // S-toget: otte vogne i rød og grå med en førervogn i hver ende
        Color32 røH = Col(.78f, .1f, .12f, 1), græS = Col(.55f, .56f, .57f, 1), mørkS = Col(.18f, .18f, .2f, 1),
                sort = Col(.06f, .07f, .09f, 1), hvidS = Col(.95f, .95f, .94f, 1),
                tag = Col(.7f, .71f, .72f, 1), lys = Col(1, .97f, .85f, 1);

        // akseparallel kasse mellem to hjørner
        System.Action<float, float, float, float, float, float, Color32> boks =
            delegate (float x0, float x1, float ya, float yb, float z0, float z1, Color32 c)
        {
            // Six faces of the box with their axis directions. The corner order per face assumes
            // x0 < x1, ya < yb and z0 < z1.
            QN(new Vector3(x0, ya, z0), new Vector3(x0, yb, z0), new Vector3(x1, yb, z0), new Vector3(x1, ya, z0), Vector3.back, c);
            QN(new Vector3(x1, ya, z1), new Vector3(x1, yb, z1), new Vector3(x0, yb, z1), new Vector3(x0, ya, z1), Vector3.forward, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, yb, z1), new Vector3(x0, yb, z0), new Vector3(x0, ya, z0), Vector3.left, c);
            QN(new Vector3(x1, ya, z0), new Vector3(x1, yb, z0), new Vector3(x1, yb, z1), new Vector3(x1, ya, z1), Vector3.right, c);
            QN(new Vector3(x0, yb, z0), new Vector3(x0, yb, z1), new Vector3(x1, yb, z1), new Vector3(x1, yb, z0), Vector3.up, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, ya, z0), new Vector3(x1, ya, z0), new Vector3(x1, ya, z1), Vector3.down, c);
        };

        // én vogn; med førerrum bliver den en førervogn med skrå frontrude
        System.Func<bool, Mesh> vognMesh = førerrum =>
        {
            // Cleared per car, so the front and plain car meshes each hold only their own parts.
            V.Clear(); Cc.Clear(); I.Clear();
            const float z0 = -5.2f;
            // A plain body runs z -5.2 to 5.2. A front car stops at 4.2 and its cab adds the last
            // metre, so both are 10.4 long.
            float z1 = 5.2f - (førerrum ? 1 : 0);
            boks(-1.2f, 1.2f, .25f, 1.0f, z0 + .6f, z1 - .6f, mørkS);
            // bogierne som korte klodser under bunden
            foreach (float bx in new[] { z0 + 1.6f, z1 - 1.6f })
                foreach (float sx in new[] { -.75f, .75f })
                    boks(sx - .08f, sx + .08f, 0, .9f, bx - .45f, bx + .45f, sort);
            // Body bands: grey 1 to 1.35, red to 3.55, then a roof 3.3 wide up to 3.85.
            boks(-1.8f, 1.8f, 1, 1.35f, z0, z1, græS);
            boks(-1.8f, 1.8f, 1.35f, 3.55f, z0, z1, røH);
            boks(-1.65f, 1.65f, 3.55f, 3.85f, z0, z1, tag);
            foreach (float s in new[] { -1f, 1f })
            {
                System.Action<float, float, float, float, float, Color32> sid = delegate (
                        float f, float ya, float yb, float za, float zb, Color32 c)
                {
                    // Min and Max order the corners for either side. With f = .02, s = -1 spans x
                    // -1.82 to -1.8, and s = 1 spans 1.8 to 1.82.
                    boks(Mathf.Min(s * 1.8f, s * (1.8f + f)), Mathf.Max(s * 1.8f, s * (1.8f + f)), ya, yb, za, zb, c);
                };
                // sidevinduerne
                sid(.02f, 2.15f, 3f, z0 + .4f, -1f, sort);
                sid(.02f, 2.15f, 3f, 1f, z1 - .4f, sort);
                // Windows stand out .02, the door frame .03 and the leaves .045, so outer layers
                // cover inner ones where they overlap. The leaves leave a .16 gap at the centre.
                sid(.03f, 1.35f, 3.25f, -.95f, .95f, hvidS);
                // dørene, to fløje til hver side
                sid(.045f, 2.15f, 3.05f, -.7f, -.08f, sort);
                sid(.045f, 2.15f, 3.05f, .08f, .7f, sort);
            }
            if (førerrum)
            {
                // førerrummet med den skrå frontrude
                float wb = z1, wc = z1 + 1;
                // The cab runs z 4.2 to 5.2. The red front face is at 5.1, and the screen leans
                // back from 2.2 there to 3.55 at 4.4.
                boks(-1.8f, 1.8f, 1, 1.35f, wb, wc, græS);
                boks(-1.8f, 1.8f, 1.35f, 2.2f, wb, wc - .1f, røH);
                QN(new Vector3(-1.8f, 2.2f, wc - .1f), new Vector3(-1.8f, 3.55f, wb + .2f),
                    new Vector3(1.8f, 3.55f, wb + .2f), new Vector3(1.8f, 2.2f, wc - .1f),
                    new Vector3(0, .7f, .7f), sort);
                // The side panels close the wedge between the body sides and the sloped screen.
                QN(new Vector3(-1.8f, 2.2f, wb), new Vector3(-1.8f, 3.55f, wb),
                    new Vector3(-1.8f, 3.55f, wb + .2f), new Vector3(-1.8f, 2.2f, wc - .1f), Vector3.left, røH);
                QN(new Vector3(1.8f, 2.2f, wc - .1f), new Vector3(1.8f, 3.55f, wb + .2f),
                    new Vector3(1.8f, 3.55f, wb), new Vector3(1.8f, 2.2f, wb), Vector3.right, røH);
                boks(-1.65f, 1.65f, 3.55f, 3.85f, wb, wb + .25f, tag);
                // lygterne og koblingen
                foreach (float s in new[] { -1.25f, 1.25f })
                    boks(s - .18f, s + .18f, 1.55f, 1.75f, wc - .1f, wc - .05f, lys);
                // The lamps stick .05 out of the face at 5.1. The coupler plate sits on the grey
                // band's end at 5.2.
                boks(-.5f, .5f, 1.1f, 1.25f, wc, wc + .05f, mørkS);
            }
            else
            {
                // A plain car gets a dark end plate instead of a cab.
                boks(-1.1f, 1.1f, 1.4f, 3.3f, z1, z1 + .15f, mørkS);
            }
            return MakeMesh(førerrum ? "SToget_Front" : "SToget_Vogn");
        };

        Mesh front = vognMesh(true), vogn = vognMesh(false);
        GameObject root = new GameObject("SToget");
        root.transform.SetParent(parent, false);
        Transform[] cars = new Transform[8];
        for (int k = 0; k < 8; k++)
        {
            // Cars 0 and 7 use the front mesh. All start at the origin and are left non-static so
            // they can be moved.
            GameObject v = Spawn(k == 0 || k == 7 ? front : vogn, Vector3.zero, Quaternion.identity,
                root.transform, "STogVogn" + k, true);
            v.isStatic = false;
            cars[k] = v.transform;
        }
        V.Clear(); Cc.Clear(); I.Clear();
        STog s = root.AddComponent<STog>();
        s.cars = cars;
        // Matches a car's length from z -5.2 to 5.2.
        s.carLen = 10.4f;
        if (kunLand) s.UseTracks(course.VeksoeTracks()); else s.PlaceAtStation(0);
    }
}
