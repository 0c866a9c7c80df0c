/*
 * Builds the course of the stored route and answers every question about its roads. The start is
 * here too: on each scene load a new "Bane" object gets a CourseBuilder, whose Awake fills the land
 * tables (LandSet.UseHedebo), reads the main loop (LD) and the side roads (LA) into polylines with
 * cumulative arc lengths, indexes all their segments in one grid, and then creates what the scene
 * held: the terrain, the voxel world, the rider with his bike and route, the main camera, the HUD,
 * the finish crowd, the LilleSyd train, the plane, the motorway traffic and the standing barriers.
 * Positions are data coordinates throughout; arc lengths are horizontal metres, and the main loop's
 * queries wrap any arc length onto the lap. Lateral offsets are positive to the right of the
 * direction of increasing arc length, and half widths come per point from EL/ER and LA.L/LA.R.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Banen: hovedsløjfen og sidevejene, deres flader og højder, og opstarten af alt i scenen.
/// </summary>
public partial class CourseBuilder : MonoBehaviour
{
    /// <summary>Verden (RouteChoice.World), den valgte rute og frøet til tilfældighederne.</summary>
    public int route, Plan, seed;
    public bool Land, Kbh, Hvid, urban;
    public float roadWidth = 6.5f;
    public float TotalLength, FinishS, FinishBefore = 40f;
    /// <summary>Terrænfeltet: centrum og halv sidelængde; udenfor bruges GroundNoCut.</summary>
    public float terrainHalfSize = 2600f, terrainCX, terrainCZ;

    /// <summary>En vej: punkter, højder, halvbredder (venstre, højre) og buelængder; en lukket vej gentager sit første punkt til sidst.</summary>
    class Road { public string name; public float[] x, z, y, l, r, acc; public Vector3[] pts; public float width; }
    Road[] roads;                       // 0 = hovedsløjfen, derefter LA's sideveje
    readonly Dictionary<string, Road> arms = new Dictionary<string, Road>();
    // Gitter over alle vejstykker: cellStart/cellItems i CSR-form, hvert element = vej << 16 | stykke
    const float GCell = 32f, GPad = 14f;
    float gx0, gz0;
    int gw, gh;
    int[] cellStart, cellItems;
    Vector2[] juncDisc;                 // belagte kryds: cirkler med radius JuncR ved sidevejenes ender
    const float JuncR = 7f;

    // To S-togsspor nord for Veks ved Veksø (x, z pr. punkt)
    static readonly float[][] VeksoeSpor =
    {
        new[] { 5359f, 8459f, 5554f, 8501f, 5750f, 8542f, 5946f, 8584f, 6141f, 8626f, 6337f, 8668f, 6539f, 8702f },
        new[] { 5358f, 8463f, 5553f, 8505f, 5749f, 8547f, 5945f, 8589f, 6140f, 8631f, 6336f, 8673f, 6539f, 8707f },
    };

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Boot()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            WorldOrigin.Offset = Vector3.zero;
            new GameObject("Bane").AddComponent<CourseBuilder>();
        };
    }

    void Awake()
    {
        Plan = UserStore.Route;
        route = RouteChoice.World(Plan);
        seed = route;
        Land = true;
        LandSet.UseHedebo();
        BuildRoads();
        FinishS = NearestS(LD.FinishX, LD.FinishZ);

        // Terrænet: naturlig jord over feltet, som VoxelWorld læser med SampleHeight
        const int n = 513;
        var td = new TerrainData();
        td.heightmapResolution = n;
        td.size = new Vector3(2f * terrainHalfSize, 100f, 2f * terrainHalfSize);
        var hs = new float[n, n];
        for (int j = 0; j < n; j++)
            for (int i = 0; i < n; i++)
                hs[j, i] = GroundNoCut(terrainCX - terrainHalfSize + i * td.size.x / (n - 1), terrainCZ - terrainHalfSize + j * td.size.z / (n - 1)) / td.size.y;
        td.SetHeights(0, 0, hs);
        GameObject tgo = Terrain.CreateTerrainGameObject(td);
        tgo.transform.SetParent(transform, false);
        tgo.transform.position = WorldOrigin.ToUnity(new Vector3(terrainCX - terrainHalfSize, 0f, terrainCZ - terrainHalfSize));
        // Kameraet før voxel-verdenen: dens SetupLook sætter himmel, baggrund og efterbehandling på det
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        Child<VoxelWorld>("VoxelWorld").Generate(this);

        // Rytteren med cykel og rute
        var rider = new GameObject("Rytter");
        var follower = rider.AddComponent<CourseFollower>();
        follower.course = this;
        rider.AddComponent<BikeLink>();
        RouteChoice.Apply(Plan, follower, this);
        var bike = new GameObject("Cykel");
        bike.transform.SetParent(rider.transform, false);
        bike.AddComponent<BikeRider>().Init(follower, MakeMaterial);
        var hud = new GameObject("HUD").AddComponent<CourseHud>();
        hud.course = this;
        hud.follower = follower;

        Child<FinishCrowd>("Tilskuere").Init(this);
        Child<LilleSydTog>("LilleSyd").Setup();
        Child<LufthavnFly>("Lufthavn").FotoStilling();
        Child<MotorvejTrafik>("Motorvej");
        BuildBarriers(LD.BA, "Afspaerring");
        BuildBarriers(LK.Barriers, "Afspaerring");
        BuildMarshals(LK.Marshals, "Vagter");
    }

    T Child<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        return go.AddComponent<T>();
    }

    public static Material MakeMaterial(Color c)
    {
        var m = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        m.color = c;
        return m;
    }

    // ---- Vejene og gitteret ----

    void BuildRoads()
    {
        var list = new List<Road> { MakeRoad("", LD.X, LD.Z, LD.H, LD.EL, LD.ER, 0, LD.X.Length, true) };
        for (int a = 0; a < LA.Names.Length; a++)
        {
            Road r = MakeRoad(LA.Names[a], LA.X, LA.Z, LA.Y, LA.L, LA.R, LA.Start[a], LA.Count[a], false);
            list.Add(r);
            arms[r.name] = r;
        }
        roads = list.ToArray();
        Road m = roads[0];
        TotalLength = m.acc[m.acc.Length - 1];

        // Gitteret dækker alle punkter plus GPad; hvert stykke lægges i cellerne under dets udvidede kasse
        float x1 = float.MinValue, z1 = float.MinValue;
        gx0 = gz0 = float.MaxValue;
        foreach (Road r in roads)
            for (int i = 0; i < r.x.Length; i++)
            {
                gx0 = Mathf.Min(gx0, r.x[i]); x1 = Mathf.Max(x1, r.x[i]);
                gz0 = Mathf.Min(gz0, r.z[i]); z1 = Mathf.Max(z1, r.z[i]);
            }
        gx0 -= GPad + 1f; gz0 -= GPad + 1f;
        gw = Mathf.CeilToInt((x1 + GPad + 1f - gx0) / GCell) + 1;
        gh = Mathf.CeilToInt((z1 + GPad + 1f - gz0) / GCell) + 1;
        cellStart = new int[gw * gh + 1];
        for (int pass = 0; pass < 2; pass++)
        {
            int[] fill = pass == 1 ? (int[])cellStart.Clone() : null;
            for (int ri = 0; ri < roads.Length; ri++)
            {
                Road r = roads[ri];
                for (int k = 0; k + 1 < r.x.Length; k++)
                {
                    int i0 = Cell(Mathf.Min(r.x[k], r.x[k + 1]) - GPad, gx0), i1 = Cell(Mathf.Max(r.x[k], r.x[k + 1]) + GPad, gx0);
                    int j0 = Cell(Mathf.Min(r.z[k], r.z[k + 1]) - GPad, gz0), j1 = Cell(Mathf.Max(r.z[k], r.z[k + 1]) + GPad, gz0);
                    for (int j = j0; j <= j1; j++)
                        for (int i = i0; i <= i1; i++)
                            if (pass == 0) cellStart[j * gw + i + 1]++;
                            else cellItems[fill[j * gw + i]++] = ri << 16 | k;
                }
            }
            if (pass == 0)
            {
                for (int c = 0; c < gw * gh; c++) cellStart[c + 1] += cellStart[c];
                cellItems = new int[cellStart[gw * gh]];
            }
        }

        // Belagte kryds ved sidevejenes ender: cirkler JuncR inde ad sidevejen fra enden
        var discs = new List<Vector2>();
        for (int ri = 1; ri < roads.Length; ri++)
        {
            Road r = roads[ri];
            float len = r.acc[r.acc.Length - 1];
            foreach (float s in new[] { Mathf.Min(JuncR, len), Mathf.Max(0f, len - JuncR) })
            {
                Vector3 p = At(r, s);
                discs.Add(new Vector2(p.x, p.z));
            }
        }
        juncDisc = discs.ToArray();
    }

    static Road MakeRoad(string name, float[] X, float[] Z, float[] Y, float[] L, float[] R, int start, int count, bool closed)
    {
        int n = count + (closed ? 1 : 0);
        var r = new Road { name = name, x = new float[n], z = new float[n], y = new float[n], l = new float[n], r = new float[n], acc = new float[n], pts = new Vector3[count] };
        for (int i = 0; i < n; i++)
        {
            int k = start + i % count;
            r.x[i] = X[k]; r.z[i] = Z[k]; r.y[i] = Y[k]; r.l[i] = L[k]; r.r[i] = R[k];
            if (i > 0) r.acc[i] = r.acc[i - 1] + new Vector2(r.x[i] - r.x[i - 1], r.z[i] - r.z[i - 1]).magnitude;
            if (i < count) { r.pts[i] = new Vector3(r.x[i], r.y[i], r.z[i]); r.width += (r.l[i] + r.r[i]) / count; }
        }
        return r;
    }

    static int Cell(float v, float v0) { return Mathf.FloorToInt((v - v0) / GCell); }

    /// <summary>Stykket k og brøkdelen t ved buelængden s (klemt til vejen).</summary>
    static int Seg(Road r, float s, out float t)
    {
        int lo = 0, hi = r.acc.Length - 1;
        while (hi - lo > 1) { int m = (lo + hi) >> 1; if (r.acc[m] <= s) lo = m; else hi = m; }
        t = Mathf.Clamp01((s - r.acc[lo]) / Mathf.Max(1e-4f, r.acc[hi] - r.acc[lo]));
        return lo;
    }

    static Vector3 At(Road r, float s)
    {
        float t;
        int k = Seg(r, s, out t);
        return new Vector3(Mathf.Lerp(r.x[k], r.x[k + 1], t), Mathf.Lerp(r.y[k], r.y[k + 1], t), Mathf.Lerp(r.z[k], r.z[k + 1], t));
    }

    /// <summary>Afstand fra (x, z) til stykke k, brøkdel t og sideafstand (+ til højre for voksende s).</summary>
    static float SegDist(Road r, int k, float x, float z, out float t, out float lat)
    {
        float dx = r.x[k + 1] - r.x[k], dz = r.z[k + 1] - r.z[k], wx = x - r.x[k], wz = z - r.z[k];
        float len2 = Mathf.Max(1e-6f, dx * dx + dz * dz);
        t = Mathf.Clamp01((wx * dx + wz * dz) / len2);
        lat = (wx * dz - wz * dx) / Mathf.Sqrt(len2);
        return new Vector2(wx - dx * t, wz - dz * t).magnitude;
    }

    /// <summary>
    /// Den nærmeste vej i gitterets celle, hvis befæstede flade (plus margin) dækker punktet:
    /// kun hovedsløjfen (main), kun sidevejene (!main) eller alle (all). Giver vejens højde der.
    /// </summary>
    bool OnRoad(float x, float z, float margin, bool main, bool all, out float y)
    {
        return OnRoad(x, z, margin, main, all, out y, out _, out _, out _);
    }

    /// <summary>Som OnRoad, og giver også vejen, stykket og brøkdelen ved punktet.</summary>
    bool OnRoad(float x, float z, float margin, bool main, bool all, out float y, out Road road, out int seg, out float frac)
    {
        y = 0f; road = null; seg = 0; frac = 0f;
        int i = Mathf.FloorToInt((x - gx0) / GCell), j = Mathf.FloorToInt((z - gz0) / GCell);
        if (i < 0 || j < 0 || i >= gw || j >= gh) return false;
        float best = float.MaxValue;
        for (int c = cellStart[j * gw + i]; c < cellStart[j * gw + i + 1]; c++)
        {
            int ri = cellItems[c] >> 16, k = cellItems[c] & 0xffff;
            if (!all && (ri == 0) != main) continue;
            Road r = roads[ri];
            float t, lat;
            float d = SegDist(r, k, x, z, out t, out lat);
            float hw = lat > 0f ? Mathf.Lerp(r.r[k], r.r[k + 1], t) : Mathf.Lerp(r.l[k], r.l[k + 1], t);
            if (d > hw + margin || d >= best) continue;
            best = d;
            y = Mathf.Lerp(r.y[k], r.y[k + 1], t);
            road = r; seg = k; frac = t;
        }
        return best < float.MaxValue;
    }

    /// <summary>Befæstede halvbredder på vejen ved (x, z), venstre og højre set i retningen (dx, dz); 0 uden for vejene.</summary>
    public void HalfWidthsAt(float x, float z, float dx, float dz, out float left, out float right)
    {
        left = right = 0f;
        if (!OnRoad(x, z, 0.5f, false, true, out _, out Road r, out int k, out float t)) return;
        float l = Mathf.Lerp(r.l[k], r.l[k + 1], t), rr = Mathf.Lerp(r.r[k], r.r[k + 1], t);
        bool with = (r.x[k + 1] - r.x[k]) * dx + (r.z[k + 1] - r.z[k]) * dz >= 0f;
        left = with ? l : rr;
        right = with ? rr : l;
    }

    // ---- Hovedsløjfen ----

    public Vector3 GetPosition(float s)
    {
        return At(roads[0], Mathf.Repeat(s, TotalLength));
    }

    public float GetGradePercent(float s)
    {
        return (GetPosition(s + 5f).y - GetPosition(s - 5f).y) * 10f;
    }

    public float NearestS(float x, float z)
    {
        Road m = roads[0];
        float best = float.MaxValue, s = 0f;
        for (int k = 0; k + 1 < m.x.Length; k++)
        {
            float t, lat;
            float d = SegDist(m, k, x, z, out t, out lat);
            if (d < best) { best = d; s = m.acc[k] + t * (m.acc[k + 1] - m.acc[k]); }
        }
        return Mathf.Repeat(s, TotalLength);
    }

    /// <summary>Befæstet bredde fra midten til kanten: side -1 = højre for kørselsretningen (voksende s), +1 = venstre.</summary>
    public float PavedExtent(float s, int side)
    {
        float t;
        Road m = roads[0];
        int k = Seg(m, Mathf.Repeat(s, TotalLength), out t);
        return side < 0 ? Mathf.Lerp(m.r[k], m.r[k + 1], t) : Mathf.Lerp(m.l[k], m.l[k + 1], t);
    }

    /// <summary>Rytterens spor: laneOffset inden for kanten i kørselsretningen.</summary>
    public float RideLateral(float s, int dir, float laneOffset)
    {
        return dir * Mathf.Min(laneOffset, PavedExtent(s, dir > 0 ? -1 : 1) - 0.5f);
    }

    /// <summary>Rytteren kører selv grenen; sporet her lægger ingen egen forskydning ved den.</summary>
    public void NoReverseBranchLateral() { }

    /// <summary>Trafikkens spor: biler midt i deres vejhalvdel, cyklister 0,75 m inden for kanten.</summary>
    public float TrafficLateral(float s, int dir, bool car)
    {
        return TrafficLane(PavedExtent(s, dir > 0 ? -1 : 1), dir, car);
    }

    /// <summary>Trafiksporet ved den befæstede halvbredde half på kørselsretningens side.</summary>
    public static float TrafficLane(float half, int dir, bool car)
    {
        return dir * (car ? Mathf.Max(1.2f, half * 0.5f) : Mathf.Max(1f, half - 0.75f));
    }

    /// <summary>Punkt, retning og halvbredder s meter efter målstregen (før målet er s negativ).</summary>
    public void FinishFrame(float s, out Vector3 p, out Vector3 t, out float l, out float r)
    {
        float a = FinishS + s;
        p = GetPosition(a);
        t = GetPosition(a + 1f) - GetPosition(a - 1f);
        t.y = 0f;
        t.Normalize();
        l = PavedExtent(a, 1);
        r = PavedExtent(a, -1);
    }

    // ---- Sidevejene ----

    public bool LandArmPath(string arm, out Vector3[] pts, out float width)
    {
        Road r;
        pts = null; width = 0f;
        if (!arms.TryGetValue(arm, out r)) return false;
        pts = r.pts;
        width = r.width;
        return true;
    }

    public bool ArmHalfWidths(string arm, float s, out float left, out float right)
    {
        Road r;
        left = right = 0f;
        if (!arms.TryGetValue(arm, out r)) return false;
        float t;
        int k = Seg(r, s, out t);
        left = Mathf.Lerp(r.l[k], r.l[k + 1], t);
        right = Mathf.Lerp(r.r[k], r.r[k + 1], t);
        return true;
    }

    public bool ArmTwoMinusOne(string arm, float s)
    {
        for (int i = 0; i < LX.TmoArm.Length; i++)
            if (LX.TmoArm[i] == arm && s >= LX.Tmo[2 * i] && s <= LX.Tmo[2 * i + 1]) return true;
        return false;
    }

    /// <summary>
    /// Helleø på armen ved s: kanten mod rytterens side (side -1 = højre for voksende s) og vægten,
    /// der glider ind og ud over 15 m; false uden for alle øer.
    /// </summary>
    bool Island(string arm, float s, int side, out float edge, out float weight)
    {
        edge = weight = 0f;
        for (int i = 0; i < LX.IslandArm.Length; i++)
        {
            if (LX.IslandArm[i] != arm) continue;
            weight = Mathf.Clamp01(Mathf.Min(s - LX.Island[4 * i] + 15f, LX.Island[4 * i + 1] + 15f - s) / 15f);
            edge = LX.Island[4 * i + 3] - side * LX.Island[4 * i + 2];
            if (weight > 0f) return true;
        }
        return false;
    }

    /// <summary>Sporet forbi helleøen: midt mellem øens kant og vejkanten på rytterens side.</summary>
    public bool ArmIslandLane(string arm, float s, int side, out float lane, out float weight)
    {
        float edge, l, r;
        lane = 0f;
        if (!Island(arm, s, side, out edge, out weight)) return false;
        ArmHalfWidths(arm, s, out l, out r);
        lane = 0.5f * (edge + (side < 0 ? r : l));
        return true;
    }

    /// <summary>Mindste spor, der holder 0,6 m fri af helleøen.</summary>
    public bool ArmIslandClear(string arm, float s, int side, out float minLane, out float weight)
    {
        float edge;
        minLane = 0f;
        if (!Island(arm, s, side, out edge, out weight)) return false;
        minLane = edge + 0.6f;
        return true;
    }

    public bool NearArm(string arm, float x, float z, float r)
    {
        Road a;
        if (!arms.TryGetValue(arm, out a)) return false;
        float t, lat;
        for (int k = 0; k + 1 < a.x.Length; k++)
            if (SegDist(a, k, x, z, out t, out lat) < r) return true;
        return false;
    }

    // ---- Flader og højder ----

    public bool RidePaved(float x, float z)
    {
        float y;
        return OnRoad(x, z, 0f, false, true, out y) || LandJunctionPaved(x, z);
    }

    public bool LandArmPaved(float x, float z, float margin = 0f)
    {
        float y;
        return OnRoad(x, z, margin, false, false, out y);
    }

    public bool LandArmPavedStrict(float x, float z)
    {
        float y;
        return OnRoad(x, z, -0.5f, false, false, out y);
    }

    public bool LandJunctionPaved(float x, float z)
    {
        foreach (Vector2 c in juncDisc)
            if ((c.x - x) * (c.x - x) + (c.y - z) * (c.y - z) < JuncR * JuncR) return true;
        return false;
    }

    public bool LandArmSurface(float x, float z, out float y)
    {
        return OnRoad(x, z, 0.3f, false, false, out y);
    }

    /// <summary>Vejens overflade på hovedsløjfen og sidevejene, ellers den naturlige jord.</summary>
    public float RoadSurfaceY(float x, float z)
    {
        float y;
        return OnRoad(x, z, 0.5f, false, true, out y) ? y : GroundNoCut(x, z);
    }

    /// <summary>Naturlig jord: det opdigtede terræn, højdemodellen uden for terrænfeltet og motorvejens dæmning og underføring.</summary>
    public float GroundNoCut(float x, float z)
    {
        float g = DhmTerraen.Relief(x, z), h, w;
        if (DhmTerraen.Get(x, z, terrainCX, terrainCZ, terrainHalfSize, out h, out w))
            g = Mathf.Lerp(g, h, w);
        if (HedeboMotorvej.Fill(x, z, g, out h))
            g = h;
        return g;
    }

    /// <summary>I motorvejens underføring: vejens højde der.</summary>
    public bool InTunnel(float x, float z, out float y)
    {
        y = 0f;
        if (!HedeboMotorvej.InUnder(x, z, 0f)) return false;
        y = RoadSurfaceY(x, z);
        return true;
    }

    /// <summary>Ingen damme i denne udgave.</summary>
    public bool InPondBank(float x, float z) { return false; }

    /// <summary>Frederiksberg er ikke med i denne udgave.</summary>
    public bool FbgInZone(float x, float z) { return false; }

    public Vector3[][] VeksoeTracks()
    {
        var tracks = new Vector3[VeksoeSpor.Length][];
        for (int b = 0; b < tracks.Length; b++)
        {
            float[] p = VeksoeSpor[b];
            tracks[b] = new Vector3[p.Length / 2];
            for (int i = 0; i < tracks[b].Length; i++)
                tracks[b][i] = new Vector3(p[2 * i], GroundNoCut(p[2 * i], p[2 * i + 1]) + 0.5f, p[2 * i + 1]);
        }
        return tracks;
    }

    // ---- Afspærringer og vagter ----

    /// <summary>Bomme: fire tal pr. bom (x1, z1, x2, z2), en hvid planke på to røde ben, skjult på afstand.</summary>
    public void BuildBarriers(float[] ends, string tag)
    {
        if (ends.Length < 4) return;
        Transform par = new GameObject(tag).transform;
        par.SetParent(transform, false);
        Material white = MakeMaterial(Color.white), red = MakeMaterial(new Color(0.8f, 0.1f, 0.08f));
        for (int i = 0; i + 3 < ends.Length; i += 4)
        {
            Vector3 a = new Vector3(ends[i], 0f, ends[i + 1]), b = new Vector3(ends[i + 2], 0f, ends[i + 3]);
            a.y = RoadSurfaceY(a.x, a.z);
            b.y = RoadSurfaceY(b.x, b.z);
            Vector3 d = b - a;
            d.y = 0f;
            if (d.sqrMagnitude < 0.01f) continue;
            Box(par, white, (a + b) * 0.5f + Vector3.up, d, new Vector3(0.08f, 0.25f, d.magnitude));
            Box(par, red, a + Vector3.up * 0.55f, d, new Vector3(0.1f, 1.1f, 0.1f));
            Box(par, red, b + Vector3.up * 0.55f, d, new Vector3(0.1f, 1.1f, 0.1f));
        }
    }

    void Box(Transform par, Material m, Vector3 p, Vector3 dir, Vector3 size)
    {
        GameObject b = GameObject.CreatePrimitive(PrimitiveType.Cube);
        b.transform.SetParent(par, false);
        b.transform.SetPositionAndRotation(WorldOrigin.ToUnity(p), Quaternion.LookRotation(dir));
        b.transform.localScale = size;
        b.GetComponent<Renderer>().sharedMaterial = m;
        b.AddComponent<AfstandSkjul>();
    }

    /// <summary>Vagter: fire tal pr. vagt (x, z og retningen han ser i), vinkende voxelfolk, skjult på afstand.</summary>
    public void BuildMarshals(float[] m, string tag)
    {
        if (m.Length < 4) return;
        var crowd = Child<FinishCrowd>(tag);
        var rnd = new System.Random(seed * 31 + m.Length);
        for (int i = 0; i + 3 < m.Length; i += 4)
        {
            var p = new Vector3(m[i], RoadSurfaceY(m[i], m[i + 1]), m[i + 1]);
            crowd.AddPerson(WorldOrigin.ToUnity(p), new Vector3(m[i + 2], 0f, m[i + 3]), 1f, true, rnd);
        }
        foreach (Renderer r in crowd.GetComponentsInChildren<Renderer>())
            r.gameObject.AddComponent<AfstandSkjul>();
    }
}
