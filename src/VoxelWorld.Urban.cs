/*
 * Dresses the course as a town by stepping along its arc length s and placing meshes beside the
 * road. At each point, course.GetPosition gives the centre, and the flattened tangent gives a
 * sideways normal (t.z, 0, -t.x). PlazaColor recolours floor cells on the plaza, park and
 * main-street stretches. BuildUrbanFinish reserves cells in the shared houseOcc set, then places
 * the landmark buildings, flags, road markings, signals, a shop row and the start portal.
 * BuildUrbanHouses and BuildUrbanTrees skip any cell already in houseOcc and add their own, so the
 * reservations only block what runs after them. Each pass seeds its own System.Random from
 * course.seed, so one seed always yields the same layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    // ---- farvning til kørebanens gulv (kalder for hus-felter) ----
    private void PlazaColor(float wx, float s, int gx, int gz, float d, ref Color c, ref bool grass)
    {
        // plz, prk and hov test whether s lies in three arc-length windows. The main-street window
        // is sHov ± 4, so sHov = 500 gives 496 to 504. Outside all three windows, c and grass are
        // returned untouched.
        bool plz = s >= plzLo && s <= plzHi;
        bool prk = s >= parkLo && s <= parkHi;
        bool hov = s >= sHov - 4f && s <= sHov + 4f;   // hovedgaden, lidt bredere at køre på
        if (!(plz || prk || hov)) return;

        // KUN på den side af vejen hvor x ikke ligger ud over vejens x (torvet, midtbyen,
        // slutstykket) – her kommer gågade-belægning i stedet for græs.
        if (course.GetPosition(s).x < wx) return;

        // grass is cleared only after the side test, so cells across the road keep whatever the
        // caller set.
        grass = false;
        // The main street wins wherever its window overlaps the plaza or park, and the early
        // return skips the tile pattern.
        if (hov)
        {
            // GRÅ ASFALT på hovedgaden i stedet for brolægningen
            c = new Color(0.2f, 0.2f, 0.22f);
            return;
        }
        // gx >> 2 and gz >> 2 group cells into 4×4 blocks, and the parity of their sum picks the
        // shade. Because + binds tighter than &, gx = 5 and gz = 9 give 1 + 2 = 3, which is odd,
        // so the shade is 0.93.
        float sm = (((gx >> 2) + (gz >> 2) & 1) == 0) ? 1f : 0.93f;   // svagt 4x4-fliseretmønster
        // In the park window, the next test overrides this with a pale stripe 5 to 20 units past
        // walkEdge. Mathf.Repeat(s, 2.6) < 0.22 marks roughly 0.22 of every 2.6 units of s.
        c = new Color(0.64f * sm, 0.58f * sm, 0.54f * sm);
        // svag klinkestribe hen over gågaden rundt om midtbyen
        if (prk && d > walkEdge() + 5f && d < walkEdge() + 20f && Mathf.Repeat(s, 2.6f) < 0.22f)
            c = new Color(0.92f, 0.92f, 0.88f);
    }

    // ================== Ydre belægningsringen (everything outside the road) ==================
    private void BuildUrbanFinish()
    {
        // This seed formula differs from the one in each other pass, so every pass draws its own
        // random sequence.
        System.Random r = new System.Random(course.seed * 7 + 11);
        // Everything spawned in this method, including the portal, is parented under p.
        Transform p = new GameObject("Oploeb").transform; p.SetParent(transform, false);

        // ---- RESERVÉR husfelter-boksene: de flade belægningskasser må IKKE ligge oven i
        // bygningerne (dør i fortov-Y-niveau, bor lige udenom fodet – præcis oven i væggen).
        for (float s = sHov - 50f; s <= L; s += 2f)
        {
            // The tangent is the step from s to s + 1 with y dropped, and n is its right-hand
            // horizontal normal.
            Vector3 c = course.GetPosition(s), t = course.GetPosition(s + 1f) - c; t.y = 0;
            // Near-zero tangents (points under 0.01 apart) are skipped, since normalizing them
            // would give no usable direction.
            if (t.sqrMagnitude < 1e-4f) continue; t.Normalize(); Vector3 n = new Vector3(t.z, 0, -t.x);
            // Reserves cells 10 to 60 units out on the +n side every 2 units from sHov − 50 to L.
            // These cells later reject houses and trees.
            for (float off = 10f; off <= 60f; off += 2f) { Vector3 q = c + n * off; houseOcc.Add(CellKey(q.x, q.z)); }
        }
        // Around the finish (sFin − 100 to sFin + 60), reserves a 26-unit band just past the walk
        // edge on the −n side.
        for (float s = sFin - 100f; s <= sFin + 60f; s += 2f)
        {
            Vector3 c = course.GetPosition(s), t = course.GetPosition(s + 1f) - c; t.y = 0;
            if (t.sqrMagnitude < 1e-4f) continue; t.Normalize(); Vector3 n = new Vector3(t.z, 0, -t.x);
            // The shop row built further down sits on this same −n side.
            for (float off = 0.3f; off <= 26f; off += 2f) { Vector3 q = c - n * (walkEdge() + off); houseOcc.Add(CellKey(q.x, q.z)); }
        }
        // Hovedgaden + svingene bag knudepunktet frigøres — de er ORDENTLIGE veje med egen
        // græsfri belægning (uden dette vokser der gadegræs midt på asfalten).
        for (float dx = -70; dx <= 70; dx += 2) for (float dz = -6; dz <= 6; dz += 2) houseOcc.Add(CellKey(xRd + dx, zHov + dz));
        // Each (origin, direction) pair marks a strip along its branch. ds runs −8 to 76 along vd,
        // and dl runs ±6 across it via the perpendicular (−vd.y, vd.x).
        foreach ((Vector2 vs, Vector2 vd) in new[] { (cS, dS), (cN, dN) })
            for (float dl = -6; dl <= 6; dl += 2) for (float ds = -8; ds <= 76; ds += 2)
                houseOcc.Add(CellKey(vs.x + vd.x * ds - vd.y * dl, vs.y + vd.y * ds + vd.x * dl));

        // indlæg i bygningernes SYDØSTHJØRNE (der hvor de er flest) med normalt fortov foran
        Action<Mesh, float, float, float, float, string> Prop = (mesh, sc, frontDist, depthM, widthM, nm) =>
        {
            // Prop places one building beside the road at arc length sc. Unlike the loops above,
            // it has no degenerate-tangent check.
            Vector3 c = course.GetPosition(sc), t = course.GetPosition(sc + 1) - c; t.y = 0; t.Normalize();
            // Here fwd is the sideways normal, pointing away from the road, and right = up × fwd
            // runs along the road.
            Vector3 fwd = new Vector3(t.z, 0, -t.x), right = Vector3.Cross(Vector3.up, fwd);
            // The centre is pushed out so the front face lands frontDist past walkEdge. With
            // frontDist 6 and depthM 10, the centre is walkEdge + 11.
            Vector3 fp = c + fwd * (walkEdge() + frontDist + depthM * 0.5f);
            float gy = -1e9f;
            // Samples a 3×3 grid of corners, edge midpoints and centre over the footprint, keeping
            // the highest ground.
            for (float i = -widthM * 0.5f; i <= widthM * 0.5f + 0.01f; i += widthM * 0.5f)
                for (float dd = -depthM * 0.5f; dd <= depthM * 0.5f + 0.01f; dd += depthM * 0.5f)
                { Vector3 k = fp + right * i + fwd * dd; gy = Mathf.Max(gy, GroundAt(k.x, k.z)); }
            // The mesh is set 2.5 units below the highest sampled ground, so its base stays below
            // the terrain everywhere under it.
            Spawn(mesh, new Vector3(fp.x, gy - 3f + 0.5f, fp.z), Quaternion.LookRotation(fwd, Vector3.up), p, nm, true);
        };

        // butikker i sydøsthjørnet (langs vejen — der er de tætteste), familiehuset så ved
        // brugen, raadhuset/bygningerne i spidsen ved pladsen og biblioteket mod ÅRENE
        Prop(VolMesh(ShopVol(r, 30, 20, 2, new Color(0.6f, 0.3f, 0.21f), new Color(0.9f, 0.5f, 0.12f), new Color(0.15f, 0.3f, 0.65f), true), "LetKoeb"),
             sHov - 37f, 6f, 10f, 15.5f, "LetKoeb");
        // familiehusene i bymidten (tæt på lille-loop-starten/Transitioner)
        Prop(VolMesh(FamiliehusVol(), "Familiehus"), sHov + 63f, 14f, 17.5f, 35f, "Familiehus");
        { float sf = sFin - 24.5f;
          // The town hall is 107 units wide along the road, so it spans well beyond sf in both
          // directions.
          Prop(VolMesh(RaadhusVol(), "Raadhus"), sf, 30f, 14f, 107f, "Raadhus");
          // The flag mesh is built once and instanced for all four flags.
          Mesh fl = VolMesh(FlagVol(), "Flagstang");
          // flagene STÅR perimeterene ved pladsen via polyline-tilnæringen -> mellem husene og
          // vejen på grønsvævet
          foreach (float ds in new[] { -3f, -6.5f, -10f, -13.5f })
          { Vector3 sc = course.GetPosition(sFin + ds), t = course.GetPosition(sFin + ds + 1) - sc; t.y = 0; t.Normalize();
            // The flags stand at walkEdge + 19 on the +n side, 3.5 units apart in s from 3
            // to 13.5 before sFin.
            Vector3 right = new Vector3(t.z, 0, -t.x); Vector3 fp = sc + right * (walkEdge() + 19f);
            // Each flag faces along the normal, away from the road.
            Spawn(fl, new Vector3(fp.x, GroundAt(fp.x, fp.z) + 0.5f, fp.z), Quaternion.LookRotation(right, Vector3.up), p, "Flagstang", true); }
          // The library sits 20 units before the end of the course.
          Prop(VolMesh(LibraryVol(), "Bibliotek"), L - 20f, 22f, 22f, 34f, "Bibliotek");

          // FODGÆNGERFELTER med stoplinje og signaler.
          // PRINCIP: vejen i den kurve den kører, præcis på midten, så længe der er grusvej.
          // Åben mark (pladsen/inde i svinget/krydsstykket) har ikke grusvej -> så om på
          // ROADENS egen midte via polyline-tilnæringen.
          Mesh zb = VolMesh(ZebraVol(), "Fodgaengerfelt"), tl = VolMesh(StopVol(), "Stoplinje"), sg = VolMesh(SignalVol(), "Signal");
          foreach (float zs in new[] { sHov, L - 16f })
          { Vector3 c0 = course.GetPosition(zs), f = course.GetPosition(zs + 1) - c0; f.y = 0; f.Normalize();
            Vector3 right = new Vector3(f.z, 0, -f.x);
            // The zebra is lifted 0.16 above the road centre, and Paint flattens it to 0.04
            // thickness.
            Paint(zb, new Vector3(c0.x, c0.y + 0.16f, c0.z), Quaternion.LookRotation(f, Vector3.up), p);      // over vejen = samme midte
            // The stop line is positioned 4.5 units back but reuses the crossing's heading f, so
            // on a curve it can sit slightly off perpendicular to its own point.
            Vector3 sp = course.GetPosition(zs - 4.5f); Paint(tl, new Vector3(sp.x, sp.y + 0.16f, sp.z), Quaternion.LookRotation(f, Vector3.up), p);
            Vector3 st = course.GetPosition(zs + 3.5f);
            // Signals stand halfW + 0.55 out on each side (sdv = −1 and +1) and are scaled to 0.4.
            for (int sdv = -1; sdv <= 1; sdv += 2) { Vector3 ss = st + right * (sdv * (halfW + 0.55f)); Spawn(sg, new Vector3(ss.x, st.y + 0.02f, ss.z), Quaternion.LookRotation(f, Vector3.up), p, "Signal", true).transform.localScale = Vector3.one * 0.4f; } }
          // Hovedgaden (midt i pladsen) = ÅBEN -> dens helt egen rullestol/pram-vej: polyline-midten
          { Vector3 c0 = course.GetPosition(sHov);
            // Two more crossings sit on the main street at x = xRd ± (walkOut + 4) and z = zHov,
            // taking ground height from GroundAt.
            for (int sd = -1; sd <= 1; sd += 2) { Vector3 pe = new Vector3(xRd + sd * (walkOut() + 4f), c0.y, zHov);
              float pg = GroundAt(pe.x, pe.z);
              // These zebras face world +x and sit only 0.03 above ground.
              Paint(zb, new Vector3(pe.x, pg + 0.03f, pe.z), Quaternion.LookRotation(Vector3.right, Vector3.up), p); }
            // saks ved krydsstykkets venstre knudepunkt = kurven sig selv, lidt inde i svinget
            foreach ((Vector2 vsp, Vector2 vdr) in new[] { (cS, dS), (cN, dN) })
            { Vector2 sp2 = vsp + vdr * 12f;
              // One zebra is placed 12 units along each branch direction, with height from
              // course.UrbanGroundY and the zebra facing along the branch.
              Paint(zb, new Vector3(sp2.x, course.UrbanGroundY(sp2.x, sp2.y) + 0.16f, sp2.y), Quaternion.LookRotation(new Vector3(vdr.x, 0, vdr.y), Vector3.up), p); } }

          // FAÇADE-TYPER — textur + palet + type-mix pr. husgruppe via den seedede Random
          Color[] wA = { new Color(0.6f, 0.3f, 0.21f), new Color(0.86f, 0.76f, 0.5f), new Color(0.9f, 0.86f, 0.74f), new Color(0.62f, 0.7f, 0.76f), new Color(0.7f, 0.34f, 0.24f), new Color(0.92f, 0.92f, 0.9f), new Color(0.8f, 0.64f, 0.34f) };
          // The three palettes are indexed with strides 1, 2i + 1 and 3i, so colour combinations
          // drift between shops. Shop 0 uses wA[0], wB[1] and wC[0]; shop 1 uses wA[1], wB[3] and
          // wC[3].
          Color[] wB = { new Color(0.78f, 0.22f, 0.18f), new Color(0.22f, 0.5f, 0.3f), new Color(0.2f, 0.36f, 0.65f), new Color(0.9f, 0.55f, 0.15f), new Color(0.55f, 0.25f, 0.45f) };
          Color[] wC = { new Color(0.85f, 0.65f, 0.25f), new Color(0.8f, 0.2f, 0.18f), new Color(0.95f, 0.95f, 0.92f), new Color(0.2f, 0.3f, 0.4f), new Color(0.3f, 0.55f, 0.35f) };

          // ---- GÅGADEBUTIKKERNE (plads-siden) — lagt BAK grønsvævet, forlænget ud mod dalen ----
          float e = sFin - 92f;
          // The loop ends on e, not i: shops are added until the running arc position passes sFin
          // + 52.
          for (int i = 0; e < sFin + 52f; i++)
          {
              // Shop width is 28 to 33 and depth is 20. Each draw from r also shifts every later
              // random value in this pass.
              int W = 28 + r.Next(6), Dd = 20;
              Mesh m = VolMesh(ShopVol(r, W, Dd, 2 + r.Next(2),
                    wA[i % wA.Length], wB[(i * 2 + 1) % wB.Length], wC[(i * 3) % wC.Length],
                    r.NextDouble() < 0.45), "Butik");
              // half is the footprint's half-length along the road. W = 30 gives 30 × 0.25 + 0.5 =
              // 8.
              float half = W * 0.25f + 0.5f;
              // The shop is centred half past e, so its near edge starts at e.
              float sM = e + half;
              Vector3 c = course.GetPosition(sM), t = course.GetPosition(sM + 1) - c; t.y = 0; t.Normalize();
              // fwd is negated, so these shops face the −n side, opposite to Prop.
              Vector3 fwd = -new Vector3(t.z, 0, -t.x), right = Vector3.Cross(Vector3.up, fwd);
              // The centre is walkEdge + 2.2 + Dd × 0.25 out; Dd = 20 gives walkEdge + 7.2.
              Vector3 fp = c + fwd * (walkEdge() + 2.2f + Dd * 0.25f);
              float gy = -1e9f;
              for (float ci = -half; ci <= half + 0.01f; ci += half)
                  for (float cd = -Dd * 0.25f; cd <= Dd * 0.25f + 0.01f; cd += Dd * 0.25f)
                  { Vector3 k = fp + right * ci + fwd * cd; gy = Mathf.Max(gy, GroundAt(k.x, k.z)); }
              // As in Prop, the shop rests 2.5 below the highest of its nine ground samples.
              Spawn(m, new Vector3(fp.x, gy - 3f + 0.5f, fp.z),
                    Quaternion.LookRotation(fwd, Vector3.up), p, "Butik", true);
              // Advances by the full length plus a 0.2 gap; W = 30 gives e += 16.2.
              e += 2f * half + 0.2f;
          }

          // Start-portalen ved pladsen.
          Vector3 pXy = course.GetPosition(sFin), pFw = course.GetPosition(sFin + 1) - pXy; pFw.y = 0; pFw.Normalize();
          // The portal sits at sFin, facing along the flattened tangent, with halfW passed for
          // both half-width arguments.
          FinishPortal.Build(p, pXy, pFw, halfW, halfW, mat, true, pXy.y + 0.03f);
          }
    }

    // ================== Flere typer husforsider + meget flere ydre huse ==================

    // Huse på begge sider langs hele ydersiden af ruten
    private int BuildUrbanHouses()
    {
        // Seeded differently from the finish and tree passes.
        System.Random r = new System.Random(course.seed * 17 + 3);
        // Three pools are filled: villas, three-floor blocks and long terraces. Each kind is
        // generated once and reused.
        List<BKind> villas = new List<BKind>(), blocks = new List<BKind>(), terraces = new List<BKind>();
        for (int i = 0; i < 3; i++)
        {
            // Both villas made in one iteration share the same floor count fl.
            int fl = 1 + r.Next(2), wv = 20 + r.Next(7), dv = 16 + r.Next(3);   // villa, tegl
            villas.Add(new BKind { w = wv, d = dv, kind = 0, m = VolMesh(Building(r, wv, dv, fl, 0), "VillaTegl") });
            wv = 20 + r.Next(7); dv = 16 + r.Next(3);                          // villa, pudset
            villas.Add(new BKind { w = wv, d = dv, kind = 1, m = VolMesh(Building(r, wv, dv, fl, 1), "VillaPuds") });
        }
        for (int i = 0; i < 2; i++)
        { int wv = 26 + r.Next(8); blocks.Add(new BKind { w = wv, d = 18, kind = 2,
          m = VolMesh(Building(r, wv, 18, 3, 2), "Blok") }); }             // lamelhus
        // Terrace widths are 60 to 79, much longer than villas (20 to 26).
        for (int i = 0; i < 3; i++)                                         // LANGE raekkehusrækker
        { int wv = 60 + r.Next(20);
          terraces.Add(new BKind { w = wv, d = 16, kind = 4,
            m = VolMesh(Building(r, wv, 16, 4, 4), "Raekkeblok") }); }

        Transform rt = new GameObject("VoxelHuse").transform; rt.SetParent(transform, false);
        int cnt = 0;
        for (int side = 0; side < 2; side++)
        {
            // side 0 builds on the −n side and side 1 on the +n side.
            int outDir = side == 0 ? -1 : 1;
            // The start is offset 0 to 4 units so the two sides don't line up.
            float s = 4f * (float)r.NextDouble();
            // guard caps attempts at 4000 per side.
            int guard = 0;
            while (s < L - 8f && guard++ < 4000)
            {
                Vector3 cp = course.GetPosition(s), tg = course.GetPosition(s + 1) - cp; tg.y = 0;
                if (tg.sqrMagnitude < 1e-4f) { s += 3; continue; }
                tg.Normalize();
                Vector3 right = new Vector3(tg.z, 0, -tg.x);
                // RÆKKEHUSRÆKKERNE vælges udenfor ALLE byens bygningsklynger: HELE husbæltet
                // (cp) må ikke skære hovedgadens sving mod øst (x ≥ pladsen mod sydøst) eller
                // svingene bagud ved knudepunktet — ellers stod de i porten. (Klyng-/
                // husplaneringen lægger tilsvarende pladser udenfor.)
                bool terrace = (cp + right * (outDir * (halfW + 12f))).x < -238.7f && cp.x < -231.7f && Mathf.Abs(tg.z) > 0.8f;
                // Terrace placement needs three things: the probe point and the centreline
                // both lie below fixed x thresholds, and the road runs mostly along z (|tg.z| >
                // 0.8). Otherwise the house is a block 15% of the time and a villa the rest.
                BKind kd = terrace ? terraces[r.Next(terraces.Count)] : (r.NextDouble() < 0.15 ? blocks[r.Next(blocks.Count)] : villas[r.Next(villas.Count)]);
                // along and dep are half-extents along the road and outward. A villa with w = 20
                // and d = 16 gives along 5.5 and dep 4.5.
                float along = kd.w * 0.25f + 0.5f, dep = kd.d * 0.25f + 0.5f;
                // butik-korridoren (~halvvejs i pladsen) må ikke overskrives af (mindre) villaer
                if (outDir == 1 && s + 2f * along > sHov - 50f) { s += 3; continue; }
                // og der må IKKE komme store huse LIGE INDEN for byportalens spidse
                // pyramide — så bliver byens indgang skæmmet af siden. Før portalen mod vest ~100 m.
                if (outDir == -1 && s + 2f * along > sFin - 100f && s < sFin + 60f) { s += 3; continue; }
                // s0 is the house centre, wrapped by Mathf.Repeat into 0..L.
                float s0 = Mathf.Repeat(s + along, L);
                Vector3 fc = course.GetPosition(s0), ft2 = course.GetPosition(s0 + 1) - fc; ft2.y = 0;
                if (ft2.sqrMagnitude < 1e-4f) { s += 3; continue; }
                ft2.Normalize(); right = new Vector3(ft2.z, 0, -ft2.x);
                // The gap past the walk edge is 4.5 to 8, or 10 to 13.5 for terraces.
                float gap = (terrace ? 10f : 4.5f) + 3.5f * (float)r.NextDouble();
                float off = walkEdge() + gap + dep;
                Vector3 dir = right * outDir, pos = fc + dir * off;
                // FODFÆSTET: hjørner, kantmidter og midte af husoptagelsen skal ligge mindst 2 m
                // uden for fortovet og ikke i en eksisterende klynge.
                Vector3 ax = Vector3.Cross(Vector3.up, dir);
                // Checks nine footprint samples. Road must return true, rd must be at least
                // walkEdge + 2, and the cell must be absent from houseOcc.
                bool free = true; float gsm = -1e9f;
                // The inner break only leaves the z loop; the x loop stops through its && free
                // condition.
                for (float ox = -along; ox <= along + 0.01f && free; ox += along)
                    for (float oz = -dep; oz <= dep + 0.01f; oz += dep)
                    {
                        Vector3 q = pos + ax * ox + dir * oz;
                        float rd, rs;
                        if (!Road(q.x, q.z, out rd, out rs) || rd < walkEdge() + 2f || houseOcc.Contains(CellKey(q.x, q.z))) { free = false; break; }
                        // bygningen hviler på den HØJESTE bund under fodaftrykket
                        gsm = Mathf.Max(gsm, GroundAt(q.x, q.z));
                    }
                // A rejected spot advances only 3 units, so the next attempt slides along until a
                // site fits.
                if (!free) { s += 3; continue; }
                // Reserves cells in 2.5 steps over the footprint plus a 1-unit margin, so later
                // houses and trees keep clear.
                for (float ox = -along - 1f; ox <= along + 1f; ox += 2.5f)     // ingen næste hus for tæt på!
                    for (float oz = -dep - 1f; oz <= dep + 1f; oz += 2.5f)
                    { Vector3 q = pos + ax * ox + dir * oz; houseOcc.Add(CellKey(q.x, q.z)); }
                // The house rests 2.5 below the highest sampled ground and faces outward along
                // dir.
                Spawn(kd.m, new Vector3(pos.x, gsm - 3f + 0.5f, pos.z),
                      Quaternion.LookRotation(dir, Vector3.up), rt, "Hus", true);
                cnt++;
                // Steps past the house plus a spacing of 1.5 to 5, or 10 to 18 after terraces.
                s += 2f * along + (terrace ? 10f + 8f * (float)r.NextDouble() : 1.5f + 3.5f * (float)r.NextDouble());
            }
        }
        return cnt;
    }

    // afstand ud af vejen (halv vejbredde + kantsten + 2,6 m fortov)
    private float walkOut()
    {
        // Returns the same distance as walkEdge.
        return halfW + 0.35f + 2.6f;
    }

    // flad maling på vejen (fodgængerfelt, stoplinje)
    private void Paint(Mesh m, Vector3 pos, Quaternion rot, Transform parent, float width = 1f)
    {
        // Spawns with the last argument false, unlike the buildings, and flattens y to 0.04 while
        // width scales x.
        Spawn(m, pos, rot, parent, "Maling", false).transform.localScale = new Vector3(width, 0.04f, 1f);
    }

    // fortovets yderkant (halv vejbredde + kantsten + 2,6 m fortov)
    private float walkEdge()
    {
        // For example, halfW = 5 gives 7.95.
        return halfW + 0.35f + 2.6f;
    }

    // gadetræer langs fortovet + spredte træer i baglandet
    private int BuildUrbanTrees()
    {
        // Seeded differently from the house and finish passes.
        System.Random r = new System.Random(course.seed * 31 + 5);
        Color trunk = new Color(0.36f, 0.24f, 0.14f);
        List<Mesh> kinds = new List<Mesh>();
        Color[][] pals =
        {
            P(new[] { 0.3f, 0.62f, 0.15f, 0.38f, 0.7f, 0.2f, 0.25f, 0.52f, 0.15f }),
            P(new[] { 0.45f, 0.72f, 0.2f, 0.38f, 0.66f, 0.16f }),
            P(new[] { 0.7f, 0.55f, 0.15f, 0.62f, 0.62f, 0.15f, 0.75f, 0.45f, 0.12f })
        };
        // Builds 3 palettes × 2 variants = 6 broadleaf kinds. The birch below makes 7.
        for (int pi = 0; pi < pals.Length; pi++)
            for (int v = 0; v < 2; v++)
                kinds.Add(VolMesh(Broadleaf(r, 8 + r.Next(4), 6 + r.Next(3), pals[pi], trunk, false), "Gadetrae"));
        kinds.Add(VolMesh(Broadleaf(r, 12 + r.Next(3), 5, P(new[] { 0.5f, 0.75f, 0.25f, 0.6f, 0.8f, 0.3f }), new Color(0.9f, 0.9f, 0.86f), true), "Birk"));

        Transform rt = new GameObject("VoxelTraeer").transform; rt.SetParent(transform, false);
        int cnt = 0;
        for (int side = 0; side < 2; side++)
        {
            int dir = side == 0 ? -1 : 1;
            // Street trees are spaced 14 to 22 units apart.
            for (float s = 6f * (float)r.NextDouble(); s < L; s += 14f + 8f * (float)r.NextDouble())
            {
                // About 30% of slots are left empty.
                if (r.NextDouble() > 0.7) continue;
                Vector3 c = course.GetPosition(s), t = course.GetPosition(s + 1f) - c; t.y = 0;
                if (t.sqrMagnitude < 1e-4f) continue;
                t.Normalize(); Vector3 n = new Vector3(t.z, 0, -t.x);
                // Each tree stands 0.8 past the walk edge on the current side.
                Vector3 q = c + n * (dir * (walkEdge() + 0.8f));
                float rd, rs;
                // houseOcc.Add both tests and reserves the cell: it returns false when the cell is
                // taken, so occupied spots are skipped.
                if (!Road(q.x, q.z, out rd, out rs) || rd < walkEdge() + 0.3f || !houseOcc.Add(CellKey(q.x, q.z))) continue;
                float sc = 0.75f + 0.25f * (float)r.NextDouble();
                // The trunk is sunk 0.3, with random yaw and scale 0.75 to 1.
                Spawn(kinds[r.Next(kinds.Count)], new Vector3(q.x, GroundAt(q.x, q.z) - 0.3f, q.z),
                      Quaternion.Euler(0, (float)r.NextDouble() * 360f, 0), rt, "Traeobjekt", true).transform.localScale = Vector3.one * sc;
                cnt++;
            }
        }
        // The scatter stops after 2600 tries, or once the total count, including street trees,
        // reaches 1400.
        for (int tries = 0; tries < 2600 && cnt < 1400; tries++)
        {
            float s = (float)r.NextDouble() * L;
            Vector3 c = course.GetPosition(s), t = course.GetPosition(s + 1f) - c; t.y = 0;
            if (t.sqrMagnitude < 1e-4f) continue;
            t.Normalize(); Vector3 n = new Vector3(t.z, 0, -t.x);
            // Each scattered tree goes 6 to 34 past the walk edge, and the sign flip chooses the
            // side.
            float off = walkEdge() + 6f + (float)r.NextDouble() * 28f;
            if (r.NextDouble() < 0.5) off = -off;
            Vector3 q = c + n * off;
            float rd, rs;
            // The stricter rd limit keeps scattered trees at least walkEdge + 4 from the road.
            if (!Road(q.x, q.z, out rd, out rs) || rd < walkEdge() + 4f || !houseOcc.Add(CellKey(q.x, q.z))) continue;
            float sc = 0.8f + 0.5f * (float)r.NextDouble();
            Spawn(kinds[r.Next(kinds.Count)], new Vector3(q.x, GroundAt(q.x, q.z) - 0.3f, q.z),
                  Quaternion.Euler(0, (float)r.NextDouble() * 360f, 0), rt, "Traeobjekt", true).transform.localScale = Vector3.one * sc;
            cnt++;
        }
        return cnt;
    }

    // Frederiksbergs gadetræer: hver 12. m i begge sider, 2 m uden for belægningen, ikke i de modellerede zoner
    private int BuildFbgTrees()
    {
        System.Random r = new System.Random(course.seed * 43 + 9);
        Color trunk = new Color(0.34f, 0.25f, 0.16f);
        List<Mesh> kinds = new List<Mesh>();
        for (int v = 0; v < 3; v++)
            kinds.Add(VolMesh(Broadleaf(r, 9 + r.Next(4), 6 + r.Next(3), P(new[] { 0.28f, 0.55f, 0.16f, 0.34f, 0.62f, 0.2f, 0.24f, 0.48f, 0.14f }), trunk, false), "FbgTrae"));
        Transform rt = new GameObject("FrederiksbergTraeer").transform; rt.SetParent(transform, false);
        int cnt = 0;
        // side -1 is right of travel, the normal n; PavedExtent uses the same sides.
        for (int side = -1; side <= 1; side += 2)
            for (float s = 4f; s < L; s += 12f)
            {
                Vector3 c = course.GetPosition(s), t = course.GetPosition(s + 1f) - c; t.y = 0;
                if (t.sqrMagnitude < 1e-4f) continue;
                t.Normalize(); Vector3 n = new Vector3(t.z, 0, -t.x);
                float paved = course.PavedExtent(s, side);
                Vector3 q = c - n * (side * (paved + 2f));
                float rd, rs;
                if (course.FbgInZone(q.x, q.z) || !Road(q.x, q.z, out rd, out rs) || rd < paved + 1f || !houseOcc.Add(CellKey(q.x, q.z))) continue;
                Spawn(kinds[r.Next(kinds.Count)], new Vector3(q.x, GroundAt(q.x, q.z) - 0.3f, q.z),
                      Quaternion.Euler(0, (float)r.NextDouble() * 360f, 0), rt, "Traeobjekt", true).transform.localScale = Vector3.one * (0.8f + 0.3f * (float)r.NextDouble());
                cnt++;
            }
        return cnt;
    }

    // lampemast med tværarm og pære
    private static Vol LampVol()
    {
        // The grid is 7 × 34 × 31 voxels. The mast stands at x = 3, z = 15 and runs 30 voxels
        // high.
        Vol v = new Vol(7, 34, 31);
        Color32 pole = Col(0.28f, 0.3f, 0.32f, 1f), bulb = Col(0.98f, 0.94f, 0.78f, 1f);
        for (int y = 0; y < 30; y++) v.Set(3, y, 15, pole);                                 // mast
        for (int x = 2; x <= 4; x++) for (int z = 14; z <= 16; z++) v.Set(x, 0, z, pole);  // fod
        // The arm runs at y = 30 from the mast out to z = 26.
        for (int z = 15; z <= 26; z++) v.Set(3, 30, z, pole);                               // tværarm
        v.Set(3, 29, 17, pole); v.Set(3, 29, 18, pole);
        // The bulb is a 3 × 5 block hanging at y = 29 under the arm's tip.
        for (int z = 23; z <= 27; z++) for (int x = 2; x <= 4; x++) v.Set(x, 29, z, bulb); // pære
        // Extends the arm to z = 27 so it covers the whole bulb.
        for (int z = 23; z <= 27; z++) v.Set(3, 30, z, pole);
        return v;
    }

    // afspærring: grå bom med blå topliste på ben
    private static Vol BarrierVol()
    {
        // The barrier grid is 3 × 5 × 12: a grey rail at y = 3 with a blue top at y = 4 along z.
        Vol v = new Vol(3, 5, 12);
        Color32 grey = Col(0.72f, 0.74f, 0.78f, 1f), blue = Col(0.2f, 0.32f, 0.55f, 1f);
        for (int z = 0; z < 12; z++) { v.Set(1, 3, z, grey); v.Set(1, 4, z, blue); }
        // Legs at z = 0, 5, 6 and 11 hold the rail.
        foreach (int z in new[] { 0, 5, 6, 11 })
            for (int y = 0; y < 3; y++) v.Set(1, y, z, grey);
        // The end legs get feet widened to x = 0 and x = 2.
        foreach (int z in new[] { 0, 11 }) { v.Set(0, 0, z, grey); v.Set(2, 0, z, grey); }
        return v;
    }

    // portal hen over vejen: to master og ternet skilt med røde kanter
    private Vol GantryVol()
    {
        // Sets the width in voxels. For example, roadWidth 12 and voxelSize 0.25 give ceil(20 /
        // 0.25) = 80.
        int w = Mathf.CeilToInt((course.roadWidth + 8f) / voxelSize);
        Vol v = new Vol(w, 24, 3);
        Color32 post = Col(0.22f, 0.26f, 0.34f, 1f), dark = Col(0.1f, 0.1f, 0.12f, 1f);
        Color32 light = Col(0.95f, 0.95f, 0.92f, 1f), red = Col(0.8f, 0.2f, 0.18f, 1f);
        // Two 3 × 3 posts stand 19 high at both ends of the width.
        for (int y = 0; y < 19; y++)
            for (int z = 0; z < 3; z++)
                for (int x = 0; x < 3; x++) { v.Set(x, y, z, post); v.Set(w - 1 - x, y, z, post); }
        // The sign occupies rows 13 to 18. (x >> 1) + (y >> 1) parity gives 2 × 2 checks.
        for (int y = 13; y < 19; y++)
            for (int x = 0; x < w; x++)
                for (int z = 0; z < 3; z++)
                { bool chk = (((x >> 1) + (y >> 1)) & 1) == 0; v.Set(x, y, z, chk ? dark : light); }
        // Red edges run on rows 19 and 12, in the middle z slice only.
        for (int x = 0; x < w; x++) { v.Set(x, 19, 1, red); v.Set(x, 12, 1, red); }
        return v;
    }

    // lygtepæle skiftevis på hver side af vejen, hver 30. m
    private void BuildUrbanProps()
    {
        Transform pt = new GameObject("VoxelProps").transform; pt.SetParent(transform, false);
        Mesh lamp = VolMesh(LampVol(), "Lygtepael");
        int i = 0;
        // Lamps are placed every 30 units from s = 10, with i counting every slot, including
        // skipped ones.
        for (float s = 10f; s < L - 5f; s += 30f, i++)
        {
            // Even slots go on +n and odd slots on −n, so lamps alternate sides.
            int side = i % 2 == 0 ? 1 : -1;
            Vector3 c = course.GetPosition(s), t = course.GetPosition(s + 1f) - c; t.y = 0;
            if (t.sqrMagnitude < 1e-4f) continue;
            t.Normalize(); Vector3 n = new Vector3(t.z, 0, -t.x);
            // Each lamp stands halfW + 1.05 out, inside the walk edge.
            Vector3 q = c + n * (side * (halfW + 0.35f + 0.7f));
            float rd, rs;
            if (!Road(q.x, q.z, out rd, out rs)) continue;
            // Each lamp sits at road-centre height, turned by −n × side to face the road, and is
            // scaled to 0.5.
            Spawn(lamp, new Vector3(q.x, c.y, q.z), Quaternion.LookRotation(-n * side, Vector3.up), pt, "Lygtepael", true).transform.localScale = Vector3.one * 0.5f;
        }
    }
}
