/*
 * Generates procedural meshes for a bus and for fixed scenery at a terminal and at a closed street
 * end, each placed under the given parent. BusBody builds the bus mesh that both bus builders hand
 * to a Bus component together with a path, stop distances and motion settings. Each builder starts
 * from empty V, Cc and I, emits faces with QN, then turns them into one mesh with MakeMesh and
 * Spawn. BuildGklPynt fills a grid of terminal cells first and reuses it to decide which side of
 * each shelter stays open. Fixed random seeds make the trees, their turns and the planter shrubs
 * the same on every run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld
{
    /// <summary>
    /// Builds the bus in local space, with its length along z from -6 to 6 (front at +z), its width
    /// along x and its wheels on y = 0, and returns the spawned object.
    /// </summary>
    GameObject BusBody(Transform parent)
    {
        // Emits an axis-aligned box as six outward-facing quads; it expects x0 < x1, ya < yb and
        // z0 < z1, or the faces point inward.
        void Box(float x0, float x1, float ya, float yb, float z0, float z1, Color32 c)
        {
            QN(new Vector3(x0, ya, z0), new Vector3(x0, yb, z0), new Vector3(x1, yb, z0), new Vector3(x1, ya, z0), Vector3.back, c);
            QN(new Vector3(x1, ya, z1), new Vector3(x1, yb, z1), new Vector3(x0, yb, z1), new Vector3(x0, ya, z1), Vector3.forward, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, yb, z1), new Vector3(x0, yb, z0), new Vector3(x0, ya, z0), Vector3.left, c);
            QN(new Vector3(x1, ya, z0), new Vector3(x1, yb, z0), new Vector3(x1, yb, z1), new Vector3(x1, ya, z1), Vector3.right, c);
            QN(new Vector3(x0, yb, z0), new Vector3(x0, yb, z1), new Vector3(x1, yb, z1), new Vector3(x1, yb, z0), Vector3.up, c);
            QN(new Vector3(x0, ya, z1), new Vector3(x0, ya, z0), new Vector3(x1, ya, z0), new Vector3(x1, ya, z1), Vector3.down, c);
        }
        Color32 cBody = Col(0.98f, 0.70f, 0.08f, 1f);     // indisk gul
        Color32 cWin = Col(0.05f, 0.06f, 0.08f, 1f);      // tonet glas
        Color32 cGreen = Col(0.18f, 0.55f, 0.25f, 1f);
        Color32 cHub = Col(0.45f, 0.46f, 0.47f, 1f);
        Color32 cLamp = Col(1f, 0.97f, 0.88f, 1f);
        Color32 cOrange = Col(1f, 0.55f, 0.10f, 1f);          // orange
        Color32 cTyre = Col(0.10f, 0.10f, 0.11f, 1f);

        V.Clear(); Cc.Clear(); I.Clear();
        // Karrosseri: 2,54 m bred, 0,35-3,05 m
        Box(-1.27f, 1.27f, 0.35f, 3.05f, -6f, 6f, cBody);
        // A dark band below the body that stops 0.3 m short of each end.
        Box(-1.22f, 1.22f, 0.20f, 0.35f, -5.7f, 5.7f, cWin);
        // Hjul
        foreach (float az in new[] { 3.9f, -2.7f })
            foreach (float s in new[] { -1f, 1f })
            {
                // Tyres sit on both sides at axle z = 3.9 and -2.7, 0.34 wide and centred on the
                // body side at x = ±1.27, so their outer face is at ±1.44.
                Box(s * 1.27f - 0.17f, s * 1.27f + 0.17f, 0f, 1f, az - 0.5f, az + 0.5f, cTyre);
                // A 0.02 m hub disc placed on that outer tyre face at ±1.44.
                Box(s * 1.44f - 0.01f, s * 1.44f + 0.01f, 0.3f, 0.7f, az - 0.2f, az + 0.2f, cHub);
            }
        // Adds a 0.02 m slab just outside the side of the body given by s.
        void Panel(float s, float ya, float yb, float za, float zb, Color32 c)
        {
            // Min and max keep x0 < x1 for both sides: s = -1 gives -1.29 to -1.27 and s = 1 gives
            // 1.27 to 1.29.
            Box(Mathf.Min(s * 1.27f, s * 1.29f), Mathf.Max(s * 1.27f, s * 1.29f), ya, yb, za, zb, c);
        }
        Panel(-1f, 1.45f, 2.80f, -5.6f, 4.9f, cWin);     // venstre rude
        // The right side (+x) is split into several panels, whereas the left side is a single
        // window strip.
        Panel(1f, 1.45f, 2.80f, -5.6f, -0.9f, cWin);
        Panel(1f, 1.45f, 2.80f, 0.9f, 1.4f, cWin);
        Panel(1f, 0.45f, 2.85f, 1.45f, 3.75f, cGreen);
        Panel(1f, 0.45f, 2.85f, 4.45f, 5.6f, cWin);
        Panel(1f, 0.45f, 2.85f, -0.8f, 0.8f, cWin);
        Panel(1f, 2f, 2.80f, 3.80f, 4.40f, cWin);
        // Frontrude og orange skilt
        Box(-1.19f, 1.19f, 1.05f, 2.75f, 6f, 6.03f, cWin);
        Box(-1.12f, 1.12f, 2.78f, 3.00f, 6f, 6.03f, cWin);
        Box(-1.02f, -0.30f, 2.82f, 2.96f, 6.03f, 6.04f, cOrange);
        foreach (float x in new[] { -0.95f, 0.95f })
            Box(x - 0.2f, x + 0.2f, 0.6f, 0.75f, 6f, 6.04f, cLamp);
        // Two small boxes that stick out from the sides near the front, from ±1.27 to ±1.62.
        Box(-1.62f, -1.27f, 2.1f, 2.6f, 5.8f, 5.9f, cWin);
        Box(1.27f, 1.62f, 2.1f, 2.6f, 5.8f, 5.9f, cWin);
        // Rear window, and below it two red lamps, set into the back face at z = -6.
        Box(-0.97f, 0.97f, 2.0f, 2.8f, -6.03f, -6f, cWin);
        foreach (float x in new[] { -1.05f, 1.05f })
            Box(x - 0.1f, x + 0.1f, 0.6f, 1.4f, -6.03f, -6f, Col(0.75f, 0.08f, 0.08f, 1f));
        // Tagkasser
        Box(-0.95f, 0.95f, 3.05f, 3.35f, -2.2f, 5.2f, cBody);
        Box(-0.95f, 0.95f, 3.05f, 3.3f, -5.4f, -3.8f, cBody);
        // The bus moves, so it is marked non-static right after Spawn.
        GameObject root = Spawn(MakeMesh("Bus"), Vector3.zero, Quaternion.identity, parent, "Bus", true);
        root.isStatic = false;
        V.Clear(); Cc.Clear(); I.Clear();
        return root;
    }


    /// <summary>
    /// Sets up the bus in the non-Kbh, Land course from the flat coordinate list
    /// HedeboSteder.BusK9.
    /// </summary>
    void BuildBusK9(Transform parent)
    {
        if (course.Kbh || !course.Land)
            return;
        float[] raw = HedeboSteder.BusK9;
        // The list holds interleaved x,z pairs, so a path needs at least 4 values; with an odd
        // count the last value is ignored.
        if (raw == null || raw.Length < 4)
            return;
        var root = new GameObject("BusK9");
        root.transform.SetParent(parent, false);
        // Here the body is a child of a separate root that carries the Bus component, whereas
        // BuildBus puts the component on the body itself.
        GameObject body = BusBody(root.transform);
        var path = new Vector3[raw.Length / 2];
        for (int i = 0; i < path.Length; i++)
            path[i] = new Vector3(raw[2 * i], 0f, raw[2 * i + 1]);
        var bus = root.AddComponent<Bus>();
        bus.body = body.transform; bus.course = course; bus.path = path;
        // A single stop, given as a distance of 134 along the path.
        bus.stops = new[] { 134f };
        bus.vmax = 9f; bus.acc = 1.2f; bus.dwell = 12f; bus.minWait = 90f; bus.maxWait = 120f;
        // Reads the first two entries of HedeboSteder.BusK9Ved as an x,z point for the trigger.
        bus.trigger = new Vector2(HedeboSteder.BusK9Ved[0], HedeboSteder.BusK9Ved[1]);
        bus.triggerDist = 150f;
        // The body starts hidden.
        body.SetActive(false);
    }

    /// <summary>
    /// Builds a bus that drives part of the Valby arm of KbhArms backwards, from vertex e0 down to
    /// vertex eB, offset to one side of the centre line.
    /// </summary>
    void BuildBus(Transform parent)
    {
        if (!course.Kbh)
            return;
        int aV = Array.IndexOf(KbhArms.Names, "Valby");
        if (aV < 0)
            return;
        int sV = KbhArms.Start[aV];
        // e0 is capped at the last vertex of the arm; if the arm is so short that e0 is not above
        // eB, no bus is built.
        int e0 = Mathf.Min(KbhArms.Count[aV] - 1, 3858);
        int eB = 3070;
        if (eB >= e0)
            return;
        GameObject root = BusBody(parent);
        var path = new List<Vector3>();
        for (int k = e0; k >= eB; k--)
        {
            // Neighbour indices are clamped to the driven range so the direction still works at
            // both ends; u points toward higher indices, which is against the direction of travel.
            int a = sV + Mathf.Max(eB, k - 1), b = sV + Mathf.Min(e0, k + 1);
            Vector2 u = new Vector2(KbhArms.X[b] - KbhArms.X[a], KbhArms.Z[b] - KbhArms.Z[a]).normalized;
            Vector2 n = new Vector2(-u.y, u.x);
            // The offset is 0.6 times the L entry but never less than 3: L = 4 gives 3, and L = 7
            // gives 4.2.
            float off = Mathf.Max(KbhArms.L[sV + k] * 0.6f, 3f);
            path.Add(new Vector3(KbhArms.X[sV + k] + n.x * off, 0f, KbhArms.Z[sV + k] + n.y * off));
        }
        var bus = root.AddComponent<Bus>();
        bus.body = root.transform; bus.course = course; bus.path = path.ToArray();
        // Measures arc length in the xz plane along the path; path[i] is vertex e0 - i, so each
        // stop distance is the length travelled when that vertex is reached.
        float stIdr = 0f, stFl = 0f, acc = 0f;
        for (int i = 1; i < path.Count; i++)
        {
            acc += Vector2.Distance(new Vector2(path[i].x, path[i].z), new Vector2(path[i - 1].x, path[i - 1].z));
            // If e0 is capped below 3700 this vertex is never reached and stIdr stays 0.
            if (e0 - i == 3700) stIdr = acc;
            if (e0 - i == 3142) stFl = acc;
        }
        bus.stops = new[] { stIdr, stFl };
        // Starts the bus at the second stop, stFl.
        bus.PlaceAtStop(1);
    }

    // ---- Frihedens Busterminal ----

    void BuildGklPynt(Transform parent)
    {
        // Builds the terminal for the Kbh course as four meshes: hall roofs, the stepped cell
        // surface, shelters and trees.
        if (!course.Kbh)
            return;
        Color32 cAs = Col(0.40f, 0.40f, 0.41f, 1f), cFlise = Col(0.62f, 0.61f, 0.58f, 1f),
            cPlt = Col(0.70f, 0.68f, 0.64f, 1f), cPla = Col(0.74f, 0.72f, 0.68f, 1f),
            cSti = Col(0.72f, 0.66f, 0.56f, 1f), cWall = Col(0.80f, 0.79f, 0.76f, 1f),
            cGlass = Col(0.20f, 0.28f, 0.42f, 1f), cMetal = Col(0.12f, 0.16f, 0.26f, 1f),
            cFront = Col(0.15f, 0.20f, 0.32f, 1f);

        // Hal-bygningerne: flade tage med tagkant
        V.Clear(); Cc.Clear(); I.Clear();
        float[] gkl = GklData.Heller;
        int ofs = 0;
        // Each record in GklData.Heller is [count, baseY, x0, z0, x1, z1, ...], and ofs moves past
        // 2 + 2*count values for each record.
        while (ofs + 1 < gkl.Length)
        {
            int np = (int)gkl[ofs];
            float baseY = gkl[ofs + 1];
            var pr = new List<Vector2>();
            for (int k = 0; k < np; k++)
                pr.Add(new Vector2(gkl[ofs + 2 + 2 * k], gkl[ofs + 3 + 2 * k]));
            ofs += 2 + 2 * np;
            // Reverses the outline when its signed area is negative, so every outline reaches
            // RoofCap and the edge normals with the same winding.
            if (SignedArea(pr) < 0f)
                pr.Reverse();
            RoofCap(pr, baseY + 0.15f, cFlise);
            for (int k = 0; k < pr.Count; k++)
            {
                Vector2 pa = pr[k], pc = pr[(k + 1) % pr.Count];
                // Each wall strip runs from baseY - 0.10 to just below the roof rim; its normal is
                // the edge's perpendicular (dz, 0, -dx).
                Vector3 n = new Vector3(pc.y - pa.y, 0f, -(pc.x - pa.x)).normalized;
                QN(new Vector3(pa.x, baseY - 0.10f, pa.y), new Vector3(pa.x, baseY + 0.15f, pa.y),
                    new Vector3(pc.x, baseY + 0.15f, pc.y), new Vector3(pc.x, baseY - 0.10f, pc.y), n, cWall);
            }
        }
        Spawn(MakeMesh("GklHeller"), Vector3.zero, Quaternion.identity, parent, "GklHeller", true);

        // Terminalflade: felter i kote-trin
        V.Clear(); Cc.Clear(); I.Clear();
        float[] term = GklData.Terminal;
        var cVal = new Dictionary<long, int>();      // felt -> kote-id
        // Packs a cell into a long key, with x in the high 32 bits and z as unsigned low bits, so
        // negative coordinates decode back exactly.
        Func<int, int, long> ck = (x, z) => ((long)x << 32) ^ (uint)z;
        // Records of four values are z, xStart, xEnd and tier. For example, 10.5 to 12.5 fills
        // cells 10, 11 and 12, and a later record overwrites cells it shares with an earlier one.
        for (int k = 0; k + 3 < term.Length; k += 4)
            for (float x = term[k + 1]; x <= term[k + 2] + 0.01f; x++)
                cVal[ck(Mathf.RoundToInt(x - 0.5f), Mathf.RoundToInt(term[k] - 0.5f))] = (int)term[k + 3];
        // Height above ground for each tier: 5 gives 0.11, 4 gives 0.12, 1 gives 0.10, and any
        // other tier, including 2 and 3, gives 0.25.
        Func<int, float> koteOffs = t => t == 5 ? 0.11f : (t == 4 ? 0.12f : (t == 1 ? 0.10f : 0.25f));
        Func<int, Color32> koteFarve = t => t == 4 ? cPla : t == 3 ? cPlt : t == 2 ? cFlise : t == 1 ? cAs : cSti;
        foreach (KeyValuePair<long, int> e in cVal)
        {
            int ix = (int)(e.Key >> 32), iz = (int)(uint)(e.Key & 0xffffffffL), tier = e.Value;
            float cx = ix + 0.5f, cz = iz + 0.5f;
            float y = GroundAt(cx, cz) + koteOffs(tier);
            Color32 c = koteFarve(tier);
            QN(new Vector3(ix, y, iz), new Vector3(ix, y, iz + 1), new Vector3(ix + 1, y, iz + 1), new Vector3(ix + 1, y, iz), Vector3.up, c);
            // Raised tiers 2 and 3 get a 0.35 m side wall wherever the neighbour is not 2 or 3; a
            // missing cell reads as 0, so it also gets a wall.
            if (tier == 2 || tier == 3)    // sider mod lavere omgivelse
            {
                int[] sx = { 1, -1, 0, 0 }, sz = { 0, 0, 1, -1 };
                for (int k = 0; k < 4; k++)
                {
                    cVal.TryGetValue(ck(ix + sx[k], iz + sz[k]), out int nab);
                    if (nab == 2 || nab == 3)
                        continue;
                    float yb = y - 0.35f;
                    Vector3 n = new Vector3(sx[k], 0f, sz[k]);
                    Vector3 pa, pc;
                    // Places the wall on the cell's far edge for a positive step and on its near
                    // edge for a negative one.
                    if (sx[k] != 0) { float e0 = sx[k] > 0 ? ix + 1 : ix; pa = new Vector3(e0, 0f, iz); pc = new Vector3(e0, 0f, iz + 1); }
                    else { float e0 = sz[k] > 0 ? iz + 1 : iz; pa = new Vector3(ix, 0f, e0); pc = new Vector3(ix + 1, 0f, e0); }
                    QN(new Vector3(pa.x, yb, pa.z), new Vector3(pa.x, y, pa.z), new Vector3(pc.x, y, pc.z), new Vector3(pc.x, yb, pc.z), n, cWall);
                }
            }
        }
        Spawn(MakeMesh("FrihedenBusterminal"), Vector3.zero, Quaternion.identity, parent, "FrihedenBusterminal", true);

        // Laeskure med glas og staalstolper
        V.Clear(); Cc.Clear(); I.Clear();
        float[] sk = GklData.Skure;
        // Each shelter is eight values, four x,z corners, and its height is taken from the ground
        // under the centre.
        for (int k = 0; k + 7 < sk.Length; k += 8)
        {
            var c4 = new Vector2[4];
            for (int i = 0; i < 4; i++)
                c4[i] = new Vector2(sk[k + 2 * i], sk[k + 2 * i + 1]);
            Vector2 ct = (c4[0] + c4[1] + c4[2] + c4[3]) * 0.25f;
            float gY = GroundAt(ct.x, ct.y);
            float eaveY = gY + 0.25f;
            float height = 2.5f;
            // aabningssiden: den kant der vender mod naermeste felt med kote 1
            int open = -1; float bestD = float.MaxValue;
            // For each edge, steps outward from its midpoint in 0.5 steps up to 5.5 and notes the
            // first tier-1 cell. The edge with the shortest such distance is left open; if none
            // finds one, open stays -1 and all four sides get glass.
            for (int e = 0; e < 4; e++)
            {
                Vector2 mid = (c4[e] + c4[(e + 1) % 4]) * 0.5f;
                Vector2 n = (mid - ct).normalized;
                for (float t = 0.5f; t < 6f; t += 0.5f)
                {
                    Vector2 q = mid + n * t;
                    // Uses FloorToInt here, so a sample point maps to the cell that contains it,
                    // matching the integer-corner keys above.
                    if (!cVal.TryGetValue(ck(Mathf.FloorToInt(q.x), Mathf.FloorToInt(q.y)), out int tq) || tq != 1)
                        continue;
                    if (t < bestD) { bestD = t; open = e; }
                    break;
                }
            }
            // stolper paa alle hjoerner og glas paa lukkede sider
            for (int e = 0; e < 4; e++)
            {
                Vector2 a2 = c4[e], b2 = c4[(e + 1) % 4];
                Vector3 a = new Vector3(a2.x, eaveY, a2.y), b = new Vector3(b2.x, eaveY, b2.y);
                Vector3 n2 = new Vector3((a2 + b2).x * 0.5f - ct.x, 0f, (a2 + b2).y * 0.5f - ct.y).normalized;
                if (e != open)
                {
                    // Each glass side is two quads with opposite winding and normals, so it shows
                    // from both sides.
                    QN(a + Vector3.up * 0.15f, a + Vector3.up * (height - 0.1f), b + Vector3.up * (height - 0.1f), b + Vector3.up * 0.15f, n2, cGlass);
                    QN(b + Vector3.up * 0.15f, b + Vector3.up * (height - 0.1f), a + Vector3.up * (height - 0.1f), a + Vector3.up * 0.15f, -n2, cGlass);
                }
                Vector3 post = a - n2 * 0f;
                // Each post is a thin double-sided quad set diagonally at a corner.
                QN(post + new Vector3(-0.05f, 0f, -0.05f), post + new Vector3(-0.05f, height, -0.05f), post + new Vector3(0.05f, height, 0.05f), post + new Vector3(0.05f, 0f, 0.05f), n2, cMetal);
                QN(post + new Vector3(0.05f, 0f, 0.05f), post + new Vector3(0.05f, height, 0.05f), post + new Vector3(-0.05f, height, -0.05f), post + new Vector3(-0.05f, 0f, -0.05f), -n2, cMetal);
            }
            var hat = new List<Vector2>();
            // The roof is enlarged by 8% around the centre so it overhangs the walls.
            for (int e = 0; e < 4; e++)
                hat.Add(ct + (c4[e] - ct) * 1.08f);
            if (SignedArea(hat) < 0f)
                hat.Reverse();
            RoofCap(hat, eaveY + height + 0.12f, cFront);
            for (int e = 0; e < 4; e++)
            {
                Vector2 p1 = hat[e], p2 = hat[(e + 1) % 4];
                Vector3 n2 = new Vector3(p2.y - p1.y, 0f, -(p2.x - p1.x)).normalized;
                // A metal rim from just below the top of the walls to the roof height.
                QN(new Vector3(p1.x, eaveY + height - 0.05f, p1.y), new Vector3(p1.x, eaveY + height + 0.12f, p1.y),
                    new Vector3(p2.x, eaveY + height + 0.12f, p2.y), new Vector3(p2.x, eaveY + height - 0.05f, p2.y), n2, cMetal);
            }
        }
        Spawn(MakeMesh("FrihedenLaeskure"), Vector3.zero, Quaternion.identity, parent, "FrihedenLaeskure", true);

        // Traeer (deterministisk)
        V.Clear(); Cc.Clear(); I.Clear();
        // Seed 5150 makes the trees repeat. The same rng first shapes three tree variants and then
        // gives each placed tree its turn, so changing the number of variants changes every turn.
        var rng = new System.Random(5150);
        Color lBark = new Color(0.33f, 0.27f, 0.2f);
        var tMeshes = new List<Mesh>();
        for (int i = 0; i < 3; i++)
            tMeshes.Add(VolMesh(Broadleaf(rng, 9 + rng.Next(4), 6 + rng.Next(3), P(0.26f, 0.5f, 0.16f, 0.32f, 0.56f, 0.18f, 0.22f, 0.44f, 0.13f), lBark, false), "FrihedenTrae"));
        float[] tr = GklData.Traeer;
        // Records are x, z and scale; trees cycle through the variants in order and are sunk 0.3
        // below ground.
        for (int k = 0; k + 2 < tr.Length; k += 3)
            Spawn(tMeshes[(k / 3) % tMeshes.Count], new Vector3(tr[k], GroundAt(tr[k], tr[k + 1]) - 0.3f, tr[k + 1]),
                Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f), parent, "FrihedenTrae", true).transform.localScale = Vector3.one * tr[k + 2];
    }

    // ---- Lukning ved HvS 9588 ----

    void BuildAeneasLukning(Transform parent)
    {
        // Builds the closure at the start of arm HvS_9588 in a frame set by its first vertex: f
        // points toward vertex two ahead, and n is f turned a quarter turn in the xz plane.
        if (!course.Kbh)
            return;
        int aAe = Array.IndexOf(KbhArms.Names, "HvS_9588");
        if (aAe < 0)
            return;
        int sAe = KbhArms.Start[aAe];
        V.Clear(); Cc.Clear(); I.Clear();
        Vector3 g = new Vector3(KbhArms.X[sAe], KbhArms.Y[sAe] + 0.15f, KbhArms.Z[sAe]);
        Vector3 tg = new Vector3(KbhArms.X[sAe + 2] - g.x, 0f, KbhArms.Z[sAe + 2] - g.z);
        Vector3 f = tg.normalized, n = new Vector3(-f.z, 0f, f.x);
        // hw is the arm's L entry and ow its R entry; planters run across from -ow toward hw and
        // the barrier sits at the hw end.
        float hw = KbhArms.L[sAe], ow = KbhArms.R[sAe];

        Color32 cConc = Col(0.74f, 0.71f, 0.66f, 1f), cAs = Col(0.68f, 0.67f, 0.63f, 1f),
            cBox = Col(0.30f, 0.48f, 0.20f, 1f), cBox2 = Col(0.42f, 0.55f, 0.28f, 1f),
            cTrug = Col(0.45f, 0.40f, 0.34f, 1f), cStl = Col(0.62f, 0.64f, 0.66f, 1f),
            cP18 = Col(0.82f, 0.16f, 0.14f, 1f), cP17 = Col(0.93f, 0.93f, 0.91f, 1f),
            cTav = Col(0.20f, 0.24f, 0.36f, 1f);

        // Emits a box centred at c on its base, with half-sizes a along f and b along n and height
        // h; it has no bottom face.
        void Box(Vector3 c, float a, float b, float h, Color32 col)
        {
            Vector3 v0 = c - f * a - n * b, v1 = c + f * a - n * b, v2 = c + f * a + n * b, v3 = c - f * a + n * b;
            Vector3 hv = Vector3.up * h;
            QN(v0, v0 + hv, v1 + hv, v1, -n, col);
            QN(v2, v2 + hv, v3 + hv, v3, n, col);
            QN(v1, v1 + hv, v2 + hv, v2, f, col);
            QN(v3, v3 + hv, v0 + hv, v0, -f, col);
            QN(v0 + hv, v3 + hv, v2 + hv, v1 + hv, Vector3.up, col);
        }

        // Betonfundament
        Vector3 uA = g - f * 1.6f;
        float gA = GroundAt(uA.x, uA.z) - 0.3f;
        // The base is placed at gA - 0.6 so the slab's top is 0.3 below the ground sampled 1.6
        // behind g, and it reaches 2 m past the wider side.
        Box(new Vector3(uA.x, gA - 0.6f, uA.z), 1.9f, Mathf.Max(hw, ow) + 2f, 0.6f, cConc);
        // Plantekasser med beplantning
        float rE = -ow, hE = hw - 1.6f;
        var rng = new System.Random(9588);
        // Planters are up to 2.2 long on a 2.3 step, and the last one is clipped at hE. With ow =
        // 3 and hw = 6, so hE = 4.4, they span -3 to -0.8, -0.7 to 1.5, 1.6 to 3.8 and 3.9 to 4.4.
        for (float t = rE; t < hE - 0.3f; t += 2.3f)
        {
            float t1 = Mathf.Min(t + 2.2f, hE);
            float tm = (t + t1) * 0.5f, half = (t1 - t) * 0.5f;
            Vector3 cc = g + f * 0.6f + n * tm;
            Box(cc, 0.6f, half, 0.5f, cAs);
            Box(cc + Vector3.up * 0.5f, 0.45f, half - 0.12f, 0.15f, cBox);
            // Three shrubs per planter, spread across its width, with seeded heights between 0.2
            // and 0.45.
            for (int i = 0; i < 3; i++)
                Box(cc + Vector3.up * 0.6f + n * ((i - 1) * half * 0.6f), 0.35f, half * 0.25f, 0.2f + 0.25f * (float)rng.NextDouble(), i % 2 == 0 ? cBox : cBox2);
        }
        // To baenke
        foreach (float py in new[] { -ow * 0.45f + 0.2f, (hw - 1.6f) * 0.5f - 0.6f })
        {
            Vector3 p = g - f * 0.6f + n * py;
            foreach (float s in new[] { -0.75f, 0.75f })
                Box(p + n * s, 0.05f, 0.04f, 0.45f, cStl);
            Box(p + Vector3.up * 0.42f, 0.22f, 0.90f, 0.05f, cTrug);
            Box(p + f * 0.24f + Vector3.up * 0.55f, 0.03f, 0.90f, 0.35f, cTrug);
        }
        // Roed/hvid stribet bom paa staalstolper
        Vector3 q = g + f * 0.2f + n * (hw - 0.8f);
        foreach (float s in new[] { -0.6f, 0.6f })
            Box(q + n * s, 0.04f, 0.04f, 0.95f, cStl);
        // Six stripes, each 0.2 wide, fill the span between the posts at -0.6 and 0.6, with their
        // centres from -0.5 to 0.5 and the two colours alternating.
        for (int i = 0; i < 6; i++)
            Box(q + n * (-0.6f + i * 0.2f + 0.10f) + Vector3.up * 0.88f, 0.04f, 0.10f, 0.08f, i % 2 == 0 ? cP18 : cP17);
        // Skilt paa stolpe
        Vector3 qS = g - f * 0.4f - n * (ow + 0.8f);
        Box(qS, 0.04f, 0.04f, 0.8f, cStl);
        Box(qS + Vector3.up * 0.8f, 0.25f, 0.25f, 0.6f, cTav);

        Spawn(MakeMesh("AeneasLukning"), Vector3.zero, Quaternion.identity, parent, "AeneasLukning", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }
}
