/*
 * Builds scenery for two stretches of the course and spawns each piece under the given parent.
 * Each mesh group starts by clearing V, Cc and I. It then adds quads through QN or the HedgePoly,
 * SteelFencePoly and BrickWallPoly helpers, using world coordinates. MakeMesh names the result,
 * and Spawn places it at the origin with no rotation, so vertices stay where they were computed.
 * Pillars, the bus shelter, houses and the gate are instead built once as VolMesh meshes and
 * spawned as separate objects with their own position, yaw and sometimes half scale.
 */
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>
    /// Each group ends with its own Spawn before the next clear. The pillar section at the end
    /// reuses the linje and stikvej polylines that were declared for the fences.
    /// </summary>
    void BuildSoendermarkIndgang(Transform parent)
    {
        // Clearing first keeps earlier geometry out of this mesh; the same clear comes before
        // every group below.
        V.Clear(); Cc.Clear(); I.Clear();
        HedgePoly(new[] {
            new Vector2( 339.56f,  -539.00f), new Vector2( 337.31f,  -553.00f) }, 1.6f, .9f, false,
            Col(.55f,.34f,.22f));
        Spawn(MakeMesh("PileAlleHaek"), Vector3.zero, Quaternion.identity, parent, "PileAlleHaek");

        V.Clear(); Cc.Clear(); I.Clear();
        {
        // Parkerede biler: fire hjul, karrosseri, kabine og tag.
        Vector3 d = new Vector3(-0.1587f, 0f, -0.9873f), s = new Vector3(-d.z, 0f, d.x);
        // Emits an open-bottomed box standing on p, as four side quads and a top: half-length a
        // along d, half-width w along s, height h. d is a unit heading (0.1587² + 0.9873² ≈ 1),
        // and s is d turned a quarter turn on the ground, (0.9873, 0, -0.1587). A wheel call with
        // a=.33, w=.12, h=.66 gives a block 0.66 long, 0.24 wide and 0.66 tall.
        System.Action<Vector3,float,float,float,Color32> kasse = (p,a,w,h,col) =>
        {
            var du = Vector3.up * h;
            var v0 = p - d*a - s*w; var v1 = p + d*a - s*w; var v2 = p + d*a + s*w; var v3 = p - d*a + s*w;
            QN(v0, v1, v1 + du, v0 + du, -s, col); QN(v1, v2, v2 + du, v1 + du, d, col);
            QN(v2, v3, v3 + du, v2 + du, s, col);  QN(v3, v0, v0 + du, v3 + du, -d, col);
            QN(v0 + du, v1 + du, v2 + du, v3 + du, Vector3.up, col);
        };
        var mørk = Col(.16f,.20f,.24f); var dæk = Col(.08f,.08f,.08f);
        // farver is indexed by car number, so it must hold at least as many colours as biler has
        // positions.
        var farver = new[] { Col(.15f,.25f,.55f), Col(.12f,.12f,.13f), Col(.85f,.85f,.86f) };  // blå, sort, hvid
        var biler = new[] { new Vector2(340.97f,-541.23f), new Vector2(340.17f,-546.23f), new Vector2(339.37f,-551.23f) };
        for (int i = 0; i < biler.Length; i++)
        {
            // The base point sits 1.5 cm below the road surface, so the wheel bottoms tuck into
            // it.
            var c = new Vector3(biler[i].x, course.RoadSurfaceY(biler[i].x, biler[i].y) - .015f, biler[i].y);
            var s2 = new Vector3(-d.z, 0, d.x);
            // Wheels sit at ±1.4 along the heading and ±0.8 across, near the corners of the 4.4 ×
            // 1.8 body.
            foreach (float a in new[] { -1.4f, 1.4f }) foreach (float w in new[] { -.8f, .8f })
                kasse(c + d*a + s2*w, .33f, .12f, .66f, dæk);                       // hjul
            // The body spans 0.30 to 1.05 above the base and overlaps the wheel tops at 0.66. The
            // cabin starts at 1.05, shifted 0.2 along -d, and the thin roof sits on the cabin top
            // at 1.05 + 0.55 = 1.60.
            kasse(c + Vector3.up*.30f, 2.2f, .9f, .75f, farver[i]);                    // karrosseri
            kasse(c + Vector3.up*1.05f - d*.2f, 1.2f, .8f, .55f, mørk);                // kabine
            kasse(c + Vector3.up*1.60f - d*.2f, 1.1f, .78f, .06f, farver[i]);          // tag
        }
        }
        // All three cars go into this one mesh.
        Spawn(MakeMesh("PileAlleBiler"), Vector3.zero, Quaternion.identity, parent, "PileAlleBiler");

        V.Clear(); Cc.Clear(); I.Clear();
        // Three short hedge runs with slightly different colours share one mesh; the gaps between
        // their endpoints stay open.
        HedgePoly(new[] { new Vector2(-616.60f, -1203.00f), new Vector2(-617.00f, -1206.50f) },
                  1.3f, 1.6f, false, Col(.30f, .48f, .20f));
        HedgePoly(new[] { new Vector2(-617.20f, -1212.50f), new Vector2(-617.50f, -1215.00f) },
                  1.0f, 1.3f, false, Col(.36f, .52f, .24f));
        HedgePoly(new[] { new Vector2(-617.60f, -1222.00f), new Vector2(-617.90f, -1225.50f) },
                  1.2f, 1.5f, false, Col(.30f, .46f, .20f));
        Spawn(MakeMesh("RughavevejBuske"), Vector3.zero, Quaternion.identity, parent, "RughavevejBuske");

        V.Clear(); Cc.Clear(); I.Clear();
        // Middelrabat med kantsten, der følger kørefeltets overflade, og et rækværk ovenpå.
        {
        // midp is the median's centreline. The kerb is laid along it in 0.5 m pieces, with posts
        // and rails on top.
        var midp = new[] {
            new Vector2(-600.99f, -1251.29f), new Vector2(-600.76f, -1253.27f),
            new Vector2(-600.25f, -1257.24f), new Vector2(-599.70f, -1261.20f),
            new Vector2(-599.14f, -1265.16f), new Vector2(-598.57f, -1269.12f),
            new Vector2(-598.00f, -1273.08f), new Vector2(-597.43f, -1277.04f),
            new Vector2(-596.86f, -1281.00f), new Vector2(-596.29f, -1284.96f),
            new Vector2(-595.72f, -1288.92f) };
        var kantsten = Col(.74f, .74f, .72f);       // kantsten
        var rabat = Col(.50f, .49f, .46f);      // rabattens top
        var tynd = Col(.09f, .09f, .10f);       // tynde stænger og håndliste
        var stærkt = Col(.07f, .07f, .08f);     // kraftige stolper
        // Uses the land-arm height where LandArmSurface reports one, otherwise the road surface,
        // so the kerb follows whichever surface exists at that spot.
        System.Func<Vector2,float> overfladen = pp =>
            course.LandArmSurface(pp.x, pp.y, out float ly) ? ly : course.RoadSurfaceY(pp.x, pp.y);
        // tilbagelagt is the length of all finished segments, and næsteStolpe is the running distance
        // at which the next heavy post is due. Together they keep heavy-post spacing continuous
        // across segment joins; starting næsteStolpe at 0 makes the very first post heavy.
        float tilbagelagt = 0f, næsteStolpe = 0f;
        for (int i0 = 0; i0 + 1 < midp.Length; i0++)
        {
            var A = midp[i0]; var B = midp[i0 + 1];
            float seglen = Vector2.Distance(A, B);
            var dir2 = (B - A) / seglen;
            var s2 = new Vector3(-dir2.y, 0f, dir2.x);
            var nor = new Vector3(dir2.x, 0f, dir2.y);
            // Pieces are 0.5 m with a shorter last one, and the .001 margin stops float drift from
            // adding a near-zero sliver. The first segment is about 1.993 m, so its pieces end at
            // 0.5, 1.0, 1.5 and 1.993.
            for (float a = 0; a < seglen - .001f; a += .5f)
            {
                float b = Mathf.Min(a + .5f, seglen);
                var A2 = A + dir2 * a; var B2 = A + dir2 * b;
                // Heights are sampled only at piece ends, so each piece is a straight slope
                // between them.
                float yA = overfladen(A2), yB = overfladen(B2);
                // The kerb top is 0.13 above the surface and its sides reach 0.10 below it. It is
                // 1.2 m wide, 0.6 each side of the centreline.
                const float hø = .13f;
                var a0 = new Vector3(A2.x, yA, A2.y); var b1 = new Vector3(B2.x, yB, B2.y);
                var p = s2 * .6f; var up = Vector3.up * hø; var ned = Vector3.up * .10f;
                QN(a0 - p + up, a0 + p + up, b1 + p + up, b1 - p + up, Vector3.up, rabat);
                QN(a0 - p - ned, a0 - p + up, b1 - p + up, b1 - p - ned, -s2, kantsten);
                QN(b1 + p - ned, b1 + p + up, a0 + p + up, a0 + p - ned, s2, kantsten);
                // End caps close only the outer ends of the whole strip. The start face goes on
                // the first piece of the first segment, and the end face on the last piece of the
                // last segment (index midp.Length - 2).
                if (i0 == 0 && a == 0) QN(a0 + p - ned, a0 + p + up, a0 - p + up, a0 - p - ned, -nor, kantsten);
                if (i0 == midp.Length - 2 && b >= seglen - .001f) QN(b1 - p - ned, b1 - p + up, b1 + p + up, b1 + p - ned, nor, kantsten);
                // lodrette stænger for hver 12 cm
                for (float t0 = a; t0 < b - .001f; t0 += .12f)
                {
                    var Pt = A + dir2 * t0;
                    // Post height is interpolated between the piece's end heights and raised by hø
                    // so the post stands on the kerb top. Max guards the divide when a piece is
                    // very short.
                    var pos = new Vector3(Pt.x, Mathf.Lerp(yA, yB, (t0 - a) / Mathf.Max(.01f, b - a)) + hø, Pt.y);
                    // The first segment ends at 1.993 m. In the second segment, t0 = 0 gives 1.993
                    // < 2, a thin bar. t0 = 0.12 gives 2.113 ≥ 2, a heavy post, after which the
                    // next heavy post is due at 4.
                    bool kraftig = tilbagelagt + t0 >= næsteStolpe;
                    if (tilbagelagt + t0 >= næsteStolpe) næsteStolpe += 2f;     // hver anden meter en kraftigere og højere stolpe
                    // Heavy posts are 9 cm square and 1.08 tall; thin bars are 2.4 cm square and
                    // 1.0 tall.
                    float halv = kraftig ? .045f : .012f, højd = kraftig ? 1.08f : 1.0f;
                    var farve = kraftig ? stærkt : tynd;
                    var l0 = pos - nor * halv - s2 * halv; var r0 = pos + nor * halv - s2 * halv;
                    var r1 = pos + nor * halv + s2 * halv; var l1 = pos - nor * halv + s2 * halv;
                    var o = Vector3.up * højd;
                    QN(l0, l0 + o, r0 + o, r0, -s2, farve);
                    QN(r1, r1 + o, l1 + o, l1, s2, farve);
                    QN(l1, l1 + o, l0 + o, l0, -nor, farve);
                    QN(r0, r0 + o, r1 + o, r1, nor, farve);
                }
                // vandrette lister forneden og foroven
                foreach (float ez in new[] { .10f, .94f })
                {
                    var c0 = a0 + up + Vector3.up * ez;
                    var c1 = b1 + up + Vector3.up * ez;
                    var s = s2 * .02f; var ft = Vector3.up * .05f;
                    QN(c0 - s, c0 - s + ft, c1 - s + ft, c1 - s, -s2, tynd);
                    QN(c1 + s, c1 + s + ft, c0 + s + ft, c0 + s, s2, tynd);
                    QN(c0 - s + ft, c0 + s + ft, c1 + s + ft, c1 - s + ft, Vector3.up, tynd);
                }
            }
            // Adding the segment length only after its loop keeps tilbagelagt + t0 a distance along
            // the whole median.
            tilbagelagt += seglen;
        }
        Spawn(MakeMesh("ToftegaardMidterrabat"), Vector3.zero, Quaternion.identity, parent, "ToftegaardMidterrabat");
        }

        V.Clear(); Cc.Clear(); I.Clear();
        // Teglfliser i en 2 m bred bræmme på polygonens yderside; ligger på banearmen, hvor den findes.
        {
        // kant is the edge the tiles run along. kcentrum is used only to decide which side is
        // outward.
        var kant = new[] {
            new Vector2(-813.8f,-2107.6f), new Vector2(-829.8f,-2142.2f),
            new Vector2(-789.8f,-2170.2f) };
        var kcentrum = new Vector2(-800, -2135);
        // Walks outward from p in 0.5 m steps up to ChunkSize and returns the first land-arm
        // height found, plus .135. If there is none, it uses the terrain at p plus .02. The search
        // can therefore pick up an arm surface beyond the tile itself.
        System.Func<Vector2,Vector2,float> gulvEllerTerræn = (p,ud) =>
        {
            for (float a = 0; a < ChunkSize; a += .5f)
            {
                var q = p + ud * a;
                if (course.LandArmSurface(q.x, q.y, out float ly)) return ly + .135f;
            }
            return GroundAt(p.x, p.y) + .02f;
        };
        for (int g = 0; g + 1 < kant.Length; g++)
        {
            var A = kant[g]; var B = kant[g + 1];
            float gseg = Vector2.Distance(A, B); var dir = (B - A) / gseg;
            var nor = new Vector2(-dir.y, dir.x);
            // The left-hand normal is flipped when it points toward kcentrum, judged from the
            // segment midpoint, so the band always grows away from that point.
            if (Vector2.Dot(nor, .5f * (A + B) - kcentrum) < 0) nor = -nor;
            for (float p = 0; p < gseg - .001f; p += .5f)
            {
                float pend = Mathf.Min(p + .5f, gseg);
                // q runs 0 to 1.5 in 0.5 steps, giving four 0.5 m rows that fill the 2 m band.
                for (float q = 0; q < 2f; q += .5f)
                {
                    var a0 = A + dir * p + nor * q;
                    var a1 = A + dir * pend + nor * q;
                    var a2 = A + dir * pend + nor * (q + .5f);
                    var a3 = A + dir * p + nor * (q + .5f);
                    // Each tile is laid flat at the height sampled at its centre.
                    float t = gulvEllerTerræn.Invoke(.25f * (a0 + a1 + a2 + a3), nor);
                    // Hash is keyed by tile index along the segment, row index plus 10 per
                    // segment, and 83. For example, p = 1.5, q = 1.0 in segment 1 gives (3, 12,
                    // 83). The result scales all three colour channels alike.
                    float tone = .88f + .18f * Hash((int)(p * 2 + .5f), (int)(q * 2 + .5f) + 10 * g, 83);
                    QN(new Vector3(a0.x, t, a0.y), new Vector3(a3.x, t, a3.y),
                       new Vector3(a2.x, t, a2.y), new Vector3(a1.x, t, a1.y), Vector3.up,
                       Col(.58f * tone, .27f * tone, .20f * tone));
                }
            }
        }
        }
        Spawn(MakeMesh("GenmabTeglfliser"), Vector3.zero, Quaternion.identity, parent, "GenmabTeglfliser");

        // linje and stikvej are fence polylines that the gate and low pillars use again further
        // down.
        var linje = new[] { new Vector2(323.90f, -524.00f), new Vector2(324.10f, -518.00f), new Vector2(325.60f, -508.00f),
                            new Vector2(326.40f, -502.00f), new Vector2(327.00f, -497.40f) };
        var stikvej = new[] { new Vector2(323.80f, -492.10f), new Vector2(320.00f, -491.90f),
                              new Vector2(310.00f, -490.40f), new Vector2(296.00f, -488.90f) };
        L = course.TotalLength;
        V.Clear(); Cc.Clear(); I.Clear();
        SteelFencePoly(linje, 2, true);
        SteelFencePoly(stikvej, 2, true);
        Spawn(MakeMesh("SoendermarkHegn"), Vector3.zero, Quaternion.identity, parent, "SoendermarkHegn");

        // Gitter på lav hæk langs vejen mod Pile Allé og videre mod Valby Langgade.
        var nordgitter = new[] { new Vector2(323.90f, -524.00f), new Vector2(308.30f, -600.00f),
                                 new Vector2(283.20f, -760.00f), new Vector2(277.60f, -794.30f),
                                 new Vector2(275.60f, -805.70f), new Vector2(274.00f, -809.70f) };
        V.Clear(); Cc.Clear(); I.Clear();
        // Hedge and fence share one polyline and one mesh. The fence's last argument, .6, matches
        // the hedge's first size argument.
        HedgePoly(nordgitter, .6f, .7f, true, null);
        SteelFencePoly(nordgitter, 1.5f, true, .6f);
        Spawn(MakeMesh("SoendermarkGitterPileAlle"), Vector3.zero, Quaternion.identity, parent, "SoendermarkGitterPileAlle");
        // sydgitter begins at nordgitter's last point, so the two runs meet end to start.
        var sydgitter = new[] {
            new Vector2(274.0f,-809.7f), new Vector2(272.2f,-814.7f), new Vector2(268.0f,-820.7f),
            new Vector2(257.0f,-830.3f), new Vector2(236.9f,-841.1f), new Vector2(196.4f,-858.3f),
            new Vector2(165.3f,-869.6f), new Vector2( 60.1f,-904.7f), new Vector2( 22.1f,-917.4f),
            new Vector2(  9.8f,-921.6f), new Vector2(-24.1f,-931.2f), new Vector2(-127.8f,-960.9f),
            new Vector2(-145.5f,-966.0f) };
        V.Clear(); Cc.Clear(); I.Clear();
        HedgePoly(sydgitter, .6f, .7f, true, null);
        SteelFencePoly(sydgitter, 1.5f, true, .6f);
        Spawn(MakeMesh("SoendermarkGitterValbyLanggade"), Vector3.zero, Quaternion.identity, parent, "SoendermarkGitterValbyLanggade");
        V.Clear(); Cc.Clear(); I.Clear();
        // Both pillar meshes are built once and reused by every pil call.
        var pilH = VolMesh(SmPilleVol(true), "SoendermarkPortPille");
        var pilL = VolMesh(SmPilleVol(false), "SoendermarkPille");
        // The yaw Atan2(dir.x, dir.y) turns local +z onto dir; dir (1, 0) gives 90°. The offset (w
        // + 2) * .125 is applied along local -x and -z after rotation: 0.875 for w = 5, 0.625 for
        // w = 3. Each pillar is spawned 1 below the ground at p, at half scale.
        System.Action<Mesh,Vector2,Vector2,int> pil = (m, p, dir, w) =>
        {
            float ry = Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
            var rot = Quaternion.Euler(0, ry, 0);
            var off = rot * new Vector3(-(w + 2) * .125f, 0, -(w + 2) * .125f);
            var go = Spawn(m, new Vector3(p.x, GroundAt(p.x, p.y) - 1f, p.y) + off, rot, parent, m.name);
            go.transform.localScale = Vector3.one * .5f;
        };
        V.Clear(); Cc.Clear(); I.Clear();
        // These two fence runs share one mesh.
        SteelFencePoly(new[] { new Vector2(268.90f, -852.60f), new Vector2(247.50f, -861.30f) }, 2.5f, true);
        SteelFencePoly(new[] { new Vector2(274.60f, -853.40f), new Vector2(285.80f, -857.80f) }, 2.2f, true);
        Spawn(MakeMesh("CarlsbergHegn"), Vector3.zero, Quaternion.identity, parent, "CarlsbergHegn");
        V.Clear(); Cc.Clear(); I.Clear();
        // Hvid mur med hæk foran, buske og en parkeringsbås med hvide striber.
        HedgePoly(new[] { new Vector2(151.8f, -896.5f), new Vector2(144.3f, -899.1f), new Vector2(136.7f, -901.8f) },
                  .45f, 2.4f, false, Col(.90f, .90f, .88f));
        HedgePoly(new[] { new Vector2(151.6f, -896.8f), new Vector2(144.3f, -899.3f), new Vector2(136.9f, -901.9f) },
                  1.05f, 1.6f, false, Col(.34f, .50f, .22f));
        HedgePoly(new[] { new Vector2(127.5f, -904.0f), new Vector2(119.5f, -906.6f) }, 1.4f, .9f, false, null);
        {
        var asfalt = Col(.36f, .36f, .38f);
        var streg = Col(.92f, .92f, .90f);
        // These are the bay's four corners. The loop below walks the 1 m cells of a box that
        // encloses them.
        var bed = new[] { new Vector2(120.5f, -908.0f), new Vector2(133.0f, -904.5f),
                          new Vector2(137.5f, -928.0f), new Vector2(124.0f, -933.0f) };
        for (float x = 119f; x < 139f; x++)
            for (float z = -934f; z < -903f; z++)
            {
                // A cell is kept only if its centre is inside the bay. It lies flat at the ground
                // height of that centre plus .06.
                if (!InPolyV(bed, x + .5f, z + .5f)) continue;
                float y = GroundAt(x + .5f, z + .5f) + .06f;
                // z is whole, so Repeat(z + 934, 2.5) < .15 holds only when z + 934 is a multiple
                // of 5 (z = -934, -929, -924 and so on). Stripe cells are further limited to
                // columns x ≤ 122 and x ≥ 134.
                bool stribe = Mathf.Repeat(z + 934f, 2.5f) < .15f && (x < 123f || x > 133f);
                QN(new Vector3(x, y, z), new Vector3(x, y, z + 1f), new Vector3(x + 1f, y, z + 1f),
                   new Vector3(x + 1f, y, z), Vector3.up, stribe ? streg : asfalt);
            }
        Spawn(MakeMesh("ValbyLanggadeBed"), Vector3.zero, Quaternion.identity, parent, "ValbyLanggadeBed");
        }
        V.Clear(); Cc.Clear(); I.Clear();
        L = course.TotalLength;
        // The gap between 104.6,-912.0 and 102.4,-912.7 is closed by the gate fence spawned next,
        // which uses exactly those two points.
        BrickWallPoly(new[] { new Vector2(118.6f, -907.2f), new Vector2(106.3f, -911.4f), new Vector2(104.6f, -912.0f) },
                      0f, 2.3f, false, .80f, .68f, .46f, Col(.74f, .62f, .42f), true);
        BrickWallPoly(new[] { new Vector2(102.4f, -912.7f), new Vector2(91.3f, -916.5f), new Vector2(74.0f, -922.4f) },
                      0f, 2.3f, false, .80f, .68f, .46f, Col(.74f, .62f, .42f), true);
        Spawn(MakeMesh("ValbyLanggadeMur"), Vector3.zero, Quaternion.identity, parent, "ValbyLanggadeMur");
        V.Clear(); Cc.Clear(); I.Clear();
        SteelFencePoly(new[] { new Vector2(104.6f, -912.0f), new Vector2(102.4f, -912.7f) }, 2f, true);
        Spawn(MakeMesh("ValbyLanggadeLaage"), Vector3.zero, Quaternion.identity, parent, "ValbyLanggadeLaage");
        V.Clear(); Cc.Clear(); I.Clear();
        // Hvidt stakit løftet op til banearmens højde.
        course.LandArmSurface(-180f, -979f, out float armY);
        // The lift is the arm height plus .12, minus the terrain near the fence middle, plus .15,
        // clamped at 0. For example, armY 3.0 over ground 2.0 lifts the fence 1.27.
        SteelFencePoly(new[] { new Vector2(-170.5f, -988.9f), new Vector2(-186.5f, -988.2f) }, 1.1f, false,
                       Mathf.Max(0f, armY + .12f - GroundAt(-178f, -988.6f) + .15f), Col(.95f, .95f, .93f));
        Spawn(MakeMesh("ValbyLanggadeStakit"), Vector3.zero, Quaternion.identity, parent, "ValbyLanggadeStakit");
        V.Clear(); Cc.Clear(); I.Clear();
        // Gate pillars stand at the end of linje, facing along its last segment, and at the start
        // of stikvej, facing along its first.
        pil(pilH, linje[linje.Length - 1], linje[linje.Length - 1] - linje[linje.Length - 2], 5);
        pil(pilH, stikvej[0], stikvej[1] - stikvej[0], 5);
        // The direction (1, -0.39) matches the fence run from 274.6,-853.4 to 285.8,-857.8, which
        // is (11.2, -4.4).
        pil(pilL, new Vector2(276.2f, -854), new Vector2(1, -0.39f), 3);
        pil(pilL, new Vector2(281.6f, -856.2f), new Vector2(1, -0.39f), 3);

        // Lave piller for hver 6 m langs hegnene, dog ikke tæt på portpillerne.
        foreach (var ln in new[] { linje, stikvej })
        {
            // d is the distance walked to the current segment's start, and next is the distance of
            // the next pillar. Both carry over segment joins, so the 6 m spacing runs along the
            // whole line. On linje the first segment is about 6.003 m, so the first pillar lands
            // at fraction 0.999, near 324.10,-518.00.
            float d = 0, next = 6;
            for (int k = 0; k + 1 < ln.Length; k++)
            {
                var A = ln[k]; var B = ln[k + 1];
                float seglen = Vector2.Distance(A, B);
                while (next <= d + seglen)
                {
                    var p = A + (B - A) * ((next - d) / seglen);
                    // Pillars within 3 m of either gate pillar are skipped, but next still
                    // advances, so the spacing is kept.
                    if (Vector2.Distance(p, linje[linje.Length-1]) > 3 && Vector2.Distance(p, stikvej[0]) > 3)
                        pil(pilL, p, B - A, 3);
                    next += 6;
                }
                d += seglen;
            }
        }
    }

    /// <summary>
    /// Builds a garden wall with a gated opening, a steel fence, a bus shelter, two houses and a
    /// garden gate run.
    /// </summary>
    void BuildRunddel(Transform parent)
    {
        var hvid = Col(.95f, .95f, .92f);
        L = course.TotalLength;
        V.Clear(); Cc.Clear(); I.Clear();
        // The first run ends at 356.6,-69.8 and the second starts at 354.6,-67.8. The gap between
        // them is the opening, flanked by the pillars below.
        BrickWallPoly(new[] { new Vector2(381.6f, -73.4f), new Vector2(356.6f, -69.8f) }, 0f, 2.3f, true, .86f, .46f, .24f, hvid, false);
        BrickWallPoly(new[] { new Vector2(354.6f, -67.8f), new Vector2(353.4f, -66.2f),
                              new Vector2(353.4f, -63.9f) }, 0f, 2.3f, false, .86f, .46f, .24f, hvid, false);
        BrickWallPoly(new[] { new Vector2(353.4f, -8.1f), new Vector2(355.7f, -10.3f), new Vector2(405.1f, -17.7f) },
                      0f, 2.3f, false, .86f, .46f, .24f, hvid, false);
        Spawn(MakeMesh("HaveMur"), Vector3.zero, Quaternion.identity, parent, "HaveMur");

        V.Clear(); Cc.Clear(); I.Clear();
        var pille = new Vol(2, 6, 2);
        // Fills all 2 × 6 × 2 cells, with ix & 1 and ix >> 1 stepping through (0,0), (1,0), (0,1)
        // and (1,1). Index 5 on the middle axis is white. The rest take the brick colour with a
        // per-cell fourth Col argument from Hash.
        for (int z = 0; z < 6; z++)
            for (int ix = 0; ix < 4; ix++)
                pille.Set(ix & 1, z, ix >> 1, (z == 5) ? hvid
                    : Col(.86f, .46f, .24f, .95f + .10f * Hash(ix, z, 7)));
        var pilHave = VolMesh(pille, "HaveLaagePille");
        // Lågepiller på hver side af åbningen i muren.
        foreach (var p in new[] { new Vector2(356.6f, -69.8f), new Vector2(354.6f, -67.8f) })
            Spawn(pilHave, new Vector3(p.x, GroundAt(p.x, p.y) - .5f, p.y), Quaternion.identity, parent, "HaveLaagePille");
        L = course.TotalLength;
        V.Clear(); Cc.Clear(); I.Clear();
        // The fence starts at 353.1,-66.2, 0.3 from the second wall run's point at 353.4,-66.2.
        SteelFencePoly(new[] { new Vector2(353.1f, -66.2f), new Vector2(334.5f, -63.0f), new Vector2(334.7f, -60.5f) }, 2f, false);
        Spawn(MakeMesh("HaveStaalhegn"), Vector3.zero, Quaternion.identity, parent, "HaveStaalhegn");

        // Busskur ved vejkanten.
        V.Clear(); Cc.Clear(); I.Clear();
        {
            var mesh = VolMesh(BusShelterVol(), "Busskur");
            // The shelter is set 0.1 above the road at that spot, lowered 0.5, turned -6° and
            // spawned at half scale.
            var pos = new Vector3(425.5f, course.RoadSurfaceY(425.5f, -64.6f) + .1f - .5f, -64.6f);
            var go = Spawn(mesh, pos, Quaternion.Euler(0, -6f, 0), parent, "Busskur");
            go.transform.localScale = Vector3.one * .5f;
        }
        // Husene placeres på terrænet midt i deres udstrækning.
        System.Action<Mesh,float,float,float,float,string> placer = (m, xmin, xmax, zmin, zmax, name) =>
        {
            float x = .5f * (xmin + xmax), z = .5f * (zmin + zmax);
            Spawn(m, new Vector3(x, GroundAt(x, z) - 1f + .05f, z), Quaternion.identity, parent, name);
        };
        placer.Invoke(VolMesh(OrangeHouseVol(80, 24), "RunddelHusNord"), 319f, 361f, -25f, -11f, "RunddelHusNord");
        placer.Invoke(VolMesh(OrangeHouseVol(72, 24), "RunddelHusSyd"), 319f, 357f, -60f, -46f, "RunddelHusSyd");
        float x0 = 316f, x1 = 318f, z0 = -46.5f, z1 = -26.5f;
        // The 20 m span gives RoundToInt(20 × 2) = 40, which is passed to HaveGateVol. The gate is
        // centred at (317, -36.5), between the two houses' z ranges.
        var portMesh = VolMesh(HaveGateVol(Mathf.RoundToInt((z1 - z0) * 2f)), "HavePort");
        placer.Invoke(portMesh, x0, x1, z0, z1, "HavePort");
    }
}
