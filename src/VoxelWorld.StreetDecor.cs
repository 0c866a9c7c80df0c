using UnityEngine;
using UnityEngine.Rendering;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>Hvidovrevejs helle + brolagt P-plads med striber + hæk.</summary>
    void BuildHolbaekPynt(Transform parent)
    {
        // Returns before touching the lists, so nothing at all is spawned when course.Kbh is
        // false.
        if (!course.Kbh) return;
        V.Clear(); Cc.Clear(); I.Clear();
        Color32 stone = Col(0.58f, 0.57f, 0.55f, 1f), stoneD = Col(0.80f, 0.79f, 0.76f, 1f);
        Vector2[] A = HolbaekKryds.HelleV, B = HolbaekKryds.HelleO;
        // A[i] and B[i] are paired as cross-sections, and extra points in the longer array are
        // ignored. HelleYV and HelleYO must hold at least n entries. With fewer than two pairs, no
        // quad is emitted, but Spawn still runs.
        int n = Mathf.Min(A.Length, B.Length);
        for (int i = 0; i + 1 < n; i++)
        {
            // The stored heights get +0.15 here and another +0.15 on the top face. The top
            // therefore sits 0.30 above HelleYV/HelleYO, and the curb faces run from 0.05 to 0.30
            // above them.
            float ya0 = HolbaekKryds.HelleYV[i] + 0.15f, yb0 = HolbaekKryds.HelleYO[i] + 0.15f;
            float yb1 = HolbaekKryds.HelleYO[i + 1] + 0.15f, ya1 = HolbaekKryds.HelleYV[i + 1] + 0.15f;
            Vector3 p0 = new Vector3(A[i].x, ya0, A[i].y), p1 = new Vector3(B[i].x, yb0, B[i].y);
            Vector3 p2 = new Vector3(B[i + 1].x, yb1, B[i + 1].y), p3 = new Vector3(A[i + 1].x, ya1, A[i + 1].y);
            QN(p0 + Vector3.up * 0.15f, p1 + Vector3.up * 0.15f, p2 + Vector3.up * 0.15f, p3 + Vector3.up * 0.15f, Vector3.up, stone);
            // Crossing up with the edge direction gives a horizontal perpendicular, which is
            // flipped if it points toward the other edge. Example: p0=(0,0,0), p3=(0,0,1) and
            // p1=(1,0,0) give (1,0,0), which has a positive dot with p1-p0, so it becomes
            // (-1,0,0), facing away.
            Vector3 sa = Vector3.Cross(Vector3.up, p3 - p0).normalized; if (Vector3.Dot(sa, p1 - p0) > 0) sa = -sa;
            QN(p0 - Vector3.up * 0.1f, p0 + Vector3.up * 0.15f, p3 + Vector3.up * 0.15f, p3 - Vector3.up * 0.1f, sa, stoneD);
            Vector3 sb = Vector3.Cross(Vector3.up, p2 - p1).normalized; if (Vector3.Dot(sb, p0 - p1) > 0) sb = -sb;
            QN(p1 - Vector3.up * 0.1f, p1 + Vector3.up * 0.15f, p2 + Vector3.up * 0.15f, p2 - Vector3.up * 0.1f, sb, stoneD);
            // End caps close the strip only at its first and last segment. With exactly two pairs,
            // both tests are true, but the ternaries pick the i == 0 corners, so only the start
            // cap is drawn.
            if (i == 0 || i + 2 == n)
            {
                Vector3 e0 = i == 0 ? p0 : p3, e1 = i == 0 ? p1 : p2;
                Vector3 se = Vector3.Cross(Vector3.up, e1 - e0).normalized;
                // The cap normal is flipped to point away from the neighbouring cross-section, out
                // of the strip.
                if (Vector3.Dot(se, i == 0 ? p3 - p0 : p0 - p3) > 0) se = -se;
                QN(e0 - Vector3.up * 0.1f, e0 + Vector3.up * 0.15f, e1 + Vector3.up * 0.15f, e1 - Vector3.up * 0.1f, se, stoneD);
            }
        }
        Spawn(MakeMesh("HvidovrevejHelle"), Vector3.zero, Quaternion.identity, parent, "HvidovrevejHelle", true);

        // Brolægning på P-Plads + striber
        V.Clear(); Cc.Clear(); I.Clear();
        Vector2[] P = HolbaekKryds.PPlads;
        // The bounding box starts from ±1e9 sentinels. An empty PPlads leaves x0 > x1 and z0 > z1,
        // so the tile loops never run.
        float x0 = 1e9f, x1 = -1e9f, z0 = 1e9f, z1 = -1e9f;
        foreach (Vector2 v in P) { x0 = Mathf.Min(x0, v.x); x1 = Mathf.Max(x1, v.x); z0 = Mathf.Min(z0, v.y); z1 = Mathf.Max(z1, v.y); }
        // Even-odd ray test: edges crossed to the +x side of (x, z) are counted, and an odd count
        // means inside. An edge is used only when it straddles z, so P[j].y - P[i].y is never zero
        // in the division.
        System.Func<float, float, bool> Inside = (x, z) => {
            bool inside = false;
            for (int i = 0, j = P.Length - 1; i < P.Length; j = i++)
                if (P[i].y > z != P[j].y > z && x < (P[j].x - P[i].x) * (z - P[i].y) / (P[j].y - P[i].y) + P[i].x) inside = !inside;
            return inside;
        };
        Color32 sst = Col(0.40f, 0.40f, 0.41f, 1f), sln = Col(0.90f, 0.90f, 0.88f, 1f);
        // The start is snapped down to a multiple of 2, so tiles sit on one fixed 2 m grid. A tile
        // is kept only when its centre (x+1, z+1) lies inside the polygon.
        for (float x = Mathf.Floor(x0 / 2f) * 2f; x < x1; x += 2f)
            for (float z = Mathf.Floor(z0 / 2f) * 2f; z < z1; z += 2f)
                if (Inside(x + 1f, z + 1f))
                {
                    // Each tile takes the ground height at its own centre plus 0.10, so
                    // neighbouring tiles can differ in height on slopes.
                    float yy = GroundAt(x + 1f, z + 1f) + 0.10f;
                    QN(new Vector3(x, yy, z), new Vector3(x, yy, z + 2f), new Vector3(x + 2f, yy, z + 2f), new Vector3(x + 2f, yy, z), Vector3.up, sst);
                    // Repeat(z, 12) < 2 selects one row in six, i.e. every 12 m. The two extra
                    // tests need the polygon to reach 4 m beyond the tile centre on both sides in
                    // z. The inner loop runs exactly once per tile (2 < 2.5), giving one 0.12 m
                    // stripe on the tile's low-x edge, 0.01 above the paving.
                    if (Mathf.Repeat(z, 12f) < 2f && Inside(x + 1f, z - 3f) && Inside(x + 1f, z + 5f))
                        for (float d = x; d < x + 2f; d += 2.5f)
                            QN(new Vector3(d, yy + 0.01f, z), new Vector3(d, yy + 0.01f, z + 2f), new Vector3(d + 0.12f, yy + 0.01f, z + 2f), new Vector3(d + 0.12f, yy + 0.01f, z), Vector3.up, sln);
                }
        Spawn(MakeMesh("HvidovrevejPPlads"), Vector3.zero, Quaternion.identity, parent, "HvidovrevejPPlads", true);

        // Hæk
        V.Clear(); Cc.Clear(); I.Clear();
        // The three greens are cycled by the running box counter ti, so adjacent boxes differ in
        // colour.
        Color[] hk = { new Color(0.20f, 0.40f, 0.12f), new Color(0.24f, 0.46f, 0.14f), new Color(0.17f, 0.35f, 0.11f) };
        Vector2[] H = HolbaekKryds.Haek;
        int ti = 0;
        for (int i = 0; i + 1 < H.Length; i++)
        {
            Vector2 a = H[i], b = H[i + 1];
            // A repeated point gives len 0; the step loop then does not run, so that segment adds
            // nothing.
            float len = (b - a).magnitude;
            Vector2 fwd = (b - a) / len, rgt = new Vector2(-fwd.y, fwd.x);
            // Boxes are placed every 0.5 m, with centres 0.25 m in. Each box is 0.52 m long, so
            // neighbours overlap by 0.02 m, and 0.9 m wide.
            for (float s = 0; s < len; s += 0.5f)
            {
                Vector2 c = a + fwd * (s + 0.25f);
                float gy = GroundAt(c.x, c.y);
                // Height is 1.1 plus 0.2 times a Hash of the running index, so it varies box by
                // box but is the same on every build.
                float hh = 1.1f + 0.2f * Hash(ti, 3, 9);
                Color32 cc = Col(hk[ti % 3].r, hk[ti % 3].g, hk[ti % 3].b, 1f);
                Vector2 L0 = c - fwd * 0.26f - rgt * 0.45f, L1 = c + fwd * 0.26f - rgt * 0.45f, L2 = c + fwd * 0.26f + rgt * 0.45f, L3 = c - fwd * 0.26f + rgt * 0.45f;
                Vector3 q0 = new Vector3(L0.x, gy, L0.y), q1 = new Vector3(L1.x, gy, L1.y), q2 = new Vector3(L2.x, gy, L2.y), q3 = new Vector3(L3.x, gy, L3.y);
                Vector3 up = Vector3.up * hh;
                QN(q0 + up, q1 + up, q2 + up, q3 + up, Vector3.up, cc);
                Vector3 eR = new Vector3(rgt.x, 0, rgt.y);
                // The long sides pass 0.85 to Shade and the ends 0.75, while the top keeps the
                // plain colour cc.
                QN(q0, q0 + up, q1 + up, q1, -eR, Shade(cc, 0.85f));
                QN(q3, q3 + up, q2 + up, q2, eR, Shade(cc, 0.85f));
                QN(q1, q1 + up, q2 + up, q2, new Vector3(fwd.x, 0, fwd.y), Shade(cc, 0.75f));
                QN(q0, q0 + up, q3 + up, q3, -new Vector3(fwd.x, 0, fwd.y), Shade(cc, 0.75f));
                ti++;
            }
        }
        Spawn(MakeMesh("HvidovrevejHaek"), Vector3.zero, Quaternion.identity, parent, "HvidovrevejHaek", true);
        // Clearing again leaves the lists empty for whatever builds next.
        V.Clear(); Cc.Clear(); I.Clear();
    }

    /// <summary>Metalgelænder langs en polylinje: to vandrette rør, tætte tremmer, stolper hver 2,5 m og en lys flise på den ene side.</summary>
    void MetalRail(Vector2[] P)
    {
        // rm is used for the tubes and posts, and the slightly darker rmd for the pickets.
        Color32 rm = Col(0.24f, 0.29f, 0.34f, 1f), rmd = Col(0.18f, 0.22f, 0.26f, 1f);
        for (int i = 0; i + 1 < P.Length; i++)
        {
            Vector2 a = P[i], b = P[i + 1];
            // Segments shorter than 0.01 m are skipped before the division by len.
            float len = (b - a).magnitude; if (len < 0.01f) continue;
            Vector2 f = (b - a) / len;
            // rt is f turned a quarter to the left in x/z; f=(1,0) gives rt=(0,0,1).
            Vector3 rt = new Vector3(-f.y, 0, f.x);
            // Q returns the point d metres along the segment, lifted 0.12 above
            // course.RoadSurfaceY, so every part follows the road height.
            Vector3 Q(float d)
            {
                Vector2 p = a + f * d;
                return new Vector3(p.x, course.RoadSurfaceY(p.x, p.y) + 0.12f, p.y);
            }
            for (float d = 0; d < len; d += 0.5f)
            {
                // The last piece is clipped to len. For len 1.2, the pieces are 0–0.5, 0.5–1.0 and
                // 1.0–1.2.
                float d2 = Mathf.Min(d + 0.5f, len);
                Vector3 q0 = Q(d), q1 = Q(d2);
                // There are two tubes, 0.06 tall, at 1.05 and 0.12 above the base. Each is two
                // coplanar quads with opposite normals so it shows from both sides, plus a 0.06 m
                // wide top strip.
                foreach (float hh in new[] { 1.05f, 0.12f })
                {
                    QN(q0 + Vector3.up * hh, q0 + Vector3.up * (hh + 0.06f), q1 + Vector3.up * (hh + 0.06f), q1 + Vector3.up * hh, rt, rm);
                    QN(q0 + Vector3.up * hh, q0 + Vector3.up * (hh + 0.06f), q1 + Vector3.up * (hh + 0.06f), q1 + Vector3.up * hh, -rt, rm);
                    QN(q0 + Vector3.up * (hh + 0.06f) - rt * 0.03f, q0 + Vector3.up * (hh + 0.06f) + rt * 0.03f, q1 + Vector3.up * (hh + 0.06f) + rt * 0.03f, q1 + Vector3.up * (hh + 0.06f) - rt * 0.03f, Vector3.up, rm);
                }
                // Picket spacing of 0.13 restarts at every piece, so one piece gets pickets at 0,
                // 0.13, 0.26 and 0.39, and the next starts at 0.5.
                for (float s = d; s < d2; s += 0.13f)
                {
                    Vector3 tt = Q(s);
                    Vector3 st = new Vector3(f.x, 0, f.y) * 0.025f;
                    QN(tt - st, tt - st + Vector3.up * 1.08f, tt + st + Vector3.up * 1.08f, tt + st, rt, rmd);
                    QN(tt - st, tt - st + Vector3.up * 1.08f, tt + st + Vector3.up * 1.08f, tt + st, -rt, rmd);
                }
                // fp picks the side of rt facing the fixed x/z point written here. A pale strip 3
                // m wide is laid on that side, 0.004 below the rail base.
                Vector3 fp = Vector3.Dot(rt, new Vector3(-3150f, 0, -2605f) - q0) > 0 ? rt : -rt;
                QN(q0 - Vector3.up * 0.004f, q0 + fp * 3f - Vector3.up * 0.004f, q1 + fp * 3f - Vector3.up * 0.004f, q1 - Vector3.up * 0.004f, Vector3.up, Col(0.78f, 0.75f, 0.7f, 1f));
                // d grows in exact 0.5 steps, so posts fall on every fifth piece start: 0, 2.5,
                // 5.0 and so on.
                if (Mathf.Repeat(d, 2.5f) < 0.01f || d == 0f)
                {
                    Vector3 r = q0;
                    Vector3 st = new Vector3(f.x, 0, f.y) * 0.05f;
                    Vector3 et = rt * 0.05f;
                    // Each post is 0.1 m square and 1.15 m high. Only its two faces parallel to
                    // the rail are emitted.
                    QN(r - st - et, r - st - et + Vector3.up * 1.15f, r + st - et + Vector3.up * 1.15f, r + st - et, -rt, rm);
                    QN(r - st + et, r - st + et + Vector3.up * 1.15f, r + st + et + Vector3.up * 1.15f, r + st + et, rt, rm);
                }
            }
        }
    }

    /// <summary>Caféplads: grå cirkulær flade med lav lys kant, en bue af lave blokke og caféborde med parasoller, stole og gæster.</summary>
    void BuildCafeer(Transform parent)
    {
        // Builds when course.Kbh is true or when course.route is 2.
        if (!course.Kbh && course.route != 2) return;
        V.Clear(); Cc.Clear(); I.Clear();
        // Blok emits five faces of an axis-aligned box and skips the bottom. lo must be the
        // minimum corner on every axis, which is why callers with unknown order use
        // Vector3.Min/Max.
        System.Action<Vector3, Vector3, Color32> Blok = (lo, hi, c) => {
            float xa = lo.x, xb = hi.x, ya = lo.y, yb = hi.y, za = lo.z, zb = hi.z;
            QN(new Vector3(xa, ya, za), new Vector3(xa, yb, za), new Vector3(xb, yb, za), new Vector3(xb, ya, za), Vector3.back, c);
            QN(new Vector3(xb, ya, zb), new Vector3(xb, yb, zb), new Vector3(xa, yb, zb), new Vector3(xa, ya, zb), Vector3.forward, c);
            QN(new Vector3(xa, ya, zb), new Vector3(xa, yb, zb), new Vector3(xa, yb, za), new Vector3(xa, ya, za), Vector3.left, c);
            QN(new Vector3(xb, ya, za), new Vector3(xb, yb, za), new Vector3(xb, yb, zb), new Vector3(xb, ya, zb), Vector3.right, c);
            QN(new Vector3(xa, yb, za), new Vector3(xa, yb, zb), new Vector3(xb, yb, zb), new Vector3(xb, yb, za), Vector3.up, c);
        };
        // Cirkulær flade med lav lys kant på den ene side
        Vector2 wc = new Vector2(-843.82f, 438.7f);
        // Taking the higher of ground and road at the centre, plus 0.1, keeps the flat disc above
        // both at that point.
        float wy = Mathf.Max(GroundAt(wc.x, wc.y), course.RoadSurfaceY(wc.x, wc.y)) + 0.1f;
        Color32 wgr = Col(0.36f, 0.36f, 0.37f, 1f), wwT = Col(0.86f, 0.86f, 0.83f, 1f);
        // 40 wedges of 9° each with radius 13.5. Each wedge is one quad with c0 given twice, so it
        // is a single triangle slice.
        for (int i = 0; i < 40; i++)
        {
            float a0 = i * Mathf.PI * 2f / 40f, a1 = (i + 1) * Mathf.PI * 2f / 40f;
            Vector3 c0 = new Vector3(wc.x, wy, wc.y);
            Vector3 e0 = c0 + new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * 13.5f;
            Vector3 e1 = c0 + new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * 13.5f;
            QN(c0, e1, e0, c0, Vector3.up, wgr);
            // 57.29578 converts radians to degrees. Mid-angles are (i+0.5)·9°, so wedges 11
            // (103.5°) through 28 (256.5°) get the edge.
            float mid = (a0 + a1) * 0.5f * 57.29578f;
            if (mid > 100f && mid < 260f)                              // kanten kun mellem 100 og 260 grader
            {
                Vector3 i0 = c0 + new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * 13.3f;
                Vector3 i1 = c0 + new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * 13.3f;
                Vector3 o0 = new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0)) * 0.22f, o1 = new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1)) * 0.22f;
                // The edge straddles radius 13.3, from 13.08 to 13.52 (±0.22), and is 0.65 tall.
                // sh points outward and the second face points back to the centre.
                Vector3 up = Vector3.up * 0.65f, sh = (i0 + i1 - 2f * c0).normalized;
                QN(i0 + o0, i0 + o0 + up, i1 + o1 + up, i1 + o1, sh, wwT);
                QN(i1 - o1, i1 - o1 + up, i0 - o0 + up, i0 - o0, (2f * c0 - i0 - i1).normalized, wwT);
                QN(i0 - o0 + up, i0 + o0 + up, i1 + o1 + up, i1 - o1 + up, Vector3.up, wwT);
            }
            // Even wedges below 24 give 12 blocks on a radius-4 circle offset (5.5, 3.5) from the
            // disc centre. Each block is the padded bounding box of two points on that circle;
            // angles are scaled by 1.66, and the end point gets +0.16 rad.
            if (i % 2 == 0 && i < 24)                                  // bue af lave blokke
            {
                Vector3 sc = c0 + new Vector3(5.5f, 0, 3.5f);
                Vector3 s0 = sc + new Vector3(Mathf.Cos(a0 * 1.66f), 0, Mathf.Sin(a0 * 1.66f)) * 4f;
                Vector3 s1 = sc + new Vector3(Mathf.Cos(a1 * 1.66f + 0.16f), 0, Mathf.Sin(a1 * 1.66f + 0.16f)) * 4f;
                Blok(Vector3.Min(s0, s1) - new Vector3(0.15f, 0, 0.15f), Vector3.Max(s0, s1) + new Vector3(0.15f, 0.6f, 0.15f), wwT);
            }
        }
        // Caféborde med stole og gæster
        System.Random rnd = new System.Random(77);
        Color32 skaft = Col(0.92f, 0.92f, 0.9f, 1f), stel = Col(0.20f, 0.20f, 0.22f, 1f), huud = Col(0.86f, 0.7f, 0.58f, 1f), kjole = Col(0.18f, 0.2f, 0.26f, 1f);
        Color32[] toej = {
            Col(0.75f,0.20f,0.18f,1f), Col(0.20f,0.35f,0.65f,1f), Col(0.90f,0.86f,0.75f,1f), Col(0.25f,0.45f,0.30f,1f),
            Col(0.95f,0.80f,0.30f,1f), Col(0.55f,0.35f,0.55f,1f), Col(0.15f,0.15f,0.16f,1f) };
        Color32[] skaerme = { Col(0.10f,0.42f,0.24f,1f), Col(0.10f,0.42f,0.24f,1f), Col(0.86f,0.80f,0.66f,1f), Col(0.12f,0.36f,0.22f,1f) };
        // CafeBorde is read as triples of x, z and side, and a trailing partial triple is ignored.
        // Tables with side 1 use the disc height, the others road height plus 0.17. Side also
        // indexes skaerme, so it must be 0–3. The fixed seed makes the guests repeat on every build.
        for (int k = 0; k + 2 < CafeBorde.Length; k += 3)
        {
            float gx = CafeBorde[k], gz = CafeBorde[k + 1];
            int side = (int)CafeBorde[k + 2];
            float gy = side == 1 ? wy : course.RoadSurfaceY(gx, gz) + 0.17f;
            Blok(new Vector3(gx - 0.05f, gy, gz - 0.05f), new Vector3(gx + 0.05f, gy + 0.72f, gz + 0.05f), stel);
            Blok(new Vector3(gx - 0.38f, gy + 0.72f, gz - 0.38f), new Vector3(gx + 0.38f, gy + 0.77f, gz + 0.38f), skaft);
            // k moves in steps of 3, so k % 2 == 0 holds for every second triple (k = 0, 6, 12…).
            // Tables with side 2 never get a parasol.
            if (side != 2 && k % 2 == 0)                                           // parasol ved hvert andet bord
            {
                Blok(new Vector3(gx - 0.03f, gy + 0.77f, gz - 0.03f), new Vector3(gx + 0.03f, gy + 2.3f, gz + 0.03f), skaft);
                Blok(new Vector3(gx - 1.3f, gy + 2.3f, gz - 1.3f), new Vector3(gx + 1.3f, gy + 2.45f, gz + 1.3f), skaerme[side]);
            }
            for (int s = 0; s < 4; s++)
            {
                // Four chairs sit 0.65 m to the right, left, front and back of the table centre.
                Vector3 drt = s == 0 ? Vector3.right : s == 1 ? Vector3.left : s == 2 ? Vector3.forward : Vector3.back;
                Vector3 seat = new Vector3(gx, gy, gz) + drt * 0.65f;
                Blok(seat + new Vector3(-0.2f, 0, -0.2f), seat + new Vector3(0.2f, 0.45f, 0.2f), stel);           // stolesæde
                Vector3 rc = seat + drt * 0.2f;
                // The back rests 0.2 further out than the seat centre. Its ±0.03 change along drt
                // is small against the ±0.2 box, so lo stays the minimum corner.
                Blok(rc + new Vector3(-0.2f, 0.45f, -0.2f) + drt * -0.03f, rc + new Vector3(0.2f, 0.95f, 0.2f) + drt * 0.03f - new Vector3(drt.x, 0, drt.z) * 0f, stel); // ryglæn
                // Each guest consumes two rnd draws (this test and the colour), and an empty chair
                // one, so changing table data shifts every later guest.
                if (rnd.NextDouble() < 0.55)
                {
                    Vector3 d2 = seat - drt * 0.35f;
                    // The thigh box spans from the seat centre 0.35 toward the table. Min/Max keep
                    // the corners ordered when drt is negative.
                    Blok(Vector3.Min(seat, d2) + new Vector3(-0.17f, 0.45f, -0.17f), Vector3.Max(seat, d2) + new Vector3(0.17f, 0.6f, 0.17f), kjole);
                    Blok(d2 + new Vector3(-0.15f, 0, -0.15f), d2 + new Vector3(0.15f, 0.5f, 0.15f), kjole);
                    Color32 bluse = toej[rnd.Next(toej.Length)];
                    // The torso runs from 0.6 to 1.25 above the table base and the head from 1.25
                    // to 1.5, both shifted 0.05 outward from the seat.
                    Blok(seat + new Vector3(-0.2f, 0.6f, -0.2f) + drt * 0.05f, seat + new Vector3(0.2f, 1.25f, 0.2f) + drt * 0.05f, bluse);
                    Blok(seat + new Vector3(-0.12f, 1.25f, -0.12f) + drt * 0.05f, seat + new Vector3(0.12f, 1.5f, 0.12f) + drt * 0.05f, huud);
                }
            }
        }
        Spawn(MakeMesh("Cafeer"), Vector3.zero, Quaternion.identity, parent, "Cafeer", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }

    void BuildKirkegaarde(Transform parent)
    {
        L = course.TotalLength;
        V.Clear(); Cc.Clear(); I.Clear();
        // Both fixed polylines go to BrickWallPoly with identical settings and end up together in
        // the one KirkegaardMure mesh.
        BrickWallPoly(new[] {
            new Vector2(-854.8f, -326.6f), new Vector2(-900.8f, -325.2f), new Vector2(-906.4f, -325.2f), new Vector2(-909.4f, -325.2f),
            new Vector2(-911f, -325.1f), new Vector2(-927.5f, -324.8f), new Vector2(-930.4f, -324.6f), new Vector2(-938.6f, -324.3f),
            new Vector2(-953.8f, -323.8f), new Vector2(-1012.8f, -321.4f), new Vector2(-1014.4f, -321.4f), new Vector2(-1019.2f, -321.3f),
            new Vector2(-1023.6f, -321.2f) }, 0f, 2.2f, false, 0.62f, 0.3f, 0.22f, null, false);
        BrickWallPoly(new[] {
            new Vector2(-882.2f, -353.9f), new Vector2(-881.5f, -351.3f), new Vector2(-910f, -350.5f), new Vector2(-946.3f, -349.4f),
            new Vector2(-991.9f, -348f), new Vector2(-1013.9f, -347.5f), new Vector2(-1021.6f, -347.2f), new Vector2(-1043.2f, -346.5f) }, 0f, 2.2f, false, 0.62f, 0.3f, 0.22f, null, false);
        Spawn(MakeMesh("KirkegaardMure"), Vector3.zero, Quaternion.identity, parent, "KirkegaardMure", true);
        V.Clear(); Cc.Clear(); I.Clear();
        // Gravsten på kirkegården, samlet i meshes på højst ca. 12000 flader
        int ti = 0, flader = 0;
        Color32[] palet = { Col(0.62f, 0.62f, 0.6f, 1f), Col(0.78f, 0.77f, 0.74f, 1f), Col(0.30f, 0.30f, 0.32f, 1f), Col(0.52f, 0.48f, 0.44f, 1f) };
        for (float z = -620f; z < -15f; z += 2.6f)        // 2,6 m i z-retningen, 1,4 m i x-retningen
            for (float x = -1175f; x < -410f; x += 1.4f)
                if (InKirkegaard(x, z) && !KgSti(x, z) && !KgSti(x + 0.7f, z) && !KgSti(x, z + 1.2f) && Road(x, z, out float di, out _) && di >= 10f && di <= 60f)
                {
                    // About 28% of the points are dropped by h, and the same h also picks the
                    // colour. For example, h = 0.5 gives (int)48.5 = 48, and 48 % 4 = 0, the first
                    // palette entry.
                    float h = Hash((int)(x * 3f), (int)(z * 3f), 61);
                    if (h < 0.28f) continue;
                    Color32 f = palet[(int)(h * 97f) % palet.Length];
                    // Width is ±wd and depth ±0.09. The base starts 0.1 below the ground, and the
                    // top reaches ground plus hg.
                    float wd = 0.28f + 0.12f * Hash((int)x, (int)z, 62), hg = 0.55f + 0.45f * Hash((int)x, (int)z, 63), dp = 0.09f, gy = GroundAt(x, z) - 0.1f;
                    Vector3 p0 = new Vector3(x - wd, gy, z - dp), p1 = new Vector3(x + wd, gy + hg + 0.1f, z + dp);
                    QN(new Vector3(p0.x, p0.y, p0.z), new Vector3(p0.x, p1.y, p0.z), new Vector3(p1.x, p1.y, p0.z), new Vector3(p1.x, p0.y, p0.z), Vector3.back, f);
                    QN(new Vector3(p1.x, p0.y, p1.z), new Vector3(p1.x, p1.y, p1.z), new Vector3(p0.x, p1.y, p1.z), new Vector3(p0.x, p0.y, p1.z), Vector3.forward, f);
                    QN(new Vector3(p0.x, p0.y, p1.z), new Vector3(p0.x, p1.y, p1.z), new Vector3(p0.x, p1.y, p0.z), new Vector3(p0.x, p0.y, p0.z), Vector3.left, f);
                    QN(new Vector3(p1.x, p0.y, p0.z), new Vector3(p1.x, p1.y, p0.z), new Vector3(p1.x, p1.y, p1.z), new Vector3(p1.x, p0.y, p1.z), Vector3.right, f);
                    QN(new Vector3(p0.x, p1.y, p0.z), new Vector3(p0.x, p1.y, p1.z), new Vector3(p1.x, p1.y, p1.z), new Vector3(p1.x, p1.y, p0.z), Vector3.up, f);
                    // Five faces are counted per stone. When the count passes 12000, the current
                    // batch is spawned with index ti and the lists are cleared; for example, stone
                    // 2401 brings it to 12005 and triggers Gravsten0.
                    flader += 5;
                    if (flader > 12000) { Spawn(MakeMesh("Gravsten" + ti), Vector3.zero, Quaternion.identity, parent, "Gravsten" + ti, true); ti++; flader = 0; V.Clear(); Cc.Clear(); I.Clear(); }
                }
        // Any remainder becomes the last numbered mesh. If the final batch was just flushed, no
        // empty mesh is made.
        if (flader > 0) Spawn(MakeMesh("Gravsten" + ti), Vector3.zero, Quaternion.identity, parent, "Gravsten" + ti, true);
        V.Clear(); Cc.Clear(); I.Clear();
    }
}
