/*
 * Builds the voxel scenery and classifies ground points. BuildTrees first fills small per-stretch
 * mesh pools, then samples random spots beside the course. It rejects spots that are too close to
 * a road, fail a noise-based density test, or fall in a cell of the houseOcc grid it shares with
 * house placement. The static *Vol builders each fill a Vol grid. BuildFbgLandmarks turns those
 * grids into meshes with VolMesh and places them with Spawn beside the road surface. The point
 * tests check a cheap rectangle first, then circles, segments or polygons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour {
    // Træer, buske og sten langs banen; artsblandingen skifter med strækningen (efterår, sommer, fyr og sten).
    int BuildTrees() {
        // A zero or negative treeCount creates nothing, not even the parent object.
        if (treeCount <= 0) return 0;
        // The seed comes from course.seed, so a course always gets the same scenery. Mesh building
        // and placement draw from this one generator, so adding or reordering any mesh step shifts
        // every later placement.
        var rng = new System.Random(course.seed * 31 + 5);
        Color tr = new Color(0.36f, 0.24f, 0.14f), birk = new Color(0.9f, 0.9f, 0.86f);
        // traeer is indexed by stretch ti (0, 1, 2). busker and klipper are extra pools used only
        // by stretches 1 and 2.
        var traeer = new[] { new List<Mesh>(), new List<Mesh>(), new List<Mesh>() };
        var busker = new List<Mesh>();
        var efteraar = new[] {
            P(new[] { 0.75f, 0.15f, 0.1f, 0.85f, 0.3f, 0.1f, 0.65f, 0.12f, 0.12f }),
            P(new[] { 0.9f, 0.5f, 0.1f, 0.85f, 0.4f, 0.08f, 0.95f, 0.6f, 0.15f }),
            P(new[] { 0.7f, 0.7f, 0.15f, 0.55f, 0.65f, 0.15f, 0.8f, 0.75f, 0.2f }),
            P(new[] { 0.25f, 0.32f, 0.3f, 0.3f, 0.38f, 0.35f }) };
        // Four palettes with two variants each give stretch 0 eight meshes.
        for (int j = 0; j < efteraar.Length; ++j) for (int k = 0; k < 2; ++k)
            traeer[0].Add(VolMesh(Broadleaf(rng, 10 + rng.Next(6), 8 + rng.Next(3), efteraar[j], tr, false), "Efteraar"));
        var sommer = new[] {
            P(new[] { 0.3f, 0.65f, 0.15f, 0.4f, 0.75f, 0.2f, 0.25f, 0.55f, 0.15f }),
            P(new[] { 0.55f, 0.8f, 0.2f, 0.45f, 0.75f, 0.15f }) };
        // Stretch 1 gets four meshes here and two more from the next loop, six in all.
        for (int j = 0; j < sommer.Length; ++j) for (int k = 0; k < 2; ++k)
            traeer[1].Add(VolMesh(Broadleaf(rng, 9 + rng.Next(5), 7 + rng.Next(3), sommer[j], tr, false), "Sommer"));
        for (int j = 0; j < 2; ++j)
            traeer[1].Add(VolMesh(Broadleaf(rng, 13 + rng.Next(4), 5 + rng.Next(2), P(new[] { 0.5f, 0.75f, 0.25f, 0.6f, 0.8f, 0.3f }), birk, true), "Birk"));
        // These meshes get 0 as the first size argument, unlike the trees.
        for (int i = 0; i < 3; ++i)
            busker.Add(VolMesh(Broadleaf(rng, 0, 3 + rng.Next(2), P(new[] { 0.35f, 0.7f, 0.2f, 0.45f, 0.78f, 0.25f }), tr, false), "Busk"));
        // Stretch 2 gets three Pine meshes and two Broadleaf meshes.
        for (int k = 0; k < 3; ++k)
            traeer[2].Add(VolMesh(Pine(rng, 20 + rng.Next(10), 5 + rng.Next(3), P(new[] { 0.12f, 0.3f, 0.15f, 0.16f, 0.36f, 0.18f, 0.1f, 0.25f, 0.14f }), tr), "Fyr"));
        for (int k = 0; k < 2; ++k)
            traeer[2].Add(VolMesh(Broadleaf(rng, 5 + rng.Next(3), 5 + rng.Next(2), P(new[] { 0.4f, 0.5f, 0.2f, 0.5f, 0.55f, 0.25f }), tr, false), "Kratege"));
        var klipper = new List<Mesh>();
        // The three rocks get sizes 3, 5 and 7.
        for (int i = 0; i < 3; ++i) klipper.Add(VolMesh(Rock(rng, 3 + i * 2), "Sten"));
        var parent = new GameObject("VoxelTraeer").transform; parent.SetParent(transform, false);
        // This grid is shared with house placement. HashSet.Add returns false for a taken cell, so
        // a tree never lands in a cell already used by a house or an earlier tree.
        var occ = houseOcc;
        int antal = 0;
        // Attempts are capped at eight times treeCount, so heavy rejection can return fewer than
        // treeCount. For example, 200 trees allow at most 1600 tries.
        for (int tried = 0; tried < treeCount * 8 && antal < treeCount; ++tried) {
            float d = (float)rng.NextDouble() * L;
            var center = course.GetPosition(d);
            // The heading comes from a one-unit finite difference, flattened to the ground plane.
            // Near-zero headings are skipped before normalizing.
            var dirV = course.GetPosition(d + 1f) - center;
            dirV.y = 0f;
            if (dirV.sqrMagnitude < 0.0001f) continue;
            dirV.Normalize();
            // Rotating (x, z) to (z, -x) gives the horizontal perpendicular to the heading.
            var side = new Vector3(dirV.z, 0f, -dirV.x);
            // The offset is at least halfW + 5. The power of 1.6 pushes draws toward the road: a
            // draw of 0.5 adds only about 0.33 × treeMaxOffset.
            float off = halfW + 5f + Mathf.Pow((float)rng.NextDouble(), 1.6f) * treeMaxOffset;
            if (rng.NextDouble() < 0.5) off = -off;
            var spot = center + side * off;
            // Road re-checks the spot against every road, so a spot near another part of the
            // course is rejected too. It also returns along, which picks the stretch.
            if (!Road(spot.x, spot.z, out float roadDist, out float along) || roadDist < halfW + 4.5f) continue;
            // along / L is the fraction of the course. Perlin noise moves it by up to ±0.03, so
            // stretch borders wobble. Repeat wraps the result into [0, 1).
            float t = Mathf.Repeat(along / L + (Mathf.PerlinNoise(spot.x * 0.01f + 50f, spot.z * 0.01f + 50f) - 0.5f) * 0.06f, 1f);
            // Thirds of the course map to stretches 0, 1 and 2. For example, t = 0.5 gives 1. Min
            // keeps a value that rounds up to 3 inside the array.
            int ti = Mathf.Min(2, (int)(t * 3f));
            float h1 = Mathf.PerlinNoise(spot.x * 0.025f + 7f, spot.z * 0.025f + 3f);
            // This is the chance to keep the spot. Stretch 1 forms dense groves (0.9) where noise
            // is above 0.55 and is sparse (0.12) elsewhere. Stretch 0 is 1 or 0.25 around a 0.4
            // threshold. Stretch 2 is a flat 0.22.
            float prop = ti == 1 ? (h1 > 0.55f ? .9f : .12f) : ti == 0 ? (h1 > 0.4f ? 1f : .25f) : 0.22f;
            if (rng.NextDouble() > prop) continue;
            // The key packs the 3-unit cell indices, with the x index shifted into the high bits.
            long key = ((long)Mathf.FloorToInt(spot.x / 3f) << 32) ^ Mathf.FloorToInt(spot.z / 3f);
            if (!occ.Add(key)) continue;
            Mesh mesh;
            double r2 = rng.NextDouble();
            // Stretch 1 uses a Busk 25% of the time, and stretch 2 uses a rock 30% of the time.
            // Otherwise a mesh comes from the stretch's own pool.
            if (ti == 1 && r2 < 0.25) mesh = busker[rng.Next(busker.Count)];
            else if (ti == 2 && r2 < 0.3) mesh = klipper[rng.Next(klipper.Count)];
            else mesh = traeer[ti][rng.Next(traeer[ti].Count)];
            // The object is set 0.3 below the terrain height so its base stays buried on slopes.
            float gy = TerH(spot.x, spot.z);
            var go = new GameObject("Traeobjekt");
            go.transform.SetParent(parent, false);
            float scale = 0.85f + 0.45f * (float)rng.NextDouble();
            // Course coordinates are converted with WorldOrigin.ToUnity. The random yaw and the
            // 0.85–1.3 scale hide the reuse of shared meshes.
            go.transform.SetPositionAndRotation(WorldOrigin.ToUnity(new Vector3(spot.x, gy - 0.3f, spot.z)), Quaternion.Euler(0f, (float)rng.NextDouble() * 360f, 0f));
            go.transform.localScale = Vector3.one * scale;
            go.isStatic = true;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            mr.receiveShadows = true;
            antal++;
        }
        return antal;
    }

    /// <summary>
    /// Returns the distance from (x, z) to the segment packed in s as (x0, z0, x1, z1). The
    /// projection is clamped to the ends, and Max keeps a zero-length segment from dividing by
    /// zero. For example, point (5, 3) and segment (0, 0)–(10, 0) give t = 0.5 and a distance of 3.
    /// </summary>
    static float SegDist(float x, float z, Vector4 s) {
        float dx = s.z - s.x, dz = s.w - s.y;
        float t = Mathf.Clamp01(((x - s.x) * dx + (z - s.y) * dz) / Mathf.Max(0.0001f, dx * dx + dz * dz));
        float ex = x - (s.x + t * dx), ez = z - (s.y + t * dz);
        return Mathf.Sqrt(ex * ex + ez * ez);
    }

    static bool InSondermarken(float x, float z) { return x > -270f && x < 300f && z < -440f && z > -800f; }

    // 0 = græs, 1 = plads eller sti, 2 = cisternerne.
    static int SmSurface(float x, float z) {
        // Order matters: the cistern wins over the plaza, and the plaza wins over the paths.
        if (!InSondermarken(x, z)) return 0;
        if (Vector2.Distance(new Vector2(x, z), SmCistern) < SmCisternR) return 2;
        // Only the half of the plaza circle with z below the centre (plus 0.5) counts.
        if (z < SmPlaza.y + 0.5f && Vector2.Distance(new Vector2(x, z), SmPlaza) < SmPlazaR) return 1;
        // SmPathW holds full widths, so the test compares against half of each width.
        for (int i = 0; i < SmPaths.Length; ++i)
            if (SegDist(x, z, SmPaths[i]) < SmPathW[i] * 0.5f) return 1;
        return 0;
    }

    static bool SmLawn(float x, float z) {
        // The first rectangle is a closed box. The second has no lower z bound and relies on the
        // caller's own area checks.
        if (z > -508f && z < -444f && x > -125f && x < 45f) return true;
        if (x > -79f && x < -33f && z <= -506f) return true;
        return false;
    }

    // Frederiksberg Slot: hovedfløj med to sidefløje, mansardtag med kviste, terrasse og portbygning med bue.
    static Vol SlotVol() {
        // X and Z map world coordinates to voxel indices at two voxels per unit, measured from
        // SlotX0 and SlotZ0. For example, SlotX0 + 10 maps to 20.
        var v = new Vol(156, 62, 230);
        Color32 warm = Col(0.88f, 0.74f, 0.44f), frame = Col(0.95f, 0.94f, 0.9f), glass = Col(0.16f, 0.22f, 0.3f);
        Func<float, int> X = (gx) => Mathf.RoundToInt((gx - SlotX0) * 2f), Z = (gz) => Mathf.RoundToInt((gz - SlotZ0) * 2f);
        // Cuts windows four voxels wide into all four walls of the box [a,b)×[c,d). The outer
        // layer becomes frame or is cleared to default(Color32), and the layer behind becomes
        // glass. Because of the v.Has check it only changes existing voxels, so it must run after
        // cellen.
        Action<int, int, int, int, int, int, int, int> vinduer = (a, b, c, d, y0, floors, fh, wh) => {
            for (int wall = 0; wall < 4; wall++) {
                // Walls 0 and 1 run along x with length b - a. Walls 2 and 3 run along z with
                // length d - c.
                int l = wall < 2 ? b - a : d - c;
                // Window starts step by 7 from 3 and keep a margin of 3. For example, l = 40 gives
                // starts 3, 10, 17, 24 and 31.
                for (int fl = 0; fl < floors; fl++)
                    for (int first = 3; first + 4 <= l - 3; first += 7)
                        for (int i = 0; i < 4; i++) {
                            bool end0 = i == 0 || i == 3;
                            for (int v2 = 0; v2 < wh; v2++) {
                                // Each window row begins two voxels above its floor's base at y0 +
                                // fl × fh.
                                int y = y0 + fl * fh + 2 + v2;
                                bool frame2 = end0 || v2 == 0 || v2 == wh - 1;
                                for (int depth = 0; depth < 2; depth++) {
                                    int x, z;
                                    if (wall == 0) { x = a + first + i; z = c + depth; }
                                    else if (wall == 1) { x = a + first + i; z = d - 1 - depth; }
                                    else if (wall == 2) { x = a + depth; z = c + first + i; }
                                    else { x = b - 1 - depth; z = c + first + i; }
                                    if (v.Has(x, y, z)) { if (depth == 0) v.Set(x, y, z, frame2 ? frame : default(Color32)); else if (!frame2) v.Set(x, y, z, glass); }
                                }
                            }
                        }
            }
        };
        // Builds a five-voxel grey plinth and a wall above it up to the eave.
        Action<int, int, int, int, int> cellen = (a, b, c, d, eave) => {
            Box(v, a, b, 0, 5, c, d, 0.62f, 0.6f, 0.56f, 0.1f, 3);
            Box(v, a, b, 5, eave, c, d, 0.88f, 0.74f, 0.44f, 0.06f, 4);
        };
        // Draws a light eave ring one voxel outside the footprint, then stacks layers that shrink
        // inward until the footprint vanishes. For mansard roofs, layers 0–8 step in by
        // 0,0,1,1,2,2,3,3,4, giving a steep lower part. Above that each layer steps in two more,
        // and those shallow layers are drawn 8% brighter.
        Action<int, int, int, int, int, bool> tag = (a, b, c, d, eave, mansard) => {
            for (int z = c - 1; z <= d; z++) for (int x = a - 1; x <= b; x++) if (x < a || x >= b || z < c || z >= d) v.Set(x, eave, z, Col(0.93f, 0.91f, 0.86f));
            for (int s = 0; s < 40; s++) {
                int i = mansard ? (s < 9 ? s / 2 : 4 + (s - 8) * 2) : s;
                if (a + i >= b - i || c + i >= d - i) break;
                float shade = mansard && s >= 9 ? 1.08f : 1f;
                for (int z = c + i; z < d - i; z++) for (int x = a + i; x < b - i; x++) v.Set(x, eave + s, z, mansard ? Col(0.42f * shade, 0.66f * shade, 0.58f * shade, 0.9f + 0.15f * Hash(x, z, s)) : Col(0.3f, 0.33f, 0.38f, 0.88f + 0.15f * Hash(x, z, s)));
            }
            // Only mansard roofs get dormers, on the two walls facing z. They use the same 7-voxel
            // spacing as the windows, so they line up above them. Each dormer sits one voxel
            // further in for every two rows.
            if (!mansard) return;
            for (int wall = 0; wall < 2; wall++)
                for (int first = 3; first + 4 <= b - a - 3; first += 7)
                    for (int i = 1; i <= 5; i++) {
                        int depth = i / 2, z = wall == 0 ? c + depth : d - 1 - depth;
                        for (int x = 0; x < 4; x++)
                            v.Set(a + first + x, eave + i, z, x == 0 || x == 3 || i == 1 || i == 5 ? frame : glass);
                    }
        };
        int mainEave = 37;
        var cells = new[] { new[] { X(-54.5f), X(-10.7f), Z(-340f), Z(-320f) }, new[] { X(-67.9f), X(-54.5f), Z(-355f), Z(-309f) }, new[] { X(-10.7f), X(2.7f), Z(-355f), Z(-309f) } };
        // All walls are built before any windows are cut and before any roof is drawn, because
        // vinduer only changes voxels that exist.
        foreach (var cell in cells) cellen(cell[0], cell[1], cell[2], cell[3], mainEave);
        foreach (var cell in cells) vinduer(cell[0], cell[1], cell[2], cell[3], 7, 3, 10, 6);
        foreach (var cell in cells) tag(cell[0], cell[1], cell[2], cell[3], mainEave, true);
        int sideEave = 25;
        var side = new[] { new[] { X(-63f), X(-53f), Z(-392f), Z(-355f) }, new[] { X(-12.2f), X(-2.2f), Z(-392f), Z(-355f) } };
        foreach (var cell in side) cellen(cell[0], cell[1], cell[2], cell[3], sideEave);
        foreach (var cell in side) vinduer(cell[0], cell[1], cell[2], cell[3], 7, 2, 9, 5);
        // The wing roofs start 16 voxels before the wing's own z range.
        foreach (var cell in side) tag(cell[0], cell[1], cell[2] - 16, cell[3], sideEave, false);
        // Terrassen: elliptisk ring om cisternen med sokkel, gul mur, tagdække og ovenlys.
        for (int z = 0; z < v.sz; z++) {
            for (int x = 0; x < v.sx; x++) {
                // px and pz are the voxel centre in world units, measured from the point (-32.6,
                // -392).
                float px = SlotX0 + (x + 0.5f) * 0.5f - -32.6f, pz = SlotZ0 + (z + 0.5f) * 0.5f - -392f;
                // Only the half with pz ≤ 0 is built.
                if (pz > 0) continue;
                // A cell is kept when it lies inside the outer ellipse (30.4 × 23) but outside the
                // cistern ellipse (20.4 × SmCisternR).
                float outer = px / 30.4f * (px / 30.4f) + pz / 23f * (pz / 23f), inner = px / 20.4f * (px / 20.4f) + pz / SmCisternR * (pz / SmCisternR);
                if (outer > 1 || inner <= 1) continue;
                // r / √outer is the outer ellipse's radius along this cell's ray, so -pastOuter is
                // the inward distance from the outer edge. pastInner is the outward distance from
                // the inner ellipse. inset is the smaller of the two. For example, outer = 0.25
                // puts the edge at 2·r, so -pastOuter = r.
                float r = Mathf.Sqrt(px * px + pz * pz), pastOuter = r - r / Mathf.Sqrt(outer) * 1, pastInner = r - r / Mathf.Sqrt(inner), inset = Mathf.Min(-pastOuter, pastInner);
                for (int h = 0; h < 5; ++h) v.Set(x, h, z, Col(0.62f, 0.6f, 0.56f, 0.95f + 0.1f * Hash(x, z, h)));
                for (int h = 5; h < sideEave; ++h) v.Set(x, h, z, Col(0.88f, 0.74f, 0.44f, 0.97f + 0.06f * Hash(x * 5 + z, h, 4)));
                // Within half a unit of either edge, only a light coping layer is set at height
                // sideEave.
                if (inset < .5f) v.Set(x, sideEave, z, Col(0.93f, 0.91f, 0.86f));
                // The roof rises two layers per unit from the nearest edge, up to 12 layers. For
                // example, inset = 3 gives part 6.
                int part = Mathf.FloorToInt(inset * 2); bool ov = inset < .5f;
                for (int h = ov ? 1 : 0; h <= part && h < 12; ++h) v.Set(x, sideEave + h, z, Col(0.3f, 0.33f, 0.38f, 0.88f + 0.15f * Hash(x, z, h)));
                // Only the outer wall band gets windows. The polar angle is scaled into a
                // repeating pattern whose fraction opens windows between 0.25 and 0.78, framed
                // near both ends, in two rows starting at heights 9 and 18.
                if (-pastOuter < .55f) {
                    float rad = Mathf.Abs(Mathf.Atan2(pz / 23f, px / 30.4f)) * 0.5f * 53.4f / 3.5f, it = Mathf.Repeat(rad, 1f);
                    if (it > 0.25f && it < 0.78f) for (int t = 0; t < 2; ++t) for (int h = 0; h < 5; ++h) {
                        bool edge = h == 0 || h == 4 || it < .33f || it > .7f;
                        v.Set(x, 7 + t * 9 + 2 + h, z, edge ? frame : glass);
                    }
                }
            }
        }
        // Portbygningen med gennemkørsel, bue og buevindue.
        int px0 = X(-40.6f), px1 = X(-24.6f), pz0 = Z(-415f), pz1 = Z(-404f);
        cellen(px0, px1, pz0, pz1, 34);
        vinduer(px0, px1, pz0, pz1, 7, 3, 9, 5);
        tag(px0, px1, pz0, pz1, 34, false);
        // The arch is centred on bx, with a radius of 4 voxels and a springing height of 16.
        int bx = X(-32.6f), br = 4, by = 16;
        // Carves the passage from one voxel in front of the gate to Z(-389). Each slice is a
        // rectangle below by plus a half-disc above it.
        for (int z = pz0 - 1; z < Z(-389f); ++z)
            for (int x = bx - br; x < bx + br; ++x) for (int y = 4; y < by + br; ++y) {
                float dx = x + 0.5f - bx, dy = y - by;
                if (y < by || dx * dx + dy * dy <= br * br) v.Set(x, y, z, default(Color32));
            }
        // The frame ring is 1.2 voxels thick on the front face. Below by, dy is clamped to 0, so
        // the ring becomes straight jambs.
        for (int x = bx - br - 1; x <= bx + br; ++x) for (int y = 4; y <= by + br + 1; ++y) {
            float dx = x + 0.5f - bx, dy = y - by, d = Mathf.Sqrt(dx * dx + Mathf.Max(0, dy) * Mathf.Max(0, dy));
            if (d >= br && d < br + 1.2f) v.Set(x, y, pz0, frame);
        }
        // The fanlight sits one layer behind the frame. Its bars are 9° wide every 30°, plus a
        // solid bottom row.
        for (int x = bx - br; x < bx + br; ++x) for (int y = by; y < by + br; ++y) {
            float dx = x + 0.5f - bx, dy = y + 0.5f - by;
            if (dx * dx + dy * dy > br * br) continue;
            bool here = Mathf.Repeat(Mathf.Atan2(dy, dx) * Mathf.Rad2Deg + 11f, 30f) < 9f || y == by;
            v.Set(x, y, pz0 + 1, here ? frame : glass);
        }
        // Refills the two front layers with wall outside the arch frame, from y 7 to 24. This
        // covers any windows vinduer cut there.
        for (int x = bx - br - 2; x <= bx + br + 1; ++x)
            for (int y = 7; y < 25; ++y) {
                float dx = x + 0.5f - bx, dy = y - by;
                if (Mathf.Sqrt(dx * dx + Mathf.Max(0, dy) * Mathf.Max(0, dy)) < br + 1.2f) continue;
                v.Set(x, y, pz0, warm);
                v.Set(x, y, pz0 + 1, warm);
            }
        return v;
    }

    // Cisternerne: fladt podium og en trappet glaspyramide med lyse diagonaler.
    static Vol CisternVol() {
        var v = new Vol(22, 12, 22);
        // Each of the ten layers shrinks by one voxel per side: h = 0 spans 1..20, and h = 9 spans
        // 10..11.
        for (int h = 0; h < 10; ++h)
            for (int z = 1 + h; z < 21 - h; ++z) for (int x = 1 + h; x < 21 - h; ++x) {
                bool corner = z == 1 + h || z == 20 - h || x == 1 + h || x == 20 - h ? z == x || z + x == 21 : false;
                // Cells on the diagonals z = x and z + x = 21 are the layer's corners, since each
                // layer spans 1..20. Drawing them light gives the ridge lines.
                bool ridge = z == x || z + x == 21;
                v.Set(x, h + 1, z, ridge || corner ? Col(0.92f, 0.92f, 0.9f) : Col(0.55f, 0.66f, 0.72f, 0.9f + 0.15f * Hash(x, z, h)));
            }
        // The full 22×22 podium is drawn last, at y = 0.
        for (int z = 0; z < 22; ++z) for (int x = 0; x < 22; ++x) v.Set(x, 0, z, Col(0.8f, 0.78f, 0.74f));
        return v;
    }

    int BuildFbgLandmarks() {
        var parent = new GameObject("FrederiksbergBygninger").transform; parent.SetParent(transform, false);
        var slot = SlotVol();
        float sy = course.RoadSurfaceY(-32.6f, -418) + 0.1f;
        // The palace is lowered by four voxels so the plinth sits below the road surface height.
        var sp = new Vector3(SlotX0 + slot.sx * 0.25f, sy - 4 * voxelSize, SlotZ0 + slot.sz * 0.25f);
        Spawn(VolMesh(slot, "FrederiksbergSlot"), sp, Quaternion.identity, parent, "FrederiksbergSlot", true);
        var lampMesh = VolMesh(GateLampVol(), "PortLygte");
        float[] lampX = { -37.1f, -28.1f };
        foreach (float x in lampX)
            Spawn(lampMesh, new Vector3(x, course.RoadSurfaceY(x, -416f) + 0.1f - 1f, -416f), Quaternion.identity, parent, "PortLygte", true);
        BuildRunddel(parent);
        BuildSoendermarkIndgang(parent);
        BuildFbgIcons(parent);
        int landmarks = BuildFbgBlocks(parent) + BuildFbgHuse(parent);
        // Christiansborg and the inner-city road are only built when course.Kbh and
        // IndreBy.Sandbox are both set.
        if (course.Kbh && IndreBy.Sandbox) landmarks += BuildChristiansborg(parent);
        if (course.Kbh && IndreBy.Sandbox) BuildIndreByVej(parent);
        Spawn(VolMesh(CisternVol(), "Cisternerne"), new Vector3(SmCistern.x, GroundAt(SmCistern.x, SmCistern.y) + 0.02f, SmCistern.y), Quaternion.identity, parent, "Cisternerne", true);
        // Adds a fixed 9 to the counts from the block, house and Christiansborg builders.
        return 9 + landmarks;
    }

    static VoxelWorld.Vol FenceVol() {
        var v = new VoxelWorld.Vol(8, 6, 1);
        var dim = Col(0.1f, 0.1f, 0.11f);
        // Posts stand at columns 0, 3 and 6, with rails at rows 3 and 5.
        for (int x = 0; x < 8; ++x) for (int y = 0; y < 6; ++y)
            if (x % 3 == 0 || y == 3 || y == 5) v.Set(x, y, 0, dim);
        return v;
    }

    // Portlygten: lys stolpe med lysende lanterne og sort hætte.
    static VoxelWorld.Vol GateLampVol() {
        var v = new VoxelWorld.Vol(2, 13, 2);
        // Nine voxels of post, then a two-row bright lantern, a dark row at 11, and two diagonal
        // dark voxels on top.
        for (int y = 0; y < 9; ++y) for (int x = 0; x < 2; ++x) for (int z = 0; z < 2; ++z) v.Set(x, y, z, Col(0.7f, 0.68f, 0.64f, 0.95f + 0.1f * Hash(x, y, z)));
        for (int y = 9; y < 12; ++y) for (int x = 0; x < 2; ++x) for (int z = 0; z < 2; ++z) v.Set(x, y, z, y == 11 ? Col(0.1f, 0.1f, 0.11f) : Col(0.98f, 0.9f, 0.62f));
        v.Set(0, 12, 0, Col(0.1f, 0.1f, 0.11f)); v.Set(1, 12, 1, Col(0.1f, 0.1f, 0.11f));
        return v;
    }

    // Orange teglhus med hvide vindueskarme, mansardtag med kviste og to skorstene.
    static VoxelWorld.Vol OrangeHouseVol(int w, int d) {
        // A two-voxel margin on each side leaves room for the eave ring. The wall top hy is 13.
        var hv = new VoxelWorld.Vol(w + 4, 32, d + 4); var x0 = 2; var x1 = w + 2; var z0 = 2; var z1 = d + 2; var hy = 13;
        var white = Col(0.95f, 0.94f, 0.9f, 1f); var glass = Col(0.16f, 0.22f, 0.3f, 1f);
        Box(hv, x0, x1, 0, 3, z0, z1, 0.6f, 0.58f, 0.55f, 0.1f, 3); Box(hv, x0, x1, 3, hy, z0, z1, 0.86f, 0.46f, 0.24f, 0.07f, 4);
        // Windows use the same 7-voxel spacing as the palace, spanning heights 4..11. The top row
        // keeps only the middle two columns, raising the head. Frame voxels go on the outer layer
        // and glass on the inner.
        for (int e = 0; e < 4; e++) { int l = e < 2 ? w : d;
            for (int sx = 3; sx + 4 <= l - 3; sx += 7)
                for (int i = 0; i < 4; i++)
                    for (int y = 0; y < 8; y++) { bool top = y == 7, mid = i == 1 || i == 2; if (top && !mid) continue; bool frame = !mid || y == 0 || top || y == 6 && !mid; int wy = 4 + y;
                        for (int z = 0; z < 2; z++) {
                            int x, zz;
                            if (e == 0) { x = x0 + sx + i; zz = z0 + z; } else if (e == 1) { x = x0 + sx + i; zz = z1 - 1 - z; } else if (e == 2) { x = x0 + z; zz = z0 + sx + i; } else { x = x1 - 1 - z; zz = z0 + sx + i; }
                            if (z == 0) hv.Set(x, wy, zz, frame ? white : default(Color32)); else if (!frame) hv.Set(x, wy, zz, glass);
                        }
                } }
        // Mansardtag.
        for (int z = z0 - 1; z <= z1; z++) for (int x = x0 - 1; x <= x1; x++) if (x < x0 || x >= x1 || z < z0 || z >= z1) hv.Set(x, hy, z, Col(0.93f, 0.91f, 0.86f));
        // The roof steps in by one voxel every two layers for the first eight layers, then by two
        // per layer. It stops once the footprint vanishes.
        for (int s = 0; s < 30; s++) { int i = s < 8 ? s / 2 : 3 + (s - 7) * 2; if (x0 + i >= x1 - i || z0 + i >= z1 - i) break;
            for (int z = z0 + i; z < z1 - i; z++) for (int x = x0 + i; x < x1 - i; x++) hv.Set(x, hy + s, z, Col(0.28f, 0.27f, 0.29f, 0.88f + 0.15f * Hash(x, z, s))); }
        // Kviste på de to langsider.
        for (int e = 0; e < 2; e++)
            for (int s = 3; s + 4 <= w - 3; s += 14)
                for (int i = 1; i <= 5; i++) { int depth = i / 2, z = e == 0 ? z0 + depth : z1 - 1 - depth;
                    for (int x = 0; x < 4; x++) hv.Set(x0 + s + x, hy + i, z, x == 0 || x == 3 || i == 1 || i == 5 ? white : glass); }
        // Skorstene.
        int[] base1 = { x0 + w / 4, x0 + 3 * w / 4 };
        // Two chimneys, 2×2 voxels and eight high, stand at a quarter and three quarters of the
        // width, centred in depth.
        foreach (int bx in base1) Box(hv, bx, bx + 2, hy + 6, hy + 14, z0 + d / 2 - 1, z0 + d / 2 + 1, 0.62f, 0.26f, 0.18f, 0.12f, 9);
        return hv;
    }

    // Havelåge: to stenpiller med hætte og et mørkt gitter imellem.
    static VoxelWorld.Vol HaveGateVol(int len) {
        var v = new VoxelWorld.Vol(4, 14, len);
        Color32 stone = Col(0.86f, 0.82f, 0.72f), dim = Col(0.1f, 0.1f, 0.11f);
        // A three-voxel-deep pillar stands at each end, with a two-wide cap at rows 10–12.
        foreach (int z0 in new[] { 0, len - 3 }) {
            Box(v, 0, 4, 0, 10, z0, z0 + 3, 0.86f, 0.82f, 0.72f, 0.08f, 7);
            for (int y = 10; y < 13; ++y) for (int x = 1; x < 3; ++x) for (int z = 0; z < 3; ++z) v.Set(x, y, z0 + z, stone);
        }
        // The bars run in the centre column x = 2 between the pillars, on every even z, with rails
        // at rows 3 and 7.
        for (int z = 3; z < len - 3; ++z) for (int y = 2; y < 8; ++y)
            if (z % 2 == 0 || y == 3 || y == 7) v.Set(2, y, z, dim);
        return v;
    }

    /// <summary>
    /// Even-odd test: each polygon edge crossing the point's row to the right of the point flips
    /// inp. Vector2.y holds z. Horizontal edges fail the first test, so the division never sees a
    /// zero.
    /// </summary>
    static bool InPolyV(Vector2[] P, float x, float z) {
        bool inp = false; int j = P.Length - 1;
        for (int i = 0; i < P.Length; j = i++) { Vector2 a = P[i], b = P[j];
            if ((a.y > z) != (b.y > z) && x < (b.x - a.x) * (z - a.y) / (b.y - a.y) + a.x) inp = !inp; }
        return inp;
    }

    static bool InKirkegaard(float x, float z) {
        // The rectangle rejects far points before the two polygon tests run.
        if (x > -410f || x < -1175f || z < -620f || z > -15f) return false;
        return InPolyV(KgNord, x, z) || InPolyV(KgSyd, x, z);
    }

    static bool KgSti(float x, float z) {
        // Path stripes are 3 wide every 32 in x and 2.5 wide every 27 in z. For example, x = 29
        // gives Repeat(32, 32) = 0, which is a path.
        return Mathf.Repeat(x + 3f, 32f) < 3f || Mathf.Repeat(z + 5f, 27f) < 2.5f;
    }

    /// <summary>
    /// The bounding box rejects far points before the polygon test.
    /// </summary>
    static bool InDamhus(float x, float z) { return x > -3505 && x < -2465 && z > -264 && z < 675 && InPolyV(Damhus, x, z); }
}
