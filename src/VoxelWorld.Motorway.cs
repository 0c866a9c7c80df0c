/*
 * Generates two static meshes and answers point queries for a zone beside the Rosk arm.
 * BuildHolbaekMotorvej walks consecutive stations of the HolbaekMotorvej tables, using
 * course.MotFloor for floor heights. Local delegates P, Deck and Side turn lateral offsets into
 * geometry for the first mesh; it then builds a deck and pillars from two hard-coded polylines and
 * spawns those as a second mesh. Raadhus7Init caches the last 340 units of the Rosk arm, reversed,
 * in r7P, with distances back from the arm's end in r7B. R7At and Raadhus7Plads read that cache,
 * and InRaadhus7 combines Raadhus7Plads with the r7Rects boxes. Raadhus7Init must run before R7At
 * gives results, while Raadhus7Plads calls it itself.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    void BuildHolbaekMotorvej(Transform parent)
    {
        if (!course.Kbh) return;

        // H is indexed with k and k+1 alongside the HolbaekMotorvej arrays, so it needs at least
        // as many entries as HolbaekMotorvej.X.
        float[] H = course.MotFloor;
        if (H == null)
        {
            return;
        }

        V.Clear(); Cc.Clear(); I.Clear();
        // n stations give n-1 segments; the main loop handles segment k, between stations k and
        // k+1.
        int n = HolbaekMotorvej.X.Length;

        var asphalt = Col(0.30f, 0.30f, 0.31f, 1f);
        var white = Col(0.92f, 0.92f, 0.90f, 1f);
        var concrete = Col(0.70f, 0.70f, 0.67f, 1f);
        var concreteDark = Col(0.56f, 0.56f, 0.53f, 1f);
        var rail = Col(0.72f, 0.74f, 0.76f, 1f);
        var railDark = Col(0.45f, 0.46f, 0.47f, 1f);
        var soil = Col(0.36f, 0.56f, 0.22f, 1f);

        // P maps station k and lateral offset u to a flat point at height 0 through
        // HolbaekMotorvej.At; t is always passed as 0 here, and callers add the heights.
        System.Func<int, float, float, Vector3> P = delegate (int k, float t, float u)
        {
            Vector2 w = HolbaekMotorvej.At(k, t, u);
            return new Vector3(w.x, 0f, w.y);
        };
        // Deck lays an upward-facing quad from u0a..u1a at station k to u0b..u1b at station k+1,
        // lifted dy above H[k] and H[k+1], so it follows the floor's slope along the segment.
        System.Action<int, float, float, float, float, float, Color32> Deck = delegate (int k, float u0a, float u1a, float u0b, float u1b, float dy, Color32 c)
        {
            Vector3 a0 = P(k, 0f, u0a), a1 = P(k, 0f, u1a), b0 = P(k + 1, 0f, u0b), b1 = P(k + 1, 0f, u1b);
            float y0 = H[k] + dy, y1 = H[k + 1] + dy;
            QN(new Vector3(a0.x, y0, a0.z), new Vector3(a1.x, y0, a1.z), new Vector3(b1.x, y1, b1.z), new Vector3(b0.x, y1, b0.z), Vector3.up, c);
        };
        // Side stands a vertical strip at offset ua (station k) and ub (station k+1), spanning
        // ya0..ya1 and yb0..yb1. Its normal is the station-k NX/NZ vector times side, so -1 and 1
        // face opposite ways.
        System.Action<int, float, float, float, float, float, float, float, Color32> Side = delegate (int k, float ua, float ub, float ya0, float ya1, float yb0, float yb1, float side, Color32 c)
        {
            Vector3 a0 = P(k, 0f, ua), b0 = P(k + 1, 0f, ub);
            Vector3 nn = new Vector3(HolbaekMotorvej.NX[k], 0f, HolbaekMotorvej.NZ[k]) * side;
            QN(new Vector3(a0.x, ya0, a0.z), new Vector3(a0.x, ya1, a0.z), new Vector3(b0.x, yb1, b0.z), new Vector3(b0.x, yb0, b0.z), nn, c);
        };

        Vector2[] P7x = {
            new Vector2(-3178.50f,-2581.00f), new Vector2(-3175.90f,-2586.70f), new Vector2(-3174.30f,-2590.30f),
            new Vector2(-3172.20f,-2595.70f), new Vector2(-3170.60f,-2599.50f), new Vector2(-3168.10f,-2605.30f),
            new Vector2(-3166.40f,-2609.00f), new Vector2(-3163.90f,-2614.50f), new Vector2(-3162.30f,-2618.10f),
            new Vector2(-3159.80f,-2623.50f), new Vector2(-3158.20f,-2627.10f), new Vector2(-3155.90f,-2632.60f)
        };
        Vector2[] P7o = {
            new Vector2(-3143.80f,-2583.50f), new Vector2(-3142.30f,-2587.20f), new Vector2(-3140.30f,-2592.00f),
            new Vector2(-3138.90f,-2595.40f), new Vector2(-3136.40f,-2600.80f), new Vector2(-3134.60f,-2604.50f),
            new Vector2(-3131.80f,-2610.00f), new Vector2(-3130.00f,-2613.60f), new Vector2(-3127.20f,-2618.90f),
            new Vector2(-3125.40f,-2622.40f), new Vector2(-3122.90f,-2627.90f)
        };
        // Each polyline gets one extra leading point 8 units beyond its first point, continuing
        // the direction of its first segment.
        Vector2 extX = (P7x[0] - P7x[1]).normalized * 8f;
        Vector2 extO = (P7o[0] - P7o[1]).normalized * 8f;
        var P7xl = new List<Vector2>(P7x); P7xl.Insert(0, P7x[0] + extX); P7x = P7xl.ToArray();
        var P7ol = new List<Vector2>(P7o); P7ol.Insert(0, P7o[0] + extO); P7o = P7ol.ToArray();

        // Joining P7x with P7o reversed closes a single ring, which PointDeckZone tests against.
        var deckPoly = new List<Vector2>(P7x);
        for (int i = P7o.Length - 1; i >= 0; i--) deckPoly.Add(P7o[i]);

        // The first loop is an even-odd ray-crossing test: inside toggles for every ring edge that
        // straddles z and lies to the right of the point. The division only runs when the edge's
        // ends straddle q.y, so b.y - a.y is never zero there. Points outside the ring still count
        // if they lie closer than margin to the nearest point of any edge.
        System.Func<float, float, float, bool> PointDeckZone = delegate (float x, float z, float margin)
        {
            Vector2 q = new Vector2(x, z);
            bool inside = false;
            for (int i = 0, j = deckPoly.Count - 1; i < deckPoly.Count; j = i++)
            {
                Vector2 a = deckPoly[i], b = deckPoly[j];
                if ((a.y > q.y) != (b.y > q.y) && q.x < (b.x - a.x) * (q.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            if (inside) return true;
            for (int i = 0, j = deckPoly.Count - 1; i < deckPoly.Count; j = i++)
            {
                Vector2 a = deckPoly[j], ab = deckPoly[i] - a;
                float t = Mathf.Clamp01(Vector2.Dot(q - a, ab) / ab.sqrMagnitude);
                if (Vector2.Distance(q, a + ab * t) < margin) return true;
            }
            return false;
        };

        // Only segments that pass the depth check add their length, so the plank rhythm counts
        // built segments, not all segments.
        float deckStation = 0f;
        for (int k = 0; k + 1 < n; k++)
        {
            // Segments under 0.05 deep at both ends get no geometry and do not advance
            // deckStation.
            if (HolbaekMotorvej.Depth[k] < 0.05f && HolbaekMotorvej.Depth[k + 1] < 0.05f) continue;
            float axN = HolbaekMotorvej.EN[k], bxN = HolbaekMotorvej.EN[k + 1];
            float axS = HolbaekMotorvej.ES[k], bxS = HolbaekMotorvej.ES[k + 1];
            float bn = HolbaekMotorvej.BN[k], bn2 = HolbaekMotorvej.BN[k + 1];
            float bs = HolbaekMotorvej.BS[k], bs2 = HolbaekMotorvej.BS[k + 1];
            float railInset = 1.0f;

            // The three surface strips sit 0.06 above the floor; the four 0.3-wide white lines sit
            // at 0.075, 1.5 cm higher, so they lie over the surface.
            Deck(k, axN - railInset, bn, bxN - railInset, bn2, 0.06f, asphalt);
            Deck(k, bs, axS + railInset, bs2, bxS + railInset, 0.06f, asphalt);
            Deck(k, bn, bs, bn2, bs2, 0.06f, concreteDark);
            Deck(k, axN + 0.15f, axN + 0.45f, bxN + 0.15f, bxN + 0.45f, 0.075f, white);
            Deck(k, bn - 0.65f, bn - 0.35f, bn2 - 0.65f, bn2 - 0.35f, 0.075f, white);
            Deck(k, bs + 0.35f, bs + 0.65f, bs2 + 0.35f, bs2 + 0.65f, 0.075f, white);
            Deck(k, axS - 0.45f, axS - 0.15f, bxS - 0.45f, bxS - 0.15f, 0.075f, white);

            float len = Vector2.Distance(new Vector2(HolbaekMotorvej.X[k], HolbaekMotorvej.Z[k]), new Vector2(HolbaekMotorvej.X[k + 1], HolbaekMotorvej.Z[k + 1]));
            // The test uses the distance before this segment is added. A start of 25 gives Repeat
            // 1, so planks are drawn; a start of 27 gives 3, so they are not.
            bool walkwayCycle = Mathf.Repeat(deckStation, 12f) < 3f;
            deckStation += len;
            if (walkwayCycle)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    float a = side < 0 ? bn - 0.50f : bs + 0.50f;
                    float railU = side < 0 ? axN + 0.3f : axS - 0.3f;
                    float c = side < 0 ? bn2 - 0.50f : bs2 + 0.50f;
                    float rail2 = side < 0 ? bxN + 0.3f : bxS - 0.3f;
                    // The span from a to the rail offset is split into gaps of about 3.6, with at
                    // least 2 parts, and interior columns get a 0.24-wide plank. A span of 11
                    // gives 3.06, which rounds to 3, so planks are placed at one third and two
                    // thirds.
                    int cols = Mathf.Max(2, Mathf.RoundToInt(Mathf.Abs(railU - a) / 3.6f));
                    for (int col = 1; col < cols; col++)
                    {
                        float u = Mathf.Lerp(a, railU, col / (float)cols);
                        float u2 = Mathf.Lerp(c, rail2, col / (float)cols);
                        Deck(k, u - 0.12f, u + 0.12f, u2 - 0.12f, u2 + 0.12f, 0.075f, white);
                    }
                }
            }

            // midN and midS are the midpoints between BN and BS at stations k and k+1. The barrier
            // is two 0.85-high faces 0.6 apart plus a cap, and the pillars below start at that
            // same height.
            float midN = bn + (bs - bn) * 0.5f, midS = bn2 + (bs2 - bn2) * 0.5f;
            Side(k, midN - 0.30f, midS - 0.30f, H[k], H[k] + 0.85f, H[k + 1], H[k + 1] + 0.85f, -1f, concrete);
            Side(k, midN + 0.30f, midS + 0.30f, H[k], H[k] + 0.85f, H[k + 1], H[k + 1] + 0.85f, 1f, concrete);
            Deck(k, midN - .3f, midN + .3f, midS - .3f, midS + .3f, .85f, Col(.78f,.78f,.75f,1f));

            for (int side = -1; side <= 1; side += 2)
            {
                // A terrain wall needs the side's wall flag at either end and a depth of at least
                // 1.2 at both ends; otherwise the side gets the rail further down.
                bool terrainWall = (side < 0 ? HolbaekMotorvej.WallN[k] || HolbaekMotorvej.WallN[k + 1]
                                             : HolbaekMotorvej.WallS[k] || HolbaekMotorvej.WallS[k + 1]) &&
                                   HolbaekMotorvej.Depth[k] >= 1.2f && HolbaekMotorvej.Depth[k + 1] >= 1.2f;
                float su = side < 0 ? axN - railInset : axS + railInset;
                float su2 = side < 0 ? bxN - railInset : bxS + railInset;
                Vector3 S0 = P(k, 0f, su), S1 = P(k + 1, 0f, su2);
                if (terrainWall)
                {
                    const float underDepth = 1.33f;
                    // If either end of the side edge lies within 0.5 of the deck ring, the wall
                    // only rises to 1.33 below the road surface there, and no berm is built.
                    bool nearDeck = PointDeckZone(S0.x, S0.z, .5f) || PointDeckZone(S1.x, S1.z, .5f);
                    if (nearDeck)
                    {
                        float u0 = course.RoadSurfaceY(S0.x, S0.z) - underDepth;
                        float u1 = course.RoadSurfaceY(S1.x, S1.z) - underDepth;
                        Side(k, su, su2, H[k] - .3f, u0, H[k + 1] - .3f, u1, -side, concrete);
                    }
                    else
                    {
                        const float berm = 3.7f;
                        Vector3 E0 = P(k, 0f, su + side * berm), E1 = P(k + 1, 0f, su2 + side * berm);
                        // The berm top mt is the ground height 3.7 units outward, but never less
                        // than 1.2 above the floor. The wall and an outer face reach 0.9 above mt,
                        // and a 0.5-wide cap closes them.
                        float mt0 = Mathf.Max(H[k] + 1.2f, course.GroundNoCut(E0.x, E0.z));
                        float mt1 = Mathf.Max(H[k + 1] + 1.2f, course.GroundNoCut(E1.x, E1.z));
                        Side(k, su, su2, H[k] - .3f, mt0 + .9f, H[k + 1] - .3f, mt1 + .9f, -side, concrete);
                        Side(k, su + side * .5f, su2 + side * .5f, mt0, mt0 + .9f, mt1, mt1 + .9f, side, concreteDark);
                        Vector3 b0 = P(k, 0f, su), b05 = P(k, 0f, su + side * .5f);
                        Vector3 b1 = P(k + 1, 0f, su2), b15 = P(k + 1, 0f, su2 + side * .5f);
                        QN(new Vector3(b0.x, mt0 + .9f, b0.z), new Vector3(b05.x, mt0 + .9f, b05.z), new Vector3(b15.x, mt1 + .9f, b15.z), new Vector3(b1.x, mt1 + .9f, b1.z), Vector3.up, Col(.80f,.80f,.77f,1f));
                        // The slope runs from 0.5 to 7.0 outside the wall (3.7 plus 3.3) and ends
                        // 0.04 above the higher of mt and the ground there. An outer face drops
                        // from that edge to 0.3 below the floor.
                        float edgeU = su + side * (berm + 3.3f), edgeU2 = su2 + side * (berm + 3.3f);
                        Vector3 E2 = P(k, 0f, edgeU), E3 = P(k + 1, 0f, edgeU2);
                        float et0 = Mathf.Max(mt0, course.GroundNoCut(E2.x, E2.z)) + .04f;
                        float et1 = Mathf.Max(mt1, course.GroundNoCut(E3.x, E3.z)) + .04f;
                        // Tydeligt skråning i stedet for en skarp kant ud i terrænet.
                        Vector3 m0 = P(k, 0f, su + side * .5f), m1 = P(k + 1, 0f, su2 + side * .5f);
                        QN(new Vector3(m0.x, mt0, m0.z), new Vector3(E2.x, et0, E2.z), new Vector3(E3.x, et1, E3.z), new Vector3(m1.x, mt1, m1.z), Vector3.up, soil);
                        Side(k, edgeU, edgeU2, H[k] - .3f, et0, H[k + 1] - .3f, et1, side, Col(.4f,.3f,.2f,1f));
                        // Endesnittene af berm og skråning skjules mod de tilstødende partier.
                        bool epa = k == 0 || !(side < 0 ? HolbaekMotorvej.WallN[k - 1] : HolbaekMotorvej.WallS[k - 1]) || HolbaekMotorvej.Depth[k - 1] < 1.2f;
                        bool epb = k + 2 >= n || !(side < 0 ? HolbaekMotorvej.WallN[k + 2] : HolbaekMotorvej.WallS[k + 2]) || HolbaekMotorvej.Depth[k + 2] < 1.2f;
                        if (epa)
                            QN(new Vector3(m0.x, H[k] - 0.3f, m0.z), new Vector3(m0.x, mt0, m0.z), new Vector3(E2.x, et0, E2.z), new Vector3(E2.x, H[k] - 0.3f, E2.z), new Vector3(-HolbaekMotorvej.NZ[k], 0f, HolbaekMotorvej.NX[k]), concrete);
                        if (epb)
                            QN(new Vector3(m1.x, H[k + 1] - 0.3f, m1.z), new Vector3(m1.x, mt1, m1.z), new Vector3(E3.x, et1, E3.z), new Vector3(E3.x, H[k + 1] - 0.3f, E3.z), new Vector3(HolbaekMotorvej.NZ[k], 0f, -HolbaekMotorvej.NX[k]), concrete);
                    }
                    continue;
                }

                // Without a terrain wall, a strip 0.45 to 0.8 above the floor stands 0.6 outside
                // the edge. One post per segment stands at station k, made of two crossed
                // 0.16-wide quads aligned to the world axes, not to the road.
                const float SideBottomHeight = 0.45f;
                const float SideTopHeight = 0.8f;
                float sideX = side < 0 ? axN - 0.6f : axS + 0.6f, sideX2 = side < 0 ? bxN - 0.6f : bxS + 0.6f;
                Side(k, sideX, sideX2, H[k] + SideBottomHeight, H[k] + SideTopHeight, H[k + 1] + SideBottomHeight, H[k + 1] + SideTopHeight, -side, rail);
                Vector3 A0 = P(k, 0f, sideX + side * .15f);
                QN(new Vector3(A0.x - .08f, H[k], A0.z), new Vector3(A0.x - .08f, H[k] + .78f, A0.z), new Vector3(A0.x + .08f, H[k] + .78f, A0.z), new Vector3(A0.x + .08f, H[k], A0.z), Vector3.back, railDark);
                QN(new Vector3(A0.x, H[k], A0.z - .08f), new Vector3(A0.x, H[k] + .78f, A0.z - .08f), new Vector3(A0.x, H[k] + .78f, A0.z + .08f), new Vector3(A0.x, H[k], A0.z + .08f), Vector3.left, railDark);
            }
        }

        Spawn(MakeMesh("Holbaekmotorvej"), Vector3.zero, Quaternion.identity, parent, "Holbaekmotorvej", true);

        V.Clear(); Cc.Clear(); I.Clear();
        // At finds a point by arc length and recomputes the total length on every call. For
        // segments of 3 and 5 and f 0.5, d is 4: the first segment is passed with 1 left over,
        // which lands 1/5 along the second. The last segment clamps any overrun.
        System.Func<Vector2[], float, Vector2> At = delegate (Vector2[] poly, float f)
        {
            float len = 0f;
            for (int i = 0; i + 1 < poly.Length; i++) len += (poly[i + 1] - poly[i]).magnitude;
            float d = f * len;
            for (int i = 0; i + 1 < poly.Length; i++)
            {
                float seg = (poly[i + 1] - poly[i]).magnitude;
                if (d <= seg || i + 2 == poly.Length) return Vector2.Lerp(poly[i], poly[i + 1], Mathf.Clamp01(d / seg));
                d -= seg;
            }
            return poly[poly.Length - 1];
        };
        float deckBase = 1.3f;
        // Both edges are sampled at the same 28 fractions, so the slices stay paired even though
        // P7x has one more point than P7o.
        const int SegCount = 28;
        for (int i = 0; i < SegCount; i++)
        {
            float f = i / (float)SegCount, f1 = (i + 1) / (float)SegCount;
            Vector2 a1 = At(P7x, f), b1 = At(P7x, f1), a2 = At(P7o, f), b2 = At(P7o, f1);
            float ya1 = course.RoadSurfaceY(a1.x, a1.y) - 0.03f, yb1 = course.RoadSurfaceY(b1.x, b1.y) - 0.03f;
            float ya2 = course.RoadSurfaceY(a2.x, a2.y) - 0.03f, yb2 = course.RoadSurfaceY(b2.x, b2.y) - 0.03f;
            QN(new Vector3(a1.x, ya1, a1.y), new Vector3(a2.x, ya2, a2.y), new Vector3(b2.x, yb2, b2.y), new Vector3(b1.x, yb1, b1.y), Vector3.up, Col(.62f,.62f,.60f,1f));
            QN(new Vector3(a1.x, ya1 - deckBase, a1.y), new Vector3(a2.x, ya2 - deckBase, a2.y), new Vector3(b2.x, yb2 - deckBase, b2.y), new Vector3(b1.x, yb1 - deckBase, b1.y), Vector3.down, concreteDark);
            // Each side normal is the perpendicular of its edge, flipped if it points toward the
            // other edge, so both faces look outward. The faces rise 0.05 above the top.
            Vector3 n1 = new Vector3(-(b1.y - a1.y), 0, b1.x - a1.x).normalized;
            if (Vector3.Dot(n1, new Vector3(a1.x - a2.x, 0, a1.y - a2.y)) < 0) n1 = -n1;
            QN(new Vector3(a1.x, ya1 - deckBase, a1.y), new Vector3(a1.x, ya1 + .05f, a1.y), new Vector3(b1.x, yb1 + .05f, b1.y), new Vector3(b1.x, yb1 - deckBase, b1.y), n1, concrete);
            Vector3 n2 = new Vector3(-(b2.y - a2.y), 0, b2.x - a2.x).normalized;
            if (Vector3.Dot(n2, new Vector3(a2.x - a1.x, 0, a2.y - a1.y)) < 0) n2 = -n2;
            QN(new Vector3(a2.x, ya2 - deckBase, a2.y), new Vector3(a2.x, ya2 + .05f, a2.y), new Vector3(b2.x, yb2 + .05f, b2.y), new Vector3(b2.x, yb2 - deckBase, b2.y), n2, concrete);
        }

        // Pillars are tried at stations 150 to 158, midway between BN and BS. A pillar is kept
        // only within 0.8 of one of the 29 lines joining matching points of P7x and P7o.
        const int WallEnd = 154;
        for (int k = WallEnd - 4; k <= WallEnd + 4; k++)
        {
            float u = .5f * (HolbaekMotorvej.BN[k] + HolbaekMotorvej.BS[k]);
            Vector3 p = P(k, 0f, u);
            Vector2 pp = new Vector2(p.x, p.z);
            float best = 1e9f, deckUnder = 0f;
            for (int i = 0; i <= SegCount; i++)
            {
                float f = i / (float)SegCount;
                Vector2 a = At(P7x, f), d = At(P7o, f) - a;
                float t = Mathf.Clamp01(Vector2.Dot(pp-a,d)/d.sqrMagnitude), ds = Vector2.Distance(pp,a+d*t);
                // deckUnder is measured at the pillar position p itself, so every closer hit sets
                // the same value.
                if (ds < best) { best = ds; deckUnder = course.RoadSurfaceY(p.x, p.z) - deckBase - .03f; }
            }
            if (best > .8f) continue;
            // The 1.1-wide column rises from the barrier top, H[k]+0.85, to the deck underside.
            float y0 = H[k] + .85f, s = .55f;
            QN(new Vector3(p.x-s,y0,p.z-s), new Vector3(p.x-s,deckUnder,p.z-s), new Vector3(p.x+s,deckUnder,p.z-s), new Vector3(p.x+s,y0,p.z-s), Vector3.back, concrete);
            QN(new Vector3(p.x+s,y0,p.z+s), new Vector3(p.x+s,deckUnder,p.z+s), new Vector3(p.x-s,deckUnder,p.z+s), new Vector3(p.x-s,y0,p.z+s), Vector3.forward, concrete);
            QN(new Vector3(p.x-s,y0,p.z+s), new Vector3(p.x-s,deckUnder,p.z+s), new Vector3(p.x-s,deckUnder,p.z-s), new Vector3(p.x-s,y0,p.z-s), Vector3.left, concreteDark);
            QN(new Vector3(p.x+s,y0,p.z-s), new Vector3(p.x+s,deckUnder,p.z-s), new Vector3(p.x+s,deckUnder,p.z+s), new Vector3(p.x+s,y0,p.z+s), Vector3.right, concreteDark);
        }
        Spawn(MakeMesh("HolbaekBro"), Vector3.zero, Quaternion.identity, parent, "HolbaekBro", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }


    // ========== 7. RÅDHUSPLADS: integreret trappe + havehal ==========
    void Raadhus7Init()
    {
        // r7Init is set before the checks, so a failed lookup is never retried and r7P stays null.
        if (r7Init) return;
        r7Init = true;
        Vector3[] arm;
        if (!course.Kbh) return;
        if (!course.LandArmPath("Rosk", out arm, out float _)) return;
        int n = arm.Length;
        var ps = new List<Vector3>();
        var bs = new List<float>();
        float b = 0f;
        // r7P[0] is the arm's last point, with distance 0. Each later entry stores the planar
        // distance walked back so far, and every stored distance is under 340.
        for (int i = n - 1; i >= 0 && b < 340f; i--)
        {
            ps.Add(arm[i]);
            bs.Add(b);
            if (i > 0) b += Vector2.Distance(new Vector2(arm[i].x, arm[i].z),
                                             new Vector2(arm[i - 1].x, arm[i - 1].z));
        }
        r7P = ps.ToArray(); r7B = bs.ToArray();
    }

    bool R7At(float b, out Vector3 pos, out Vector3 tg, out Vector3 right)
    {
        pos = tg = right = Vector3.zero;
        // R7At needs three cached points. It takes the first segment whose far end reaches b,
        // capped at the last segment. For r7B 0, 5, 12, 20 and b 8, this gives i 1 and t 3/7;
        // values of b outside the range clamp t.
        if (r7P == null || r7P.Length < 3) return false;
        int i = 0;
        while (i < r7B.Length - 2 && r7B[i + 1] < b) i++;
        float t = Mathf.Clamp01((b - r7B[i]) / Mathf.Max(0.001f, r7B[i + 1] - r7B[i]));
        pos = Vector3.Lerp(r7P[i], r7P[i + 1], t);
        // tg points from r7P[i+1] toward r7P[i], the direction of decreasing b. right is tg turned
        // a quarter turn in the ground plane.
        tg = r7P[i] - r7P[i + 1]; tg.y = 0f; tg.Normalize();
        right = new Vector3(tg.z, 0f, -tg.x);
        return true;
    }

    /// <summary>
    /// R7Edge subtracts b from the arm's total length, recomputed on each call, to get the distance
    /// from the arm's start. It adds 4.35 to the second half-width from ArmHalfWidths, and len
    /// stays 0 if the path lookup fails.
    /// </summary>
    float R7Edge(float b)
    {
        float len = 0f;
        if (course.LandArmPath("Rosk", out Vector3[] arm, out float _))
            for (int i = 1; i < arm.Length; i++)
                len += Vector2.Distance(new Vector2(arm[i].x, arm[i].z),
                                        new Vector2(arm[i - 1].x, arm[i - 1].z));
        course.ArmHalfWidths("Rosk", len - b, out _, out float h);
        return h + 4.35f;
    }

    int Raadhus7Plads(float wx, float wz)
    {
        // Points outside this fixed world box return 0 before any caching or search.
        if (wx < -3090f || wx > -2985f || wz < -3690f || wz > -3540f) return 0;
        Raadhus7Init();
        if (r7P == null) return 0;
        // The anchor is the nearest cached point by squared planar distance. The end points are
        // rejected because the tangent needs a neighbour on each side.
        int ai = 0; float bd = 1e9f;
        for (int i = 0; i < r7P.Length; i++)
        {
            float dx = r7P[i].x - wx, dz = r7P[i].z - wz, q = dx * dx + dz * dz;
            if (q < bd) { bd = q; ai = i; }
        }
        if (ai == 0 || ai >= r7P.Length - 1) return 0;
        Vector3 tg = r7P[ai - 1] - r7P[ai + 1]; tg.y = 0f; tg.Normalize();
        Vector3 rt = new Vector3(tg.z, 0f, -tg.x);
        Vector3 d = new Vector3(wx - r7P[ai].x, 0f, wz - r7P[ai].z);
        // lat is the offset to the right of the path. along is the anchor's distance back from the
        // arm's end, corrected by the offset along the tangent.
        float lat = Vector3.Dot(d, rt), along = r7B[ai] - Vector3.Dot(d, tg);
        // Only lat from 9.5 to 39.5 counts. Along 42..114 with lat under 37.5 gives 1; along 8..42
        // with lat under 29.5 gives 2, or 3 on 0.22-long bands every 2.6 once lat exceeds 14.5.
        // With lat 16, along 10.5 leaves 0.1 and gives 3, while along 10.1 leaves 2.3 and gives 2.
        const float open = 9.5f;
        if (lat < open || lat > open + 30f) return 0;
        if (along >= 42f && along <= 114f && lat < open + 28f) return 1;
        if (along >= 8f && along < 42f && lat < open + 20f)
            return (lat > open + 5f && Mathf.Repeat(along, 2.6f) < 0.22f) ? 3 : 2;
        return 0;
    }

    /// <summary>
    /// Returns true inside any Raadhus7Plads zone or within 2 units of any r7Rects box. The offset
    /// is rotated into the frame of r7Dir[i], and the box's z and w serve as half-extents along and
    /// across that direction.
    /// </summary>
    public bool InRaadhus7(float x, float z)
    {
        if (!course.Kbh) return false;
        if (Raadhus7Plads(x, z) != 0) return true;
        for (int i = 0; i < r7Rects.Count; i++)
        {
            Vector4 r = r7Rects[i]; Vector2 dir = r7Dir[i];
            float dx = x - r.x, dz = z - r.y;
            float u = dx * dir.x + dz * dir.y, v = -dx * dir.y + dz * dir.x;
            if (Mathf.Abs(u) < r.z + 2f && Mathf.Abs(v) < r.w + 2f) return true;
        }
        return false;
    }
}
