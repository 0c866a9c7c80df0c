using UnityEngine;

/// <summary>
/// Bygger "Ne Bane": spor, stolper langs banen og broa med soyler.
/// </summary>
public partial class VoxelWorld
{
    // ------------------------------------------------------------------
    // Trasen
    // ------------------------------------------------------------------

    /// <summary>
    /// Bygger sporet, stolpene og broa for banen som meshes under <paramref name="parent"/>.
    /// </summary>
    private void BuildNeBane(Transform parent)
    {
        // When course.Kbh is false the method returns before any geometry is generated or spawned.
        if (!course.Kbh) return;

        Color32 stone = Col(0.47f, 0.45f, 0.42f, 1f);
        Color32 stoneShaded = Col(0.40f, 0.38f, 0.35f, 1f);
        Color32 stoneDark = Col(0.36f, 0.33f, 0.30f, 1f);
        Color32 rail = Col(0.42f, 0.40f, 0.38f, 1f);
        Color32 concrete = Col(0.66f, 0.66f, 0.63f, 1f);
        Color32 deckUnder = Col(0.55f, 0.55f, 0.52f, 1f);
        Color32 railShadow = Col(0.20f, 0.20f, 0.21f, 1f);
        Color32 railCap = Col(0.70f, 0.68f, 0.64f, 1f);
        Color32 soeBeton = Col(0.45f, 0.48f, 0.50f, 1f);

        // Tosidig firkant.
        System.Action<Vector3, Vector3, Vector3, Vector3, Vector3, Color32> quads =
            (a, b, c, d, n, col) => { QN(a, b, c, d, n, col); QN(a, b, c, d, -n, col); };

        // Bakken under banen: golvet langs banen, glidd over mot naturlig terreng mot endene.
        System.Func<float, float, float> natY = (x, z) => course.GroundNoCut(x, z);
        // Ground height under the line at world (x, z). NeBane.Local(x, z).x gives the along-line
        // coordinate, and EndW weights between the designed floor and natural ground. Example:
        // floor 10, natural 14, weight 0.25 gives 11.
        System.Func<float, float, float> baseY = (x, z) =>
        {
            float s = NeBane.Local(x, z).x;
            return Mathf.Lerp(NeBane.FloorAtU(s), natY(x, z), NeBane.EndW(s));
        };

        // Sporpunkt i, loftet mot terrenget ved endene av banen.
        System.Func<int, Vector3> sporAt = i =>
        {
            // NeBane.Spor stores points as flat x, y, z triples, so point i starts at index 3*i.
            Vector3 p = new Vector3(NeBane.Spor[3 * i], NeBane.Spor[3 * i + 1], NeBane.Spor[3 * i + 2]);
            float endW = NeBane.EndW(NeBane.Local(p.x, p.z).x);
            // Near the ends the point is pulled toward 0.45 m above natural ground. Example: y 12,
            // ground 10, weight 0.5 gives Lerp(12, 10.45, 0.5) = 11.225.
            if (endW > 0f) p.y = Mathf.Lerp(p.y, natY(p.x, p.z) + 0.45f, endW);
            return p;
        };

        // ----- Spor: hver strekning for seg -----
        V.Clear(); Cc.Clear(); I.Clear();
        // Each run r covers SporCount[r] points from SporStart[r]. Only consecutive points inside
        // one run are joined, so there is never a segment from one run to the next.
        for (int r = 0; r < NeBane.SporStart.Length; r++)
        {
            int start = NeBane.SporStart[r]; int count = NeBane.SporCount[r];
            for (int i = start; i + 1 < start + count; i++)
            {
                Vector3 p0 = sporAt(i), p1 = sporAt(i + 1);
                // Segments shorter than 0.01 m horizontally are skipped, because along would not
                // normalise to a usable direction.
                Vector3 along = p1 - p0; along.y = 0f; if (along.sqrMagnitude < 1e-4f) continue;
                along.Normalize();
                // perp is along turned 90 degrees in the horizontal plane, so perp * s offsets
                // sideways across the track.
                Vector3 perp = new Vector3(-along.z, 0f, along.x);
                // Ballasten ligger 0,3 m under sporpunktene.
                Vector3 a = new Vector3(p0.x, p0.y - 0.3f, p0.z);
                // The ballast top is 3.2 m wide (±1.6). Each shoulder then slopes out to ±2.3 m
                // while dropping 0.35 m. The shoulder normals are tilted halfway between sideways
                // and up.
                Vector3 b = new Vector3(p1.x, p1.y - 0.3f, p1.z);
                // Vallstein pa begge sider av sporet, med skra kanter.
                QN(a - perp * 1.6f, a + perp * 1.6f, b + perp * 1.6f, b - perp * 1.6f, Vector3.up, stone);
                QN(a + perp * 1.6f, a + perp * 2.3f - Vector3.up * 0.35f,
                    b + perp * 2.3f - Vector3.up * 0.35f, b + perp * 1.6f, perp + Vector3.up, stoneShaded);
                QN(a - perp * 1.6f, a - perp * 2.3f - Vector3.up * 0.35f,
                    b - perp * 2.3f - Vector3.up * 0.35f, b - perp * 1.6f, -perp + Vector3.up, stoneShaded);
                // Skinnene: topp og to sider.
                foreach (float s in new[] { -0.72f, 0.72f })
                {
                    // Rails sit 0.72 m either side of the centreline. Each rail is a 0.07 m wide
                    // top face with two 0.16 m deep side faces and no bottom.
                    Vector3 ra = p0 + perp * s, rb = p1 + perp * s;
                    QN(ra - perp * 0.035f, ra + perp * 0.035f, rb + perp * 0.035f, rb - perp * 0.035f, Vector3.up, rail);
                    QN(ra + perp * 0.035f, ra + perp * 0.035f - Vector3.up * 0.16f, rb + perp * 0.035f - Vector3.up * 0.16f, rb + perp * 0.035f, perp, rail);
                    QN(ra - perp * 0.035f, ra - perp * 0.035f - Vector3.up * 0.16f, rb - perp * 0.035f - Vector3.up * 0.16f, rb - perp * 0.035f, -perp, rail);
                }
                // Kontaktledningen 5,6 m over sporet, og sviller hver 0,65 m.
                quads(p0 + Vector3.up * 5.60f, p0 + Vector3.up * 5.66f, p1 + Vector3.up * 5.66f, p1 + Vector3.up * 5.60f, perp, railShadow);
                // The sleeper spacing uses horizontal length only, but the position is
                // interpolated in 3D, so sleepers follow the slope. Example: len 2.0 gives
                // sleepers at d = 0.30, 0.95 and 1.60.
                float len = new Vector2(p1.x - p0.x, p1.z - p0.z).magnitude;
                for (float d = 0.30f; d < len; d += 0.65f)
                {
                    // The sleeper is first dropped 0.30 m to the ballast top and then raised by
                    // rad (0.15 m). Its top face ends up 0.15 m below the rail points, 2.6 m
                    // across and 0.26 m along the track. Only that top face is generated.
                    Vector3 pos = Vector3.Lerp(p0, p1, d / len) - Vector3.up * 0.30f;
                    float rad = 0.15f, w = 1.3f, th = 0.13f;
                    Vector3 lift = Vector3.up * rad;
                    Vector3 x0 = pos - perp * w - along * th;
                    Vector3 x1 = pos + perp * w - along * th;
                    Vector3 x2 = pos + perp * w + along * th;
                    Vector3 x3 = pos - perp * w + along * th;
                    QN(x0 + lift, x1 + lift, x2 + lift, x3 + lift, Vector3.up, stoneDark);
                }
            }
        }
        // Ends the track batch. Everything generated since the last clear goes into the object
        // named NeSpor.
        Spawn(MakeMesh("NeSpor"), Vector3.zero, Quaternion.identity, parent, "NeSpor", false);

        // ----- Stolper langs begge sider av banen -----
        V.Clear(); Cc.Clear(); I.Clear();
        // The loop visits v = -310, -260, ... 290. Skipping |v| < 25 removes only v = -10, which
        // leaves 12 stations and 24 posts.
        for (float v = -310f; v < 310f; v += 50f)
        {
            if (Mathf.Abs(v) < 25f) continue;
            // The north offset is 0.8 m less than NeBane.BedNAt(v) and the south offset is 0.8 m
            // more than NeBane.BedSAt(v).
            foreach (float o in new[] { NeBane.BedNAt(v) - 0.8f, NeBane.BedSAt(v) + 0.8f })
            {
                Vector2 pn = NeBane.World(v, o);
                float surf = baseY(pn.x, pn.y);
                Vector3 p = new Vector3(pn.x, surf, pn.y);
                // Firkantet stolpe, 7,6 m hoy.
                QN(p + new Vector3(-0.18f, 0, -0.18f), p + new Vector3(0.18f, 0, -0.18f), p + new Vector3(0.18f, 7.6f, -0.18f), p + new Vector3(-0.18f, 7.6f, -0.18f), Vector3.back, soeBeton);
                // The post faces are aligned with the world axes whatever the track direction.
                // Each post has four 0.36 m sides and no top or bottom.
                QN(p + new Vector3(0.18f, 0, 0.18f), p + new Vector3(-0.18f, 0, 0.18f), p + new Vector3(-0.18f, 7.6f, 0.18f), p + new Vector3(0.18f, 7.6f, 0.18f), Vector3.forward, soeBeton);
                QN(p + new Vector3(-0.18f, 0, 0.18f), p + new Vector3(-0.18f, 0, -0.18f), p + new Vector3(-0.18f, 7.6f, -0.18f), p + new Vector3(-0.18f, 7.6f, 0.18f), Vector3.left, soeBeton);
                QN(p + new Vector3(0.18f, 0, -0.18f), p + new Vector3(0.18f, 0, 0.18f), p + new Vector3(0.18f, 7.6f, 0.18f), p + new Vector3(0.18f, 7.6f, -0.18f), Vector3.right, soeBeton);
            }
        }

        // ----- Bro: dekke, kanter og rekkverk -----
        Color32 protectorBlack = Col(0.10f, 0.10f, 0.11f, 1f);
        Color32 protectorFoot = Col(0.08f, 0.08f, 0.09f, 1f);
        float[] bro = NeBane.Bro;
        // NeBane.Bro stores four floats per bridge point: x, z, then the widths applied along
        // +left and along -left. Consecutive points form one bridge section.
        int nBro = bro.Length / 4;
        for (int i = 0; i + 1 < nBro; i++)
        {
            Vector3 pos = new Vector3(bro[4 * i], 0f, bro[4 * i + 1]);
            Vector3 next = new Vector3(bro[4 * i + 4], 0f, bro[4 * i + 5]);
            Vector3 alongHorizontal = next - pos;
            alongHorizontal.y = 0f;
            alongHorizontal.Normalize();
            Vector3 left = new Vector3(-alongHorizontal.z, 0f, alongHorizontal.x);

            float surf0;
            float y0;
            // The height at each end of a section comes from course.LandArmSurface when it returns
            // true; otherwise natural ground is used. The value read into surf1 is just that
            // surface height at next.
            if (course.LandArmSurface(pos.x, pos.z, out surf0))
                y0 = surf0;
            else
                y0 = natY(pos.x, pos.z);

            float surf1;
            float y1;
            if (course.LandArmSurface(next.x, next.z, out surf1))
                y1 = surf1;
            else
                y1 = natY(next.x, next.z);

            float left1 = bro[4 * i + 2];
            float right1 = bro[4 * i + 3];
            float left2 = bro[4 * i + 6];
            float right2 = bro[4 * i + 7];

            Vector3 leftGround = pos + left * left1;
            Vector3 rightGround = pos - left * right1;
            Vector3 leftGround2 = next + left * left2;
            Vector3 rightGround2 = next - left * right2;
            Vector3 deckDepth = Vector3.up * 1.10f;

            // The deck underside lies 1.10 m below the surface heights, faces down, and follows
            // the slope from y0 to y1.
            QN(
                new Vector3(leftGround.x, y0, leftGround.z) - deckDepth,
                new Vector3(rightGround.x, y0, rightGround.z) - deckDepth,
                new Vector3(rightGround2.x, y1, rightGround2.z) - deckDepth,
                new Vector3(leftGround2.x, y1, leftGround2.z) - deckDepth,
                Vector3.down, deckUnder);

            foreach (int side in new[] { 1, -1 })
            {
                Vector3 edge = side > 0 ? leftGround : rightGround;
                Vector3 edge2 = side > 0 ? leftGround2 : rightGround2;
                Vector3 wingDir = left * side;
                edge.y = y0;
                edge2.y = y1;

                // The outer wall runs from 1.10 m below the surface to 0.12 m above it, facing
                // outward (wingDir).
                QN(edge - deckDepth,
                    edge + Vector3.up * 0.12f,
                    edge2 + Vector3.up * 0.12f,
                    edge2 - deckDepth,
                    wingDir, concrete);

                // The cap strip at 0.105 m reaches 0.7 m inward from the edge.
                QN(edge + Vector3.up * 0.105f,
                    edge - wingDir * 0.7f + Vector3.up * 0.105f,
                    edge2 - wingDir * 0.7f + Vector3.up * 0.105f,
                    edge2 + Vector3.up * 0.105f,
                    Vector3.up, railCap);

                Vector3 edgeTop = edge - wingDir * 0.15f + Vector3.up * 0.12f;
                Vector3 edge2Top = edge2 - wingDir * 0.15f + Vector3.up * 0.12f;
                // Two double-sided rails 0.06 m thick are placed 1.05 m and 0.12 m above edgeTop.
                // edgeTop sits 0.15 m inward and 0.12 m up from the edge.
                foreach (float h in new[] { 1.05f, 0.12f })
                {
                    quads(edgeTop + Vector3.up * h, edgeTop + Vector3.up * (h + 0.06f),
                    edge2Top + Vector3.up * (h + 0.06f),
                    edge2Top + Vector3.up * h,
                    wingDir, protectorBlack);
                }

                float railLength = Vector3.Distance(
                    new Vector3(edge.x, 0f, edge.z),
                    new Vector3(edge2.x, 0f, edge2.z));
                // Railing uprights are 0.04 m wide and 1.1 m tall, spaced every 0.13 m of
                // horizontal edge length. The Max keeps the divisor positive for very short edges.
                for (float d = 0f; d < railLength; d += 0.13f)
                {
                    Vector3 u = Vector3.Lerp(edgeTop, edge2Top, d / Mathf.Max(0.01f, railLength));
                    quads(u - alongHorizontal * 0.02f, u - alongHorizontal * 0.02f + Vector3.up * 1.1f,
                        u + alongHorizontal * 0.02f + Vector3.up * 1.1f,
                        u + alongHorizontal * 0.02f,
                        wingDir, protectorFoot);
                }
            }
        }

        // Soyler under brua ved hver Soejler-posisjon.
        foreach (float soejle in NeBane.Soejler)
        {
            // For each NeBane.Soejler value, this finds the bridge point whose NeBane.Local(...).y
            // is closest to it. Values with no point within 2.5 m get no pillars.
            int bestIdx = -1;
            float bestDd = 1e9f;
            for (int i = 0; i < nBro; i++)
            {
                float s = NeBane.Local(bro[4 * i], bro[4 * i + 1]).y;
                if (Mathf.Abs(s - soejle) < bestDd) { bestDd = Mathf.Abs(s - soejle); bestIdx = i; }
            }
            if (bestIdx < 0 || bestDd > 2.5f) continue;
            // Forward is taken between the neighbours on either side of the chosen point, which
            // falls back to one side at the first or last point.
            int hi = Mathf.Min(bestIdx + 1, nBro - 1);
            int lo = Mathf.Max(bestIdx - 1, 0);
            Vector3 p = new Vector3(bro[4 * bestIdx], 0f, bro[4 * bestIdx + 1]);
            Vector3 fwd = new Vector3(bro[4 * hi] - bro[4 * lo], 0f,
                bro[4 * hi + 1] - bro[4 * lo + 1]).normalized;
            Vector3 left = new Vector3(-fwd.z, 0f, fwd.x);
            float armY;
            float deckY = course.LandArmSurface(p.x, p.z, out armY) ? armY : natY(p.x, p.z);
            // Pillars run across the width every 6 m, starting 1.5 m in from the -left side and
            // stopping 1 m short of the +left side. Example: widths 8 and 7 give u = -5.5, 0.5 and
            // 6.5.
            for (float u = -bro[4 * bestIdx + 3] + 1.5f; u < bro[4 * bestIdx + 2] - 1f; u += 6f)
            {
                Vector3 c = p + left * u;
                float surf = baseY(c.x, c.z) - 0.3f;
                // A pillar starts 0.3 m below baseY and reaches the deck underside, which is 1.10
                // m below the bridge surface height.
                float h = deckY - 1.10f - surf;
                // 0,9 m bred soyle fra bakken opp til brodekket.
                Vector3 k0 = c + fwd * 0.45f + left * 0.45f;
                Vector3 k1 = c + fwd * 0.45f - left * 0.45f;
                Vector3 k2 = c - fwd * 0.45f - left * 0.45f;
                Vector3 k3 = c - fwd * 0.45f + left * 0.45f;
                foreach (var (pa, pb, n) in new[] { (k0, k1, fwd), (k1, k2, -left), (k2, k3, -fwd), (k3, k0, left) })
                    QN(new Vector3(pa.x, surf, pa.z), new Vector3(pb.x, surf, pb.z),
                        new Vector3(pb.x, surf + h, pb.z), new Vector3(pa.x, surf + h, pa.z), n, concrete);
            }
        }
        Spawn(MakeMesh("NeBro"), Vector3.zero, Quaternion.identity, parent, "NeBro", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }

    /// <summary>
    /// Bygger sporet ved Toftegårds Plads (ballast, sviller og to skinner langs TgBane.Spor) som ét mesh under <paramref name="parent"/>.
    /// </summary>
    private void BuildTgBane(Transform parent)
    {
        if (!course.Kbh) return;

        Color32 stone = Col(0.47f, 0.45f, 0.42f, 1f);
        Color32 stoneDark = Col(0.36f, 0.33f, 0.30f, 1f);
        Color32 railSteel = Col(0.55f, 0.55f, 0.52f, 1f);
        float[] sp = TgBane.Spor;
        V.Clear(); Cc.Clear(); I.Clear();
        // TgBane.Spor holds x, y, z triples; each point is joined to the next.
        for (int i = 0; i + 5 < sp.Length; i += 3)
        {
            Vector3 p0 = new Vector3(sp[i], sp[i + 1], sp[i + 2]), p1 = new Vector3(sp[i + 3], sp[i + 4], sp[i + 5]);
            Vector3 along = p1 - p0; along.y = 0f; if (along.sqrMagnitude < 1e-4f) continue;
            float len = along.magnitude; along /= len;
            Vector3 perp = new Vector3(-along.z, 0f, along.x);
            // Ballasten, 3,2 m bred, 0,3 m under sporpunktene, og sviller hver 0,65 m.
            Vector3 a = p0 - Vector3.up * 0.3f, b = p1 - Vector3.up * 0.3f;
            QN(a - perp * 1.6f, a + perp * 1.6f, b + perp * 1.6f, b - perp * 1.6f, Vector3.up, stone);
            for (float d = 0.30f; d < len; d += 0.65f)
            {
                Vector3 x = Vector3.Lerp(a, b, d / len) + Vector3.up * 0.15f;
                QN(x - perp * 1.3f - along * 0.13f, x + perp * 1.3f - along * 0.13f, x + perp * 1.3f + along * 0.13f, x - perp * 1.3f + along * 0.13f, Vector3.up, stoneDark);
            }
            // Skinnene 0,72 m til hver side af midten.
            foreach (float s in new[] { -0.72f, 0.72f })
            {
                Vector3 ra = p0 + perp * s, rb = p1 + perp * s;
                QN(ra - perp * 0.035f, ra + perp * 0.035f, rb + perp * 0.035f, rb - perp * 0.035f, Vector3.up, railSteel);
            }
        }
        Spawn(MakeMesh("TgSpor"), Vector3.zero, Quaternion.identity, parent, "TgSpor", false);
        V.Clear(); Cc.Clear(); I.Clear();
    }
}
