/*
 * Generates voxel volumes for a small town and places houses beside the course. Static builders
 * fill a `Vol` with coloured voxels through `Box`, `Rect` and `WinPut`. `BuildHouses` turns seeded
 * house and barn volumes into shared meshes. It then walks the course in groups, checking road
 * distance, ground slope and the shared `houseOcc` cells before spawning each house. `TerH`
 * supplies ground height to that placement. `SetFinishParams` must run before `CrossRoad`, because
 * `CrossRoad` reads the crossing-road and side-road fields it fills in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour {
    /// <summary>Sætter én voxel på en af husets fire sider; depth måles indad fra facaden.</summary>
    static void WinPut(Vol v, int side, int w, int d, int a, int y, int depth, Color32 c) {
        // The footprint fills x 2..w+1 and z 2..d+1. Side 0 is the z=2 face, with depth increasing
        // z, and side 1 is the z=d+1 face, with depth decreasing z. Sides 2 and 3 are the x faces.
        // For example, w=22, d=14, side 1, a=3, depth 1 gives gx=5, gz=14.
        int gx, gz;
        if (side == 0) { gx = 2 + a; gz = 2 + depth; }                 // sydvendt
        else if (side == 1) { gx = 2 + a; gz = d + 1 - depth; }        // nordvendt
        else if (side == 2) { gx = 2 + depth; gz = 2 + a; }            // vestvendt
        else { gx = w + 1 - depth; gz = 2 + a; }                       // østvendt
        v.Set(gx, y, gz, c);
    }
    /// <summary>Tegner en ramme med indfældet rude i en husside. fr = rammens farve, inner = rudens farve;
    /// bottomFrame lukker også rammens bund.</summary>
    static void Rect(Vol v, int side, int w, int d, int a0, int y0, int wd, int ht, Color32 fr, Color32 inner, bool bottomFrame) {
        // Left, right and top edges always get fr, and the bottom edge gets fr only when
        // bottomFrame is set, so doors stay open at the foot. Inner cells write default at the
        // facade and inner one voxel deeper. For example, wd=4 and ht=5 with bottomFrame leaves a
        // 2x3 pane.
        for (int a = 0; a < wd; a++) {
            for (int b = 0; b < ht; b++) {
                bool edge = a == 0 || a == wd - 1 || b == ht - 1 || (bottomFrame && b == 0);
                if (edge) WinPut(v, side, w, d, a0 + a, y0 + b, 0, fr);
                else { WinPut(v, side, w, d, a0 + a, y0 + b, 0, default); WinPut(v, side, w, d, a0 + a, y0 + b, 1, inner); }
            }
        }
    }
    /// <summary>Husets volumen ud fra mål, antal etager og type (0 tegl, 1 puds, 2 blok med fladt tag, 3 lade, 4 tegl med lyst tag).</summary>
    static Vol Building(System.Random rnd, int w, int d, int floors, int kind) {
        // belly is the wall height: a fixed 12 for the barn, otherwise 7 per floor. A flat roof
        // reserves 6 layers and a pitched roof reserves d/2+3; for example, d=14 gives 10.
        int belly = kind == 3 ? 12 : 7 * floors;
        int roof = kind == 2 ? 6 : d / 2 + 3;
        // The extra 4 gives a 2-voxel margin on each side for the roof overhang and awnings. The
        // height adds a 6-layer plinth and 8 spare layers for the chimney or roof unit. For
        // example, w=22, d=14, 2 floors, kind 0 gives Vol(26, 38, 18).
        Vol v = new Vol(w + 4, 6 + belly + roof + 8, d + 4);
        Color c, roofC;
        if (kind == 0) { c = new Color(0.6f, 0.3f, 0.21f); roofC = new Color(0.55f, 0.22f, 0.17f); }
        else if (kind == 1) { c = new Color(0.86f, 0.76f, 0.5f); roofC = new Color(0.3f, 0.31f, 0.35f); }
        else if (kind == 2) { c = new Color(0.72f, 0.62f, 0.48f); roofC = new Color(0.38f, 0.38f, 0.4f); }
        else if (kind == 4) { c = new Color(0.62f, 0.28f, 0.19f); roofC = new Color(0.82f, 0.42f, 0.24f); }
        else { c = new Color(0.55f, 0.17f, 0.13f); roofC = new Color(0.25f, 0.25f, 0.28f); }
        for (int y = 0; y < 6; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, y, z, Col(0.5f, 0.5f, 0.5f, 0.85f + 0.2f * Hash(x, z, y)));   // sokkel
        for (int y = 0; y < belly; y++) {
            for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++) {
                // Wall brightness varies per voxel by hash. The brick kinds 0 and 4 also darken
                // every even layer by 0.93 to show brick courses.
                float k = 0.92f + 0.16f * Hash((x * 5 + z), y, 13);
                if (kind == 0 || kind == 4) k *= (y % 2 == 0) ? 0.93f : 1f;       // teglskifter
                v.Set(x, 6 + y, z, Col(c.r, c.g, c.b, k));
            }
        }
        Color32 glass = Col(0.93f, 0.93f, 0.88f, 1f), frame = Col(0.2f, 0.29f, 0.38f, 1f);
        for (int side = 0; side < 4; side++) {
            // This local is the facade length, not an inward depth: sides 0 and 1 run along w,
            // sides 2 and 3 along d.
            int len = side < 2 ? w : d;
            // mid is where a 4-wide door starts so that it sits centred on the facade. For
            // example, w=22 gives mid=9, so the door covers a 9..12.
            int mid = len / 2 - 2;
            if (kind == 3) {                                      // ladeport
                // The barn gets a single 7x10 gate on the south side, and `continue` leaves every
                // side of it without windows or a door.
                if (side == 0) Rect(v, 0, w, d, len / 2 - 3, 6, 7, 10, glass, Col(0.3f, 0.2f, 0.14f, 1f), true);
                continue;
            }
            // Windows are 4 wide and spaced 7 apart from a=2, and each sits 2 layers above its
            // floor's base. For example, a facade of 22 gives x=2, 9 and 16, since 16+4 ≤ 20.
            for (int f = 0; f < floors; f++) for (int x = 2; x + 4 <= len - 2; x += 7) {
                // Ground-floor south windows that overlap the door span are skipped. For example,
                // with mid=9, x=9 is dropped while x=2 and x=16 stay.
                if (side == 0 && f == 0 && x + 3 >= mid - 1 && x <= mid + 4) continue;  // plads til døren
                Rect(v, side, w, d, x, 6 + 7 * f + 2, 4, 5, glass, frame, true);
            }
            if (side == 0) Rect(v, 0, w, d, mid, 6, 4, 6, Col(0.25f, 0.18f, 0.14f, 1f), Col(0.18f, 0.28f, 0.42f, 1f), false);
        }
        int topY = 6 + belly;
        // The flat roof is a slab at topY with a one-voxel rim on the footprint edge at topY+1.
        if (kind == 2) {                                          // fladt tag med gesims + A/C-enhed
            for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++) {
                if (x == 2 || z == 2 || x == w + 1 || z == d + 1) v.Set(x, topY + 1, z, Col(0.7f, 0.66f, 0.58f, 0.9f + 0.15f * Hash(x, z, 3)));
                v.Set(x, topY, z, Col(roofC.r, roofC.g, roofC.b, 0.9f + 0.2f * Hash(x, z, 4)));
            }
            // `Mathf.Max(1, …)` keeps the argument to `Next` at 1 or more, so narrow blocks put
            // the 7x5x5 unit at offset (5, 4). For example, w=26 gives ox in 5..16.
            int ox = 5 + rnd.Next(Mathf.Max(1, w - 14)), oz = 4 + rnd.Next(Mathf.Max(1, d - 12));
            for (int y = 0; y < 5; y++) for (int z = 0; z < 5; z++) for (int x = 0; x < 7; x++)
                v.Set(ox + x, topY + 1 + y, oz + z, Col(0.4f, 0.46f, 0.52f, 0.9f + 0.15f * Hash(x, y, z)));
            for (int i = 0; i < 5; i++) {
                // `tx` falls in 3..w-2, so each 2x2 green clump stays over the footprint.
                int tx = 3 + rnd.Next(w - 4), tz = 3 + rnd.Next(d - 4);
                for (int y = 0; y < 2; y++) for (int z = 0; z < 2; z++) for (int x = 0; x < 2; x++)
                    v.Set(tx + x, topY + 1 + y, tz + z, Col(0.3f, 0.6f, 0.2f, 0.8f + 0.3f * Hash(tx + x, y, tz + z)));
            }
        } else {                                                 // saddeltag
            // topFree ends as the highest roof layer actually written, and the chimney height is
            // taken from it.
            int topFree = 0;
            // Each layer starts from z 1..d+2 and x 1..w+2, a one-voxel overhang, and narrows by
            // one voxel on both z sides. The loop stops when the ridge closes. For example, d=14
            // writes layers 0..7 and breaks at 8 even though roof is 10.
            for (int rz = 0; rz <= roof; rz++) {
                int z0 = 1 + rz, z1 = d + 2 - rz;
                if (z0 > z1) break;
                topFree = rz;
                for (int z = z0; z <= z1; z++) for (int x = 1; x <= w + 2; x++) {
                    // Odd layers are lifted by 0.08 in brightness, which gives the roof horizontal
                    // stripes.
                    v.Set(x, topY + rz, z, Col(roofC.r, roofC.g, roofC.b, 0.82f + 0.18f * Hash(x, z, rz) + (rz % 2 == 0 ? 0f : 0.08f)));
                }
            }
            if (kind != 3) {                                     // skorsten
                // The chimney sits a quarter of the way along the width, on the ridge line. It
                // spans topFree-2 to topFree+3, so it rises three layers above the top roof layer.
                int px = 2 + w / 4, pz = 1 + d / 2;
                for (int y = topFree - 2; y < topFree + 4; y++)
                    for (int x = 0; x < 2; x++) for (int z = 0; z < 2; z++)
                        v.Set(px + x, topY + y, pz + z, Col(0.5f, 0.25f, 0.2f, 0.85f + 0.2f * Hash(x, y, z)));
            }
        }
        return v;
    }
    // Hustype: grundflade w x d klodser, slags og fælles mesh
    class BKind { public int w, d, kind; public Mesh m; }
    /// <summary>Sætter huse i grupper langs banen på skiftende vejside. Et hus springes over hvis det står for tæt
    /// på vejen, grunden er for skrå, eller pladsen allerede er optaget. Returnerer antal huse.</summary>
    int BuildHouses() {
        // Every house shape and placement comes from this single seeded stream. The same course
        // seed repeats the same town, and changing the order of any draw shifts everything after
        // it.
        System.Random rnd = new System.Random(course.seed * 17 + 3);
        List<BKind> types = new List<BKind>();
        // Each pass makes one brick and one plastered type, and both share the floor count f drawn
        // for the brick house.
        for (int i = 0; i < 2; i++) {
            int f = 1 + rnd.Next(2), w = 22 + rnd.Next(6), d = 14 + rnd.Next(3);
            types.Add(new BKind { w = w, d = d, kind = 0, m = VolMesh(Building(rnd, w, d, f, 0), "HusTegl") });
            w = 22 + rnd.Next(6); d = 14 + rnd.Next(3);
            types.Add(new BKind { w = w, d = d, kind = 1, m = VolMesh(Building(rnd, w, d, f, 1), "HusPuds") });
        }
        for (int i = 0; i < 2; i++) { int w = 26 + rnd.Next(8); int d = 18; types.Add(new BKind { w = w, d = d, kind = 2, m = VolMesh(Building(rnd, w, d, 3, 2), "Blok") }); }
        // The barn has a fixed 34x20 footprint and is only chosen by the 12% roll below.
        BKind lade = new BKind { w = 34, d = 20, kind = 3, m = VolMesh(Building(rnd, 34, 20, 1, 3), "Lade") };

        GameObject go = new GameObject("VoxelHuse");
        Transform t = go.transform; t.SetParent(transform, false);
        int count = 0;
        int GROUP = 8;
        for (int g = 0; g < GROUP; g++) {
          // Group g starts in [(g+0.15)L/8, (g+0.65)L/8) of arc length. For example, L=1600 puts
          // group 0 between 30 and 130.
          float s = L * (g + 0.15f + 0.5f * (float)rnd.NextDouble()) / GROUP;
          int side = (rnd.NextDouble() < 0.5) ? -1 : 1;
          int n = 3 + rnd.Next(3);
          for (int i = 0; i < n; i++) {
            BKind kd = rnd.NextDouble() < 0.12 ? lade : types[rnd.Next(types.Count)];
            // Half-extents are a quarter of the voxel size plus 0.5, so the world footprint is
            // taken as half the voxel count plus 1. For example, w=22 gives half=6.
            float half = kd.w * 0.25f + 0.5f, halfD = kd.d * 0.25f + 0.5f;
            // s moves forward by the full length plus a 4 to 9 gap before each house, so houses in
            // a group do not overlap along the road.
            s += half * 2f + 4f + 5f * (float)rnd.NextDouble();
            // `Mathf.Repeat` wraps the position so groups near the end continue from the start of
            // the loop.
            float sh = Mathf.Repeat(s, L);
            Vector3 c0 = course.GetPosition(sh);
            // The tangent is taken from a point 1 ahead and flattened. A near-zero tangent cannot
            // be normalised, so that house is skipped.
            Vector3 ty0 = course.GetPosition(sh + 1f) - c0; ty0.y = 0f;
            if (ty0.sqrMagnitude < 1e-4f) continue;
            ty0.Normalize();
            // lat is the tangent turned a quarter turn about y, and side ±1 picks which side of
            // the road the house goes on.
            Vector3 lat = new Vector3(ty0.z, 0, -ty0.x);
            // A flip changes side for this and all following houses in the group.
            if (rnd.NextDouble() < 0.25) side = -side;
            // The centre sits halfW + 6 + halfD + 0..5 from the course line, so the near wall is
            // at least 6 beyond the road half-width.
            float ax = halfW + 6f + halfD + (float)rnd.NextDouble() * 5f;
            Vector3 c = c0 + lat * (side * ax);
            float rd; float rs;
            // The house is dropped when `Road` returns false or its rd is below halfW+4+halfD,
            // which is 2 less than the minimum offset used above.
            if (!Road(c.x, c.z, out rd, out rs) || rd < halfW + 4f + halfD) continue;
            // ap points away from the road and ta0 runs along the facade. With `LookRotation(ap)`,
            // the volume's low-z face, side 0 with the door or shopfront, faces the road.
            Vector3 ap = lat * side, ta0 = Vector3.Cross(Vector3.up, ap);
            float lo = 1e9f, hi = -1e9f; bool cellTaken = false;
            // Samples a 3x3 grid of corners, edge midpoints and centre to find the ground range.
            // `break` leaves the inner loop and the `!cellTaken` condition ends the outer one.
            for (float a = -half; a <= half + 0.01f && !cellTaken; a += half)
            for (float b = -halfD; b <= halfD + 0.01f; b += halfD) {
                Vector3 fp = c + ta0 * a + ap * b;
                float fh = TerH(fp.x, fp.z);
                lo = Mathf.Min(lo, fh); hi = Mathf.Max(hi, fh);
                if (houseOcc.Contains(CellKey(fp.x, fp.z))) { cellTaken = true; break; }
            }
            // A height spread above 2.2 counts as too steep.
            if (cellTaken || hi - lo > 2.2f) continue;
            // Marks cells over the footprint grown by 3 on every side, on a 2.5 grid, so later
            // candidates keep a gap.
            for (float a = -half - 3f; a <= half + 3f; a += 2.5f)
            for (float b = -halfD - 3f; b <= halfD + 3f; b += 2.5f) {
                Vector3 fp = c + ta0 * a + ap * b;
                houseOcc.Add(CellKey(fp.x, fp.z));
            }
            GameObject hgo = new GameObject("Hus");
            hgo.transform.SetParent(t, false);
            // The base is 2.7 below the highest sample. Since the spread is at most 2.2, the base
            // always lies below every sampled ground point, and the plinth reaches into the slope.
            hgo.transform.SetPositionAndRotation(WorldOrigin.ToUnity(new Vector3(c.x, hi - 3f + 0.3f, c.z)), Quaternion.LookRotation(ap, Vector3.up));
            hgo.isStatic = true;
            // All houses of one type share one mesh and the class material.
            hgo.AddComponent<MeshFilter>().sharedMesh = kd.m;
            MeshRenderer hr = hgo.AddComponent<MeshRenderer>(); hr.sharedMaterial = mat; hr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; hr.receiveShadows = true;
            count++;
          }
        }
        return count;
    }
    /// <summary>Opretter et statisk objekt med mesh og fælles materiale.</summary>
    GameObject Spawn(Mesh m, Vector3 pos, Quaternion rot, Transform parent, string name, bool shadows = true) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.SetPositionAndRotation(WorldOrigin.ToUnity(pos), rot);
        go.isStatic = true;
        go.AddComponent<MeshFilter>().sharedMesh = m;
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        // The shadows flag only controls casting; receiving is always on.
        r.shadowCastingMode = shadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = true;
        return go;
    }

    float GroundAt(float x, float z) {
        return TerH(x, z);
    }
    /// <summary>Terrænhøjde i (x, z); uden for terrænfeltet bruges banens ukappede jordhøjde.</summary>
    float TerH(float x, float z) {
        // Outside the terrain square, shrunk by 0.5, height comes from `course.GroundNoCut`. When
        // land is off or course is null, the terrain is always sampled, with terrainY added.
        if (land && course != null) {
            float R = course.terrainHalfSize - 0.5f;
            if (Mathf.Abs(x - course.terrainCX) > R || Mathf.Abs(z - course.terrainCZ) > R) return course.GroundNoCut(x, z);
        }
        return terrain.SampleHeight(WorldOrigin.ToUnity(new Vector3(x, 0f, z))) + terrainY;
    }
    /// <summary>Fylder en kasse med farven (r,g,b) og lidt støj.</summary>
    static void Box(Vol v, int x0, int x1, int y0, int y1, int z0, int z1, float r, float g, float b, float jit = 0.12f, int seed = 5) {
        // Ranges are half-open, [x0, x1) and so on. Brightness is 1 - jit/2 + jit*Hash, so jit
        // sets the spread.
        for (int y = y0; y < y1; y++)
        for (int z = z0; z < z1; z++)
        for (int x = x0; x < x1; x++)
            v.Set(x, y, z, Col(r, g, b, 1f - jit * 0.5f + jit * Hash(x * 7 + z, y, seed)));
    }

    static Vol RaadhusVol() {
        Vol v = new Vol(214, 70, 44);
        Color32 win = Col(0.17f, 0.25f, 0.33f, 1f), lip = Col(0.3f, 0.42f, 0.52f, 1f), frame = Col(0.86f, 0.85f, 0.8f, 1f);
        // Four plinths laid along x, one per section: a low wing, a tall block, a front porch and
        // a long wing.
        Box(v, 2, 44, 0, 6, 10, 30, 0.45f, 0.45f, 0.45f);
        Box(v, 46, 92, 0, 6, 8, 36, 0.45f, 0.45f, 0.45f);
        Box(v, 54, 76, 0, 6, 2, 16, 0.4f, 0.4f, 0.4f);
        Box(v, 94, 212, 0, 6, 8, 28, 0.45f, 0.45f, 0.45f);
        Box(v, 2, 44, 6, 18, 10, 30, 0.74f, 0.76f, 0.8f, 0.06f);
        // Every 4th x gets a darker pilaster over the full wall height on the z=9 face, and the x
        // between them get a window band at y 9..13.
        for (int x = 2; x < 44; x++) { if (x % 4 == 0) for (int y = 6; y < 18; y++) v.Set(x, y, 9, Col(0.58f, 0.6f, 0.64f, 1f)); for (int y = 9; y < 14; y++) if (x % 4 != 0) v.Set(x, y, 9, win); }
        Box(v, 2, 44, 18, 19, 10, 30, 0.5f, 0.52f, 0.55f, 0.05f);
        Box(v, 46, 92, 6, 48, 8, 36, 0.76f, 0.75f, 0.7f, 0.08f);
        // The tall block has six floors, 7 high. Each floor gets a frame line at its base and
        // windows in the remaining 5 of every 7 x; the first 2 of each 7 are mullions.
        for (int f = 0; f < 6; f++) {
            int y0 = 6 + 7 * f;
            // The lowest two floors leave x 52..78 plain, where the porch covers the facade. lip
            // alternates along x and shifts by one each floor.
            for (int x = 47; x < 91; x++) { v.Set(x, y0, 7, frame); bool mull = (x - 47) % 7 < 2; if (!(f < 2 && x >= 52 && x <= 78)) if (!mull) for (int y = y0 + 2; y < y0 + 6; y++) v.Set(x, y, 7, (y == y0 + 2 && (x + f) % 2 == 0) ? lip : win); }
        }
        for (int y = 34; y < 48; y++) for (int x = 82; x < 92; x++) v.Set(x, y, 6, Col(0.64f, 0.25f, 0.18f, 0.88f + 0.2f * Hash(x, y, 9)));
        int cx = 87, cy = 42;                               // urskive
        // The disc stands in the facade plane at depth 5, centred at y 42. A squared radius of 14
        // or less fills it.
        for (int y = cy - 4; y <= cy + 4; y++) for (int x = cx - 4; x <= cx + 4; x++) if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= 14) v.Set(x, y, 5, Col(0.96f, 0.96f, 0.92f, 1f));
        // The hands lie one voxel further out, at depth 4: one rises 3 up from the centre, one
        // runs 2 to the side.
        for (int y = cy; y <= cy + 3; y++) v.Set(cx, y, 4, Col(0.12f, 0.12f, 0.14f, 1f));      // viserne
        for (int x = cx; x <= cx + 2; x++) v.Set(x, cy, 4, Col(0.12f, 0.12f, 0.14f, 1f));
        Box(v, 52, 88, 48, 55, 12, 32, 0.56f, 0.56f, 0.56f, 0.08f);
        // Setback top storey; its window band skips every third x.
        for (int x = 53; x < 87; x++) if (x % 3 != 0) for (int y = 50; y < 53; y++) v.Set(x, y, 11, win);
        for (int y = 55; y < 68; y++) v.Set(70, y, 22, Col(0.3f, 0.3f, 0.32f, 1f));           // flagstang
        Box(v, 69, 72, 62, 64, 21, 24, 0.4f, 0.4f, 0.42f, 0.12f);
        Box(v, 54, 76, 6, 20, 2, 16, 0.26f, 0.27f, 0.3f, 0.06f);
        // The entrance is dark voxels at z=1, just in front of the porch face at z=2, with a light
        // lintel at y 16.
        for (int x = 62; x < 68; x++) for (int y = 6; y < 16; y++) v.Set(x, y, 1, Col(0.07f, 0.08f, 0.1f, 1f));  // indgang
        for (int x = 61; x < 69; x++) v.Set(x, 16, 1, Col(0.86f, 0.85f, 0.8f, 1f));
        Box(v, 94, 212, 6, 27, 8, 28, 0.75f, 0.74f, 0.69f, 0.08f);
        for (int f = 0; f < 3; f++) {
            int y0 = 6 + 7 * f;
            for (int x = 95; x < 211; x++) {
                v.Set(x, y0, 7, frame);
                // The long wing uses the same 7-voxel rhythm with 2 mullions, but its windows
                // start one layer above the frame line.
                if ((x - 95) % 7 >= 2) for (int y = y0 + 1; y < y0 + 6; y++) v.Set(x, y, 7, (y == y0 + 1 && (x + f) % 2 == 0) ? lip : win);
            }
        }
        Box(v, 94, 212, 27, 28, 8, 28, 0.55f, 0.55f, 0.55f, 0.05f);
        Box(v, 120, 128, 28, 32, 12, 20, 0.5f, 0.52f, 0.55f, 0.08f);
        return v;
    }

    /// <summary>Flagstang med dansk flag.</summary>
    static Vol FlagVol() {
        Vol v = new Vol(14, 30, 3);
        // A 28-high pole with a gold knob at y 28; the 10x7 flag hangs beside it from y 20.
        for (int y = 0; y < 28; y++) v.Set(1, y, 1, Col(0.88f, 0.88f, 0.86f, 1f));   // stang
        v.Set(1, 28, 1, Col(0.9f, 0.8f, 0.3f, 1f));
        for (int y = 0; y < 7; y++) for (int x = 0; x < 10; x++) {                   // dansk flag: rød baggrund, hvidt kors
            // The cross is columns x 3..4 plus row y 3 of the flag.
            bool cross = (x >= 3 && x <= 4) || y == 3;
            v.Set(2 + x, 20 + y, 1, cross ? Col(0.97f, 0.97f, 0.95f, 1f) : Col(0.8f, 0.14f, 0.16f, 1f));
        }
        return v;
    }

    /// <summary>Butiksbygning med butiksrude, dør, stribet markise og skilt på gadesiden; fladt tag eller saddeltag.</summary>
    static Vol ShopVol(System.Random rnd, int w, int d, int floors, Color wallC, Color awn, Color sign, bool pitched) {
        // The ground floor is 9 high and each upper floor adds 7. A pitched roof is capped at 12
        // layers, a flat one gets 2.
        int belly = 9, wallH = belly + 7 * (floors - 1);
        int roof = pitched ? Mathf.Min(d / 2 + 2, 12) : 2;
        Vol v = new Vol(w + 4, 6 + wallH + roof + 8, d + 4);
        for (int y = 0; y < 6; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, y, z, Col(0.5f, 0.5f, 0.5f, 0.85f + 0.2f * Hash(x, z, y)));
        for (int y = 0; y < wallH; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, 6 + y, z, Col(wallC.r, wallC.g, wallC.b, (0.92f + 0.16f * Hash(x * 5 + z, y, 13)) * (y % 2 == 0 ? 0.93f : 1f)));
        Color32 frame = Col(0.2f, 0.2f, 0.22f, 1f), inner = Col(0.17f, 0.25f, 0.3f, 1f), door = Col(0.55f, 0.46f, 0.28f, 1f);
        // The shopfront covers a 2..w-3 and y 7..12 with no bottom frame. The mullions, the inner
        // row and the door drawn after it overwrite parts of it.
        Rect(v, 0, w, d, 2, 7, w - 4, 6, frame, inner, false);                   // butiksrude
        for (int x = 9; x < w - 8; x += 8) for (int y = 7; y < 13; y++) WinPut(v, 0, w, d, x, y, 0, frame);
        // Places voxels in the door colour one layer in, at y 9, every third a up to w-9.
        for (int x = 3; x < w - 8; x += 3) WinPut(v, 0, w, d, x, 9, 1, door);
        // The door is 5 wide and 8 high at a=w-8, starting at the plinth top, so it replaces the
        // shopfront's right end.
        Rect(v, 0, w, d, w - 8, 6, 5, 8, Col(0.25f, 0.18f, 0.14f, 1f), Col(0.18f, 0.28f, 0.42f, 1f), false);
        Color32 aw = Col(awn.r, awn.g, awn.b, 1f), cream = Col(0.95f, 0.95f, 0.92f, 1f), sg = Col(sign.r, sign.g, sign.b, 1f);
        for (int x = 0; x < w; x++) {
            // Stripes switch every 2 voxels, so x 0..1 get the awning colour and x 2..3 cream.
            // They are two voxels deep at z 0..1 in front of the z=2 facade, with the sign row
            // above at y 14.
            Color32 ca = ((x >> 1) & 1) == 0 ? aw : cream;
            v.Set(2 + x, 13, 1, ca); v.Set(2 + x, 13, 0, ca);                    // markise
            v.Set(2 + x, 14, 1, sg);
        }
        for (int f = 1; f < floors; f++) {                                       // vinduer i de øvre etager
            // Upper windows start 1 above each upper floor's base. For example, f=1 gives y=16.
            for (int x = 2; x + 4 <= w - 2; x += 7) Rect(v, 0, w, d, x, 6 + belly + 7 * (f - 1) + 1, 4, 5, Col(0.93f, 0.93f, 0.88f, 1f), inner, true);
        }
        int topY = 6 + wallH;
        Color roofC = new Color(0.45f, 0.24f, 0.18f);
        if (pitched) {                                                           // saddeltag
            for (int rz = 0; rz <= roof; rz++) {
                int z0 = 1 + rz, z1 = d + 2 - rz;
                if (z0 > z1) break;
                for (int z = z0; z <= z1; z++) for (int x = 1; x <= w + 2; x++)
                    v.Set(x, topY + rz, z, Col(roofC.r, roofC.g, roofC.b, 0.82f + 0.18f * Hash(x, z, rz) + (rz % 2 == 0 ? 0f : 0.08f)));
            }
        } else {                                                                 // fladt tag med kant
            for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++) {
                bool edge = x == 2 || z == 2 || x == w + 1 || z == d + 1;
                v.Set(x, topY, z, Col(0.36f, 0.36f, 0.38f, 1f));
                // The edge ring uses the wall colour at 85% brightness.
                if (edge) v.Set(x, topY + 1, z, Col(wallC.r * 0.85f, wallC.g * 0.85f, wallC.b * 0.85f, 1f));
            }
        }
        return v;
    }

    /// <summary>Familiehus i rød tegl med to etager og valmtag.</summary>
    static Vol FamiliehusVol() {
        int w = 68, d = 34, belly = 18;
        Vol v = new Vol(w + 4, 6 + belly + 12, d + 4);
        for (int y = 0; y < 6; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, y, z, Col(0.5f, 0.5f, 0.5f, 0.85f + 0.2f * Hash(x, z, y)));
        for (int y = 0; y < belly; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, 6 + y, z, Col(0.6f, 0.28f, 0.2f, (0.9f + 0.18f * Hash(x * 5 + z, y, 13)) * (y % 2 == 0 ? 0.94f : 1f)));
        Color32 glass = Col(0.11f, 0.12f, 0.14f, 1f), frame = Col(0.2f, 0.28f, 0.35f, 1f);
        for (int f = 0; f < 2; f++)
            for (int x = 3; x + 2 <= w - 3; x += 5) {
                // This skips windows near the door at w/2-3. For example, w=68 drops x=28, 33 and
                // 38, leaving room for the door at 31..36.
                if (f == 0 && x + 2 >= w / 2 - 4 && x <= w / 2 + 4) continue;
                Rect(v, 0, w, d, x, 6 + 9 * f + 2, 2, 6, glass, frame, true);
            }
        Rect(v, 0, w, d, w / 2 - 3, 6, 6, 9, Col(0.2f, 0.14f, 0.1f, 1f), Col(0.12f, 0.2f, 0.3f, 1f), false);  // hoveddør
        int topY = 6 + belly;
        // valmtag
        for (int rz = 0; rz < 12; rz++) {
            int z0 = 1 + rz * 2, z1 = d + 2 - rz * 2;
            int x0 = 1 + rz * 2, x1 = w + 2 - rz * 2;
            if (z0 > z1 || x0 > x1) break;
            for (int z = z0; z <= z1; z++) for (int x = x0; x <= x1; x++)
                v.Set(x, topY + rz, z, Col(0.44f, 0.2f, 0.16f, 0.82f + 0.18f * Hash(x, z, rz) + (rz % 2 == 0 ? 0f : 0.06f)));
        }
        return v;
    }

    /// <summary>Bibliotek: mørk bygning med tre rækker vinduer, fladt tag og en tagenhed.</summary>
    static Vol LibraryVol() {
        int w = 64, d = 44, belly = 24;
        Vol v = new Vol(w + 4, 6 + belly + 8, d + 4);
        for (int y = 0; y < 6; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, y, z, Col(0.45f, 0.45f, 0.45f, 0.85f + 0.2f * Hash(x, z, y)));
        for (int y = 0; y < belly; y++) for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)
            v.Set(x, 6 + y, z, Col(0.33f, 0.32f, 0.33f, 0.92f + 0.14f * Hash(x * 5 + z, y, 7)));
        Color32 glass = Col(0.86f, 0.86f, 0.84f, 1f), frame = Col(0.16f, 0.24f, 0.32f, 1f);
        for (int f = 0; f < 3; f++)
            for (int x = 2; x + 4 <= w - 2; x += 6) Rect(v, 0, w, d, x, 6 + 8 * f + 2, 4, 4, glass, frame, true);
        for (int z = 2; z <= d + 1; z++) for (int x = 2; x <= w + 1; x++)   // fladt tag
            v.Set(x, 6 + belly, z, Col(0.52f, 0.52f, 0.54f, 0.9f + 0.10f * Hash(x, z, 2)));
        Box(v, 10, 22, 6 + belly + 1, 6 + belly + 5, 10, 22, 0.45f, 0.47f, 0.5f, 0.08f);
        return v;
    }

    static Vol ZebraVol() {                                  // fodgængerovergang med striber
        Vol v = new Vol(16, 1, 10);
        // Stripes run 2 on, 2 off along x, each 10 long.
        for (int x = 0; x < 16; x++) if (x % 4 < 2) for (int z = 0; z < 10; z++) v.Set(x, 0, z, Col(0.94f, 0.94f, 0.9f, 1f));
        return v;
    }
    static Vol StopVol() {                                   // stoplinje
        Vol v = new Vol(16, 1, 2);
        for (int x = 0; x < 16; x++) for (int z = 0; z < 2; z++) v.Set(x, 0, z, Col(0.94f, 0.94f, 0.9f, 1f));
        return v;
    }
    static Vol SignalVol() {                                 // lyssignal: stolpe med boks
        Vol v = new Vol(5, 22, 5);
        Color32 steel = Col(0.2f, 0.21f, 0.23f, 1f), box = Col(0.1f, 0.1f, 0.11f, 1f);
        for (int y = 0; y < 16; y++) v.Set(2, y, 2, steel);
        // The lamp box is 3x3 at y 16..21. The lamps at z 0 and 4 sit one voxel outside it on both
        // faces: red at y 20, amber at y 18, green at y 16.
        for (int y = 16; y < 22; y++) for (int z = 1; z <= 3; z++) for (int x = 1; x <= 3; x++) v.Set(x, y, z, box);
        int[] sides = { 0, 4 };                              // rødt/gult/grønt på begge sider
        foreach (int a in sides) {
            v.Set(2, 20, a, Col(0.95f, 0.15f, 0.12f, 1f));
            v.Set(2, 18, a, Col(0.45f, 0.38f, 0.1f, 1f));
            v.Set(2, 16, a, Col(0.15f, 0.85f, 0.3f, 1f));
        }
        return v;
    }

    void SetFinishParams() {
        // These fields are read by `CrossRoad` and must be set first. plzLo..plzHi span 50 before
        // to 22 after sFin, and the parking range follows up to 8 before the end.
        sFin = L - 64f;
        sHov = L - 246f;
        plzLo = sFin - 50f; plzHi = sFin + 22f;
        parkLo = sFin + 22f; parkHi = L - 8f;
        // The crossing road is anchored at the course position found at arc length sHov.
        xRd = course.GetPosition(sHov).x;
        zHov = course.GetPosition(sHov).z;
        cS = course.urbanCornerS; cN = course.urbanCornerN;
        // dN takes the negative of `urbanDirN`, while dS keeps `urbanDirS` as it is.
        dS = course.urbanDirS; dN = -course.urbanDirN;
    }

    static bool InStub(float wx, float wz, Vector2 o, Vector2 dir, float hw = 4f) {
        // uf is the offset along dir and vf the offset across it, both measured from o. With
        // o=(0,0) and dir=(1,0), the point (10,3) has uf=10, vf=3 and lies inside; (10,5) lies
        // outside.
        float uf = (wx - o.x) * dir.x + (wz - o.y) * dir.y;
        float vf = -(wx - o.x) * dir.y + (wz - o.y) * dir.x;
        return uf > -4f && uf < 75f && Mathf.Abs(vf) < hw;
    }

    /// <summary>Giver asfaltfarve hvis (wx, wz) ligger på tværvejen eller en af sidevejene.</summary>
    bool CrossRoad(float wx, float wz, float d, float walkOut, ref Color c) {
        // The crossing road is an axis-aligned band 8 wide along x, 140 long, centred on (xRd,
        // zHov).
        bool onHov = Mathf.Abs(wz - zHov) < 4f && Mathf.Abs(wx - xRd) < 70f;
        bool onIndkoeb = InStub(wx, wz, cS, dS, 4f) || InStub(wx, wz, cN, dN, 4f);
        // c is written only on a hit, so callers keep their colour when this returns false.
        if (!(onHov || onIndkoeb)) return false;
        c = new Color(0.2f, 0.2f, 0.22f);
        return true;
    }
}
