/*
 * Places voxel house models for the inner city and Frederiksberg on the terrain, and lays the
 * paving and road meshes around them. BuildFbgHuse lifts houses near the land arm up to its deck
 * and calls BuildRaisedYard to build a raised forecourt toward it. BuildFbgIcons places the single
 * landmarks, furnishes the town-hall square through BuildRaadhusplads, and then runs a fixed chain
 * of further builders. ModelGrass answers proximity queries from a static grid that it builds on
 * first use. UnderRoad clamps a column height so the column stays below a road.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    // -------------------------------------------- gården, der hæves

    /// <summary>Hæver forhaven: en flisebelagt plade i højden y, udvidet
    /// hen mod punktet rp, med en sokkel ned til terrænet langs kanten.
    /// Stykker, der ligger på landbroens belægning, springes over.</summary>
    void BuildRaisedYard(Transform parent, string name,
        Vector2 c, Quaternion rot, float hx, float hz,
        Vector2 rp, float y)
    {
        // Only the XZ parts of the rotated local axes are used, so the plate is laid out in the
        // house's own frame and then mapped back to world XZ.
        Vector3 ex = rot * Vector3.right, ez = rot * Vector3.forward;
        Vector2 exz = new Vector2(ex.x, ex.z), ezz = new Vector2(ez.x, ez.z);
        // The plate is widened along whichever local axis points more toward rp, and it stops 1 m
        // short of rp. Example: hz=4 and rp lies 8 m ahead on local z, so dpz=8 and
        // hz1=max(4,7)=7. If rp were only 3 m ahead, max keeps 4 and the plate never shrinks. Ties
        // go to the z axis.
        Vector2 dd = rp - c;
        float lx = -hx, hx1 = hx, lz = -hz, hz1 = hz;
        float dpx = Vector2.Dot(dd, exz), dpz = Vector2.Dot(dd, ezz);
        if (Mathf.Abs(dpz) >= Mathf.Abs(dpx))
        {
            if (dpz < 0) lz = Mathf.Min(lz, dpz + 1f);
            else hz1 = Mathf.Max(hz1, dpz - 1f);
        }
        else
        {
            if (dpx < 0) lx = Mathf.Min(lx, dpx + 1f);
            else hx1 = Mathf.Max(hx1, dpx - 1f);
        }
        V.Clear(); Cc.Clear(); I.Clear();
        // pladen deles i felter på omkring en meter, hver med sin nuance
        Func<float, float, Vector3> toWorld = (float a, float b) =>
        {
            Vector2 p = c + exz * a + ezz * b;
            return new Vector3(p.x, y, p.y);
        };
        // The extended span is split into equal cells of about 1 m. A span of 10.5 m gives 11
        // cells of about 0.955 m. Max(1, …) keeps at least one cell when the span is zero.
        int gx = Mathf.Max(1, Mathf.CeilToInt(hx1 - lx));
        int gz = Mathf.Max(1, Mathf.CeilToInt(hz1 - lz));
        for (int ix = 0; ix < gx; ix++)
            for (int jz = 0; jz < gz; jz++)
            {
                float x0 = lx + (hx1 - lx) * ix / gx;
                float x1 = lx + (hx1 - lx) * (ix + 1) / gx;
                float z0 = lz + (hz1 - lz) * jz / gz;
                float z1 = lz + (hz1 - lz) * (jz + 1) / gz;
                // w scales the base grey per cell from Hash(ix, jz, 61), so neighbouring tiles
                // differ slightly in shade.
                float w = 0.92f + 0.10f * Hash(ix, jz, 61);
                Vector3 mid = toWorld(0.5f * (x0 + x1), 0.5f * (z0 + z1));
                // The test uses the cell centre, so a cell that is only partly over the deck is
                // kept or dropped as a whole.
                if (course.LandArmPaved(mid.x, mid.z, 2.6f)) continue;
                QN(toWorld(x0, z0), toWorld(x0, z1), toWorld(x1, z1), toWorld(x1, z0),
                    Vector3.up, Col(0.66f * w, 0.65f * w, 0.62f * w, 1));
            }
        // soklen følger pladens rand og går 1,4 m ned under terrænet
        Color32 side = Col(0.58f, 0.57f, 0.54f, 1);
        // The first corner is repeated at the end so that ring[s + 1] exists for the last edge (s
        // = 3).
        Vector2[] ring = {
            new Vector2(lx, lz), new Vector2(hx1, lz),
            new Vector2(hx1, hz1), new Vector2(lx, hz1), new Vector2(lx, lz) };
        for (int s = 0; s < 4; s++)
        {
            Vector2 p0 = ring[s], p1 = ring[s + 1];
            float seg = Vector2.Distance(p0, p1);
            // Each edge is split into pieces of about 1 m so the wall bottom can follow the
            // ground. A 7.5 m edge gives 8 pieces.
            int steps = Mathf.Max(1, Mathf.CeilToInt(seg));
            for (int st = 0; st < steps; st++)
            {
                Vector2 q0 = Vector2.Lerp(p0, p1, (float)st / steps);
                Vector2 q1 = Vector2.Lerp(p0, p1, (float)(st + 1) / steps);
                Vector3 t0 = toWorld(q0.x, q0.y), t1 = toWorld(q1.x, q1.y);
                Vector3 midL = 0.5f * (t0 + t1);
                if (course.LandArmPaved(midL.x, midL.z, 2.6f)) continue;
                // The bottom is 1.4 m below the lower of ground and plate height, so the wall
                // reaches under the terrain even where the ground is above the plate.
                float g0 = Mathf.Min(GroundAt(t0.x, t0.z), y) - 1.4f;
                float g1 = Mathf.Min(GroundAt(t1.x, t1.z), y) - 1.4f;
                // (dz, -dx) of the edge direction points outward for this corner order. The first
                // edge runs +x along lz, which gives (0, -1), the −z side. The second edge runs +z
                // along hx1, which gives (1, 0).
                Vector2 seg2 = new Vector2(p1.y - p0.y, -(p1.x - p0.x));
                seg2.Normalize();
                Vector2 out2 = (exz * seg2.x + ezz * seg2.y);
                QN(new Vector3(t0.x, g0, t0.z), t0, t1, new Vector3(t1.x, g1, t1.z),
                    new Vector3(out2.x, 0, out2.y), side);
            }
        }
        // The plate tiles and the wall pieces are spawned together as one mesh under the name +
        // "Sokkel".
        Spawn(MakeMesh(name + "Sokkel"), Vector3.zero, Quaternion.identity, parent, name + "Sokkel", true);
        V.Clear(); Cc.Clear(); I.Clear();
    }

    // -------------------------------------------- indre by

    /// <summary>Indre bys huse som voxelmodeller og flisepladserne mellem
    /// dem. Returnerer antallet af viste huse.</summary>
    int BuildChristiansborg(Transform parent)
    {
        // A container under parent collects the houses and the paving, so everything built here
        // sits under one object.
        Transform cbParent = new GameObject("Christiansborg").transform;
        cbParent.SetParent(parent, false);
        int shown = 0;
        // --- bygningerne som voxelhuse ------------------------------
        foreach (IndreBy.P p in IndreBy.Place)
        {
            string hus = IndreBy.Model(p.Name);
            // Names with no model data are skipped and not counted in shown.
            if (hus == null) continue;
            Vol v = DecodeModel(hus, out _, 8);
            // Models with Scale above 1 are shown at 1/Scale: Scale 2 gives pr = 0.5. The Y offset
            // lowers the model by p.G voxels at that shown size.
            float pr = p.Scale > 1 ? 1f / p.Scale : 1f;
            GameObject got = Spawn(VolMeshGreedy(v, p.Name),
                new Vector3(p.X, p.Y - p.G * voxelSize * pr, p.Z),
                Quaternion.Euler(0, p.Yaw, 0), cbParent, p.Name, true);
            // modeller med skala over 1 vises nedskaleret
            if (got != null && pr < 1f) got.transform.localScale = Vector3.one * pr;
            // shown is counted even when Spawn returns null.
            shown++;
        }
        // --- flisepladserne mellem og omkring husene ----------------
        // hver plade er [x0, z0, x1, z1, højde] og lægges i felter på 4 m;
        // felter, som vejnettet markerer med 255, springes over
        List<Vector3> tv = new List<Vector3>();
        List<Color> tc = new List<Color>();
        List<int> ti = new List<int>();
        // The fixed seed gives the same tile shading on every run.
        System.Random fr = new System.Random(5);
        // The plates are copied into a new list so that inserting the extra plate leaves
        // IndreBy.Plates unchanged.
        List<float[]> flader = new List<float[]>(IndreBy.Plates);
        // The inserted plate spans 480 × 520 m at height 8.7, which is up to 120 × 130 = 15 600
        // cells.
        flader.Insert(0, new float[] { 3140, -200, 3620, 320, 8.7f });
        foreach (float[] plate in flader)
        {
            for (float x = plate[0]; x < plate[2]; x += 4f)
            {
                for (float z = plate[1]; z < plate[3]; z += 4f)
                {
                    // The road-cell check is applied only when course.Kbh is set. It tests the
                    // centre of the 4 m cell.
                    if (course.Kbh && IndreByVej.Cell(x + 2, z + 2, out _) == 255) continue;
                    // The tile is put 2 cm below the plate's listed height. w ranges from 0.92 to
                    // 1.0.
                    float y = plate[4] - 0.02f; float w = 0.92f + 0.08f * (float)fr.NextDouble();
                    // B is the index of this cell's first vertex. The two triangles share the 0–2
                    // diagonal and are wound clockwise seen from above, which faces upward in
                    // Unity.
                    int B = tv.Count;
                    tv.Add(new Vector3(x, y, z));
                    tv.Add(new Vector3(x, y, z + 4f));
                    tv.Add(new Vector3(x + 4f, y, z + 4f));
                    tv.Add(new Vector3(x + 4f, y, z));
                    Color co = new Color(0.56f * w, 0.55f * w, 0.52f * w, 1);
                    tc.Add(co); tc.Add(co); tc.Add(co); tc.Add(co);
                    ti.Add(B); ti.Add(B + 1); ti.Add(B + 2);
                    ti.Add(B); ti.Add(B + 2); ti.Add(B + 3);
                }
            }
        }
        Mesh pm = new Mesh { name = "SlotsholmPlade" };
        // Above 65 000 vertices the mesh switches to 32-bit indices, because 16-bit indices cannot
        // address more than 65 535 vertices. The inserted plate alone can give 62 400 vertices.
        if (tv.Count > 65000) pm.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        pm.SetVertices(tv); pm.SetColors(tc); pm.SetTriangles(ti, 0);
        pm.RecalculateNormals(); pm.RecalculateBounds();
        Spawn(pm, Vector3.zero, Quaternion.identity, cbParent, "SlotsholmPlade", false);
        return shown;
    }

    // -------------------------------------------- indre bys veje

    /// <summary>Indre bys veje: hver del bygges som sit eget mesh i én
    /// farve.</summary>
    void BuildIndreByVej(Transform parent)
    {
        var P = IndreByVej.Parts;
        // Without parts, not even the container is created.
        if (P == null) return;
        Transform ib = new GameObject("IndreByVej").transform;
        ib.SetParent(parent, false);
        foreach (var p in P)
        {
            Mesh mm = new Mesh { name = p.Name };
            // indexFormat is set before triangles are assigned, because 16-bit indices cannot
            // reach vertices past 65 535.
            if (p.V.Length > 65000) mm.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            Color[] cs = new Color[p.V.Length];
            // Every vertex gets the part's colour, so each part renders in one flat colour.
            for (int i = 0; i < cs.Length; i++) cs[i] = p.Col;
            // Vertices are assigned before triangles, so the triangle indices refer to vertices
            // that already exist.
            mm.vertices = p.V; mm.colors = cs; mm.triangles = p.T;
            mm.RecalculateNormals(); mm.RecalculateBounds();
            Spawn(mm, Vector3.zero, Quaternion.identity, ib, p.Name, false);
        }
    }

    // -------------------------------------------- Frederiksbergs huse

    /// <summary>Frederiksbergs huse som voxelmodeller, sat på det laveste
    /// terræn under grundplanen. Huse nær landbroen hæves til broens
    /// niveau og får en hævet forhave. Returnerer antallet af viste huse.</summary>
    int BuildFbgHuse(Transform parent)
    {
        Transform fbg = new GameObject("FrederiksbergModelhuse").transform;
        fbg.SetParent(parent, false);
        int shown = 0;
        foreach (FrederiksbergHuse.P p in FrederiksbergHuse.Place)
        {
            string model = FrederiksbergHuse.Model(p.Name);
            if (model == null) continue;
            // Names in GklData.Skjul are always skipped. Names in Raadhus7Skjul are skipped only
            // when course.Kbh is set.
            if (Array.IndexOf(GklData.Skjul, p.Name) >= 0) continue;
            if (course.Kbh && Array.IndexOf(Raadhus7Skjul, p.Name) >= 0) continue;
            Vol v = DecodeModel(model, out _, 8);
            FillDown(v, p.G);
            Quaternion rot = Quaternion.Euler(0, p.Yaw, 0);
            // The half-extents are cut to 90% so the corner samples fall just inside the
            // footprint. Later uses divide by 0.9 to get the full size back.
            float hx = v.sx * 0.5f * voxelSize * p.Scale * 0.9f, hz = v.sz * 0.5f * voxelSize * p.Scale * 0.9f;
            float gmin = 1e9f;
            // Nine samples (corners, edge midpoints, centre) are taken, and the lowest is used, so
            // no corner of the house floats above the ground.
            for (int sx = -1; sx <= 1; sx++) for (int sz = -1; sz <= 1; sz++)
                {
                    Vector3 p2 = new Vector3(p.X, 0, p.Z) + rot * new Vector3(sx * hx, 0, sz * hz);
                    // Near TgBane or NeBane in Kbh, the ground is read with course.GroundNoCut
                    // instead of GroundAt.
                    gmin = Mathf.Min(gmin, course.Kbh && (TgBane.Near(p2.x, p2.z) || NeBane.Near(p2.x, p2.z))
                        ? course.GroundNoCut(p2.x, p2.z) : GroundAt(p2.x, p2.z));
                }
            // Only unscaled houses in the ValbyUrban area are checked against the land arm.
            if (course.Kbh && p.Scale == 1 && course.ValbyUrban(p.X, p.Z))
            {
                // nærmeste punkt på landbroen inden for 36 m
                float bd = 1e9f; float bcy = 0f; Vector2 bfoot = Vector2.zero;
                // The search uses rings from 4 to 36 m in 2 m steps, with 24 directions 15° apart.
                // Because r only grows, the `r >= bd` test keeps the first hit, which is on the
                // smallest ring, and the lowest k among its directions.
                for (float r = 4f; r <= 36f; r += 2f)
                    for (int k = 0; k < 24; k++)
                    {
                        float ang = k * Mathf.PI / 12f;
                        float wx = p.X + Mathf.Cos(ang) * r, wz = p.Z + Mathf.Sin(ang) * r;
                        float y0;
                        if (!course.LandArmSurface(wx, wz, out y0) || r >= bd) continue;
                        bd = r; bcy = y0; bfoot = new Vector2(wx, wz);
                    }
                // armCy is the deck height plus 0.12 m. bd stays at 1e9 when no ring point hit the
                // arm.
                float armCy = bcy + 0.12f;
                if (bd < 1e8f)
                {
                    // foden lægges 2,1 m før det sted, hvor landbroen begynder
                    Vector2 c0 = new Vector2(p.X, p.Z);
                    Vector2 toArm = (bfoot - c0).normalized;
                    float arR = bd;
                    // The code walks from the house centre toward the hit in 0.25 m steps to find
                    // where the arm surface starts. arR stays bd if none is found.
                    for (float t = 0; t < bd; t += 0.25f)
                    {
                        if (course.LandArmSurface(c0.x + toArm.x * t, c0.y + toArm.y * t, out _))
                            { arR = t; break; }
                    }
                    // The foot is put 2.1 m before that start, but never closer than 0.5 m to the
                    // centre. With arR = 10, the foot lands 7.9 m out.
                    bfoot = c0 + toArm * Mathf.Max(0.5f, arR - 2.1f);
                }
                // The house is lifted to deck height only if the deck is more than 0.15 m above
                // the lowest ground sample.
                if (bd < 1e8f && armCy > gmin + 0.15f)
                {
                    gmin = armCy;
                    int bCell = KbhFortov.Cell(bfoot.x, bfoot.y);
                    bool besidePave = false;
                    if (course.Kbh)
                        for (int sx = -1; sx <= 1 && !besidePave; sx++)
                            for (int sz = -1; sz <= 1 && !besidePave; sz++)
                            {
                                if (sx == 0 && sz == 0) continue;
                                foreach (float ex in new[] { 1f, 2f })
                                {
                                    // Test points lie 1 m and 2 m beyond the full footprint in the
                                    // eight outward directions. The first point whose cell is 1,
                                    // 2, 3 or 6 ends the search.
                                    Vector3 p2 = new Vector3(p.X, 0, p.Z)
                                        + rot * new Vector3(sx * (hx / 0.9f + ex),
                                            0, sz * (hz / 0.9f + ex));
                                    int q = KbhFortov.Cell(p2.x, p2.z);
                                    if (q != 1 && q != 2 && q != 3 && q != 6) continue;
                                    besidePave = true;
                                    break;
                                }
                            }
                    // No yard is built when the foot's cell is 1, 2 or 6, or when any test point
                    // beside the house hit. The yard is still built when bCell is 3.
                    if (bCell != 1 && bCell != 2 && bCell != 6 && !(course.Kbh && besidePave))
                        BuildRaisedYard(fbg, p.Name,
                            new Vector2(p.X, p.Z), rot, hx / 0.9f, hz / 0.9f, bfoot, armCy);
                }
            }
            // The model is placed at gmin, lowered by p.G voxels at its scale, so a lifted house
            // starts at the deck height.
            GameObject go = Spawn(VolMeshGreedy(v, p.Name),
                new Vector3(p.X, gmin - p.G * voxelSize * p.Scale, p.Z),
                rot, fbg, p.Name, true);
            if (p.Scale != 1) go.transform.localScale = Vector3.one * p.Scale;
            shown++;
        }
        return shown;
    }

    // -------------------------------------------- Frederiksberg monumenterne

    /// <summary>Ligger punktet på rådhuspladsen: øst for den skrå vestkant
    /// og inden for pladsens ramme?</summary>
    static bool InRaadhusplads(float x, float z)
    {
        // The first term is the signed distance from the west edge line through (396.4, 301.2),
        // using the unit normal (0.97984, −0.19997). A point must be more than 0.3 m east of it.
        // Example: (400, 301.2) gives 3.53, so it passes if it is also inside x < 479 and 286 < z
        // < 368.
        return (x - 396.4f) * 0.97984f + (z - 301.2f) * -0.19997f > 0.3f
            && x < 479f && z > 286f && z < 368f;
    }

    /// <summary>Rådhuspladsens kiosker, parasol, træer, springvand, kummer,
    /// lygter, bænk, skur og trappe som voxelmodeller. Hver model bygges én
    /// gang pr. navn, og intet sættes, hvor FbgClass giver 1 omkring punktet.</summary>
    void BuildRaadhusplads(Transform parent)
    {
        // Repeated names share one cached Mesh, so three "RpTraeStor" placements build the model
        // once.
        var cache = new Dictionary<string, Mesh>();
        Action<string, float, float, Quaternion> build = (name, x, z, rot) =>
        {
            // Nine points on a 1.2 m grid around the spot are checked, and a single class 1
            // cancels the placement before any model is built.
            for (int k = 0; k < 9; k++)
                if (course.FbgClass(x + (k % 3 - 1) * 1.2f, z + (k / 3 - 1) * 1.2f) == 1) return;
            if (!cache.TryGetValue(name, out Mesh m))
            {
                Vol v = FbgModel(name);
                if (v == null) return;
                m = VolMesh(v, name);
                cache[name] = m;
            }
            // Each item is set 1 m below the ground. The last argument is true only for names
            // starting with "RpTrae" or "RpKiosk", which also covers RpTraeStor and RpKioskLille.
            Spawn(m, new Vector3(x, GroundAt(x, z) - 1f, z), rot, parent, name,
                name.StartsWith("RpTrae") || name.StartsWith("RpKiosk"));
        };
        var none = Quaternion.identity;
        build("RpKiosk", 423f, 337f, none);
        build("RpKioskLille", 438f, 333f, none);
        build("RpParasol", 445f, 343f, none);
        build("RpTrae", 419f, 352f, none);
        build("RpTraeStor", 437f, 350f, none);
        build("RpTraeStor", 459f, 348f, none);
        build("RpTrae", 463f, 336f, none);
        build("RpTraeStor", 412f, 296f, none);
        build("RpTrae", 430f, 291f, none);
        build("RpTraeStor", 452f, 293f, none);
        build("RpTrae", 470f, 300f, none);
        build("RpSpringvand", 459f, 317f, none);
        build("RpKumme", 474f, 326f, none);
        build("RpKumme2", 472f, 312f, none);
        build("RpKumme", 469f, 298f, none);
        build("RpKumme2", 451f, 322f, none);
        build("RpKumme", 444f, 310f, none);
        build("RpKumme2", 466f, 331f, none);
        // lygtepæle
        foreach (Vector2 q in new Vector2[] { new Vector2(436f, 307f), new Vector2(453f, 301f), new Vector2(465f, 322f),
            new Vector2(476f, 338f), new Vector2(428f, 322f), new Vector2(447f, 328f) })
            build("RpLygte", q.x, q.y, none);
        build("RpBaenk", 467f, 335f, none);
        // LookRotation(Vector3.left) turns the shed to face −x.
        build("RpSkur", 475f, 307f, Quaternion.LookRotation(Vector3.left, Vector3.up));
        // trappen står 2 m inde fra pladsens skrå vestkant og vender langs den
        Vector3 SdrE = new Vector3(0.97984f, 0f, -0.19997f), SdrN = new Vector3(0.19997f, 0f, 0.97984f);
        // (402.5, 331.1) lies on the edge line, with a signed distance of about 0, so adding SdrE
        // * 2 places the steps 2 m inside the square.
        Vector3 thP = new Vector3(402.5f, 0f, 331.1f) + SdrE * 2f;
        build("RpTrappe", thP.x, thP.z, Quaternion.LookRotation(SdrN, Vector3.up));
    }

    /// <summary>
    /// Spawns the zoo tower, the zoo entrance, the town hall and the church at fixed coordinates,
    /// furnishes the square, then calls the remaining builders one after another, all under parent.
    /// </summary>
    void BuildFbgIcons(Transform parent)
    {
        Vol zoo = ZooTowerVol();
        Spawn(VolMesh(zoo, "Zootaarnet"), new Vector3(-134.7f,
                GroundAt(-134.7f, -353.4f) - 0.5f, -353.4f),
            Quaternion.identity, parent, "Zootaarnet", true);
        Vol zooInd = ZooEntranceVol();
        // indgangen står på vejfladen
        Vector3 zi = new Vector3(-141, 0, -388);
        // The entrance height is read from course.RoadSurfaceY at z = −400, while the model stands
        // at z = −388.
        Spawn(VolMesh(zooInd, "ZooIndgang"),
            new Vector3(zi.x, course.RoadSurfaceY(zi.x, -400f) + 0.1f, zi.z),
            Quaternion.identity, parent, "ZooIndgang", true);
        Vol raad = FbgModel("Raadhus");
        if (raad != null)
        {
            // rådhuset sættes på det laveste terræn under grundplanen
            Vector2 ux = new Vector2(0.9798f, -0.20f).normalized;
            Vector2 uz = new Vector2(-ux.y, ux.x);
            Vector2 p1 = new Vector2(291f, 385f);
            // p2 is p1 moved raad.sx × 0.25 along ux and raad.sz × 0.25 against uz.
            Vector2 p2 = p1 + ux * (raad.sx * 0.25f) - uz * (raad.sz * 0.25f);
            float g = 1e9f;
            // The lowest ground is taken from the four corners of a 120 × 61 rectangle and p2, and
            // the building is set 1 m below that.
            foreach (Vector2 q in new[] { p1, p1 + ux * 120f,
                p1 - uz * 61f, p1 + ux * 120f - uz * 61f, p2 })
                g = Mathf.Min(g, GroundAt(q.x, q.y));
            // The town hall faces −uz.
            Spawn(VolMesh(raad, "Raadhus"), new Vector3(p2.x, g - 1f, p2.y),
                Quaternion.LookRotation(new Vector3(-uz.x, 0, -uz.y), Vector3.up),
                parent, "FrederiksbergRaadhus", true);
        }
        BuildRaadhusplads(parent);
        Vol kirke = KirkeVol();
        Spawn(VolMesh(kirke, "FrederiksbergKirke"), new Vector3(440f,
                GroundAt(442f, -103f) - 0.3f, -101f),
            Quaternion.identity, parent, "FrederiksbergKirke", true);
        BuildPileAlle(parent);
        BuildFasanvejHjoerner(parent);
        BuildFaKirkegaard(parent);
        BuildRoskildevejNord(parent);
        BuildKirkegaarde(parent);
        BuildBanebro(parent);
        BuildHvidovreBroer(parent);
        BuildHolbaekMotorvej(parent);
        BuildHolbaekPynt(parent);
        BuildFrihedenBane(parent);
        BuildTgBane(parent);
        BuildToftegaardsPlads(parent);
        BuildNeBane(parent);
        BuildFrihedenTrappe(parent);
        BuildHvidovreGroent(parent);
        BuildMotorvejBiler(parent);
        BuildSTog(parent);
        BuildBus(parent);
        BuildGklPynt(parent);
        BuildAeneasLukning(parent);
        BuildCafeer(parent);
    }

    /// <summary>Ligger punktet inden for 26 m af en af modellerne i LM.Place?
    /// Et gitter med 8 m celler holder styr på, hvilke modeller der kan være nær.</summary>
    static bool ModelGrass(float wx, float wz)
    {
        // The grid is built once on the first call and is kept in a static field, so later changes
        // to LM.Place are not seen.
        if (modelGrassGrid == null)
        {
            modelGrassGrid = new Dictionary<long, List<int>>();
            for (int ti = 0; ti < LM.Place.Length; ti++)
            {
                var pp = LM.Place[ti];
                // Each place is entered in every 8 m cell that touches the 52 m square around it.
                // X = 100 covers cells 9 to 15 (floor(74/8) to floor(126/8)).
                for (int ix = Mathf.FloorToInt((pp.X - 26f) / 8f);
                    ix <= Mathf.FloorToInt((pp.X + 26f) / 8f); ix++)
                    for (int jz = Mathf.FloorToInt((pp.Z - 26f) / 8f);
                        jz <= Mathf.FloorToInt((pp.Z + 26f) / 8f); jz++)
                    {
                        // ix goes in the high 32 bits. The (uint) cast keeps a negative jz from
                        // sign-extending into those bits.
                        long k = ((long)ix << 32) ^ (uint)jz;
                        if (!modelGrassGrid.TryGetValue(k, out var list))
                            modelGrassGrid[k] = list = new List<int>();
                        list.Add(ti);
                    }
            }
        }
        // Only the query point's own cell is read. Every place within 26 m was entered in that
        // cell, so no hit is missed.
        long key = ((long)Mathf.FloorToInt(wx / 8f) << 32) ^ (uint)Mathf.FloorToInt(wz / 8f);
        if (!modelGrassGrid.TryGetValue(key, out var here)) return false;
        foreach (int ti in here)
        {
            var pp = LM.Place[ti];
            float dxx = wx - pp.X, dzz = wz - pp.Z;
            // Squared distances are compared, with no square root. A point exactly 26 m away is
            // not counted.
            if (dxx * dxx + dzz * dzz < 26f * 26f) return true;
        }
        return false;
    }

    // -------------------------------------------- søjler under vejen

    void UnderRoad(float roadY, ref int H)
    {
        // A roadY below −1e8 means there is no road, and H is left unchanged.
        if (roadY < -1e8f) return;
        // maxH is the number of colVs steps that fit below 1 m under the road. With roadY = 10 and
        // colVs = 0.5, maxH = 18. H is only ever lowered, never raised.
        int maxH = Mathf.FloorToInt((roadY - 1f) / colVs);
        // søjlen når højst op til 1 m under vejfladen
        if (H > maxH) H = maxH;
    }

    /// <summary>Højden for en landmodels pivot: laveste terræn af ni punkter over grundplanen (hjørner,
    /// kantmidter, midte) sænket LM.G klodser, så intet hjørne svæver.</summary>
    float ModelBaseY(Vol vol, TierenModels.P pl)
    {
        Quaternion rot = Quaternion.Euler(0, pl.Yaw, 0);
        float hx = vol.sx * 0.5f * voxelSize * 0.9f, hz = vol.sz * 0.5f * voxelSize * 0.9f;
        float gmin = 1e9f;
        for (int sx = -1; sx <= 1; sx++)
            for (int sz = -1; sz <= 1; sz++)
            {
                Vector3 p = new Vector3(pl.X, 0, pl.Z) + rot * new Vector3(sx * hx, 0, sz * hz);
                gmin = Mathf.Min(gmin, GroundAt(p.x, p.z));
            }
        return gmin - LM.G * voxelSize;
    }
}
