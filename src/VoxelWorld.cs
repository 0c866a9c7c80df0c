/*
 * Turns the route of a CourseBuilder into a voxel ground. Generate first samples the route every 2
 * m and fills a grid that stores, for each 2 m cell, the distance to the nearest sample, that
 * sample's position along the route and the side of the route the cell lies on. Column reads that
 * grid through Road and SideAt, together with hashes and Perlin noise, to choose each ground
 * column's height, top colour and grass or flower decoration. It tests a fixed chain of surface
 * cases, and the first case that matches wins. Generate then calls the building, tree, cloud and
 * look steps in a fixed order, and Update advances streaming and moves the cloud layer every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>
    /// Chunk edge in metres. The grid origin is rounded down to a multiple of this, so every 16 m
    /// chunk holds exactly 8 by 8 grid cells.
    /// </summary>
    const float ChunkSize = 16f;
    /// <summary>
    /// Edge of one distance-grid cell, and also the step in metres at which the route is sampled.
    /// </summary>
    const float Cell = 2f;

    CourseBuilder course;
    Terrain terrain;
    float terrainY;
    float L, halfW;
    bool urban, hvid, land;
    Material mat;
    Shader litShader;
    Transform cloudT;
    float cloudX0;

    // Afstand til ruten, rute-position og side pr. celle
    float[] dgrid, sgrid;
    /// <summary>
    /// Holds +1 or -1 per cell, from the sign of a cross product with the route direction. Cells
    /// that no route sample reaches hold 1.
    /// </summary>
    sbyte[] sidegrid;
    /// <summary>
    /// Grid size in cells and the world position of its lower corner. Cell (i, j) is stored at
    /// index j * gw + i.
    /// </summary>
    int gw, gh;
    float gx0, gz0;
    /// <summary>
    /// Per-chunk value read by LodAt, stored row by row over a window of ccw by cch chunks that
    /// starts at chunk ccx0, ccz0.
    /// </summary>
    int[] lodMap;
    int ccx0, ccz0, ccw, cch;

    // Aktiv rutes omsluttende boks (meter)
    float cbx0, cbx1, cbz0, cbz1;

    // Banens finish-parametre
    float sFin, sHov, plzLo, plzHi, parkLo, parkHi, xRd, zHov;
    /// <summary>
    /// Point and direction pairs that Column passes to InStub with the widths 7.6 and 3.8.
    /// </summary>
    Vector2 cS, cN, dS, dN;

    const float SmPlazaR = 19f;
    const float SmCisternR = 13f;
    const float SlotX0 = -71f, SlotZ0 = -419f;
    const int SlotG = 4;
    static Vector2[] zooPoly =
    {
        new Vector2(493f, -430f), new Vector2(467f, -420f), new Vector2(497f, -440f), new Vector2(506f, -443f),
        new Vector2(514f, -448f), new Vector2(522f, -442f), new Vector2(517f, -402f), new Vector2(512f, -397f),
        new Vector2(505f, -393f), new Vector2(500f, -393f), new Vector2(493f, -395f), new Vector2(489f, -401f),
        new Vector2(486f, -408f), new Vector2(487f, -412f), new Vector2(487f, -422f), new Vector2(489f, -427f),
    };

    Vector3[] r7P;
    float[] r7B;
    bool r7Init;

    /// <summary>
    /// Static, so one dictionary is shared by every VoxelWorld instance.
    /// </summary>
    static Dictionary<long, List<int>> modelGrassGrid;

    int landCrop;

    // Løbende indlæsning
    int warmFrames;
    bool streaming, warm;
    GameObject[] chunkGo;
    Transform groundParent, treeParent, bldParent;
    List<Mesh>[] treeKinds;
    Dictionary<string, string> modelData;
    const float ObjCell = 64f;

    int[] hedgeOff;
    bool[] hedgeNear;
    float scanT;
    float[] armChunkD;

    Dictionary<long, List<Vector2>> armBuckets;
    double slowMax;
    int slowLogged;

    const float FarCell = 128f;
    // Et objekt, der tændes og slukkes efter afstand: midte (x, z) og vandret radius
    class FarItem { public MeshRenderer r; public float x, z, rad; }
    List<FarItem> farItems;
    int farSplit, farPieces;
    /// <summary>
    /// Static, so it is shared by all instances and can be read without a reference.
    /// </summary>
    public static int FarShown;

    public void Generate(CourseBuilder c)
    {
        // halfW is half the road width. Column compares cell distances against it to separate road
        // from verge.
        course = c; L = c.TotalLength; halfW = c.roadWidth * 0.5f;
        urban = c.urban; hvid = c.Hvid; land = c.Land;
        // Finish parameters are set before the grid and ground are built, because Column reads
        // sFin and the stub vectors.
        if (hvid) SetFinishParams();

        terrain = c.GetComponentInChildren<Terrain>();
        if (terrain == null) terrain = FindFirstObjectByType<Terrain>();
        // With no terrain or an empty route, nothing is built and no material is created.
        if (terrain == null || L <= 0f) return;
        terrainY = terrain.transform.position.y;

        // The lit shader is kept in its own field because clouds are built only when it was found.
        // Otherwise the code falls back to the unlit shader and then to the URP particle shader.
        litShader = Shader.Find("Cykel/VoxelLit");
        Shader shader = litShader;
        if (shader == null) shader = Shader.Find("Cykel/VoxelUnlit");
        if (shader == null) shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        mat = new Material(shader);

        float t0 = Time.realtimeSinceStartup;
        // Streaming follows land mode. It decides whether Update calls StreamTick and whether far
        // culling is built.
        streaming = land;
        StartTid.Mark("VoxelWorld forberedt");
        // The distance grid must exist before BuildGround, because Column reads it through Road
        // and SideAt.
        BuildDistanceGrid();
        StartTid.Mark("VoxelWorld afstandsnet");
        int nGround = BuildGround();
        StartTid.Mark("VoxelWorld jord");
        if (hvid) BuildUrbanFinish();
        // Mode precedence is land, then hvid, then urban, then the plain route. The same order
        // picks the tree builder below.
        int nB = land ? BuildLandFinish() : hvid ? BuildUrbanHouses() : urban ? BuildFbgLandmarks() : BuildHouses();
        StartTid.Mark("VoxelWorld huse");
        int nT = land ? BuildLandTrees() : hvid ? BuildUrbanTrees() : urban ? BuildFbgTrees() : BuildTrees();
        StartTid.Mark("VoxelWorld træer og hække");
        if (land && course.Kbh) { nB += BuildFbgLandmarks(); nT += BuildFbgTrees(); }
        if (hvid) BuildUrbanProps();
        if (clouds && litShader != null) BuildClouds();
        // The terrain stays in the scene but stops drawing its heightmap and trees, so only the
        // voxel ground shows.
        terrain.drawHeightmap = false;
        terrain.drawTreesAndFoliage = false;
        SetupLook();
        if (streaming) BuildFarCull();
        warm = streaming;
        Debug.Log((streaming ? "Voxel-verden (løbende indlæsning): " : "Voxel-verden: ")
            + nGround + " stykker jord, " + nT + " træer/buske/sten, " + nB + " bygninger, "
            + (Time.realtimeSinceStartup - t0).ToString("F1") + " sek. Lit-shader: " + (litShader != null).ToString());
    }

    void Update()
    {
        if (streaming) StreamTick();
        // Cloud drift runs only once a cloud transform exists.
        if (cloudT == null) return;
        // The layer is moved in WorldOrigin.ToData coordinates and converted back, so the 400 m
        // wrap is measured from cloudX0 in those coordinates. Example: with cloudX0 = 0, a layer
        // reaching x = 401 jumps back to 1.
        Vector3 p = WorldOrigin.ToData(cloudT.position);
        p.x += cloudSpeed * Time.deltaTime;
        if (p.x > cloudX0 + 400f) p.x -= 400f;
        cloudT.position = WorldOrigin.ToUnity(p);
    }

    // Sol, skygger, tåge, himmel og efterbehandling
    void SetupLook()
    {
        // The sun comes from RenderSettings, else from the first directional light found, else a
        // new light is created. A sun therefore always exists after this block.
        Light sun = RenderSettings.sun;
        if (sun == null)
        {
            foreach (Light l in FindObjectsByType<Light>(FindObjectsSortMode.None))
            {
                if (l.type == LightType.Directional) { sun = l; break; }
            }
        }
        if (sun == null)
        {
            GameObject go = new GameObject("Sol");
            sun = go.AddComponent<Light>();
            sun.type = LightType.Directional;
        }
        sun.transform.rotation = Quaternion.Euler(sunElevation, sunAzimuth, 0f);
        sun.color = sunColor;
        sun.intensity = sunIntensity;
        sun.shadows = LightShadows.Soft;
        sun.shadowStrength = 0.8f;
        RenderSettings.sun = sun;

        // The shadow settings are written to the active pipeline asset itself, not to a single
        // camera.
        UniversalRenderPipelineAsset urp = UniversalRenderPipeline.asset;
        if (urp != null)
        {
            urp.shadowDistance = shadowDistance;
            urp.shadowCascadeCount = 3;
        }

        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = fogStart;
        RenderSettings.fogEndDistance = fogEnd;
        RenderSettings.fogColor = fogColor;

        // Without a main camera, the sky and post-processing steps are skipped. Sun and fog are
        // already set by this point.
        Camera cam = Camera.main;
        if (cam == null) return;
        cam.farClipPlane = 1300f;
        // The procedural skybox is used only when it is requested and the shader is found.
        // Otherwise the background is cleared to the fog colour, so distant geometry fades into a
        // matching backdrop.
        Shader skyShader = proceduralSky ? Shader.Find("Skybox/Procedural") : null;
        if (skyShader != null)
        {
            Material sky = new Material(skyShader);
            sky.SetFloat("_SunSize", 0.05f);
            sky.SetFloat("_AtmosphereThickness", 1.15f);
            sky.SetColor("_SkyTint", new Color(0.55f, 0.62f, 0.78f));
            sky.SetColor("_GroundColor", fogColor);
            sky.SetFloat("_Exposure", 1.25f);
            RenderSettings.skybox = sky;
            cam.clearFlags = CameraClearFlags.Skybox;
        }
        else
        {
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = fogColor;
        }

        if (postFx)
        {
            // Post-processing must be switched on for the camera as well, or the volume built
            // below has no effect. stopNaN keeps invalid pixels from spreading through bloom.
            cam.GetUniversalAdditionalCameraData().renderPostProcessing = true;
            cam.GetUniversalAdditionalCameraData().stopNaN = true;
            GameObject volGo = new GameObject("EfterBehandling");
            volGo.transform.SetParent(transform, false);
            Volume vol = volGo.AddComponent<Volume>();
            vol.isGlobal = true;
            // The profile is created at runtime and assigned as sharedProfile, so it exists only
            // in memory.
            VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
            Bloom bloom = profile.Add<Bloom>(true);
            bloom.intensity.Override(0.25f);
            bloom.threshold.Override(1f);
            bloom.clamp.Override(8f);
            profile.Add<Tonemapping>(true).mode.Override(TonemappingMode.ACES);
            ColorAdjustments adj = profile.Add<ColorAdjustments>(true);
            adj.contrast.Override(5f);
            adj.postExposure.Override(0.45f);
            adj.saturation.Override(10f);
            Vignette vig = profile.Add<Vignette>(true);
            vig.intensity.Override(0.22f);
            vig.smoothness.Override(0.5f);
            vol.sharedProfile = profile;
        }
    }

    /// <summary>
    /// Mixes three integers by multiplying with large constants and xor-shifting, and int overflow
    /// wraps in the default unchecked context. The low 24 bits divided by 2^24 give a value in [0,
    /// 1). The same inputs always give the same value, so per-voxel choices are stable across
    /// rebuilds.
    /// </summary>
    static float Hash(int a, int b, int s)
    {
        int h = a * 374761393 + b * 668265263 + s * 1274126177;
        h = (h ^ (int)((uint)h >> 13)) * 1274126177;
        return (float)(((uint)((h ^ (int)((uint)h >> 16)) & 0xFFFFFF)) / 16777216.0);
    }

    /// <summary>
    /// Returns the side sign of the cell that contains x, z. Positions outside the grid count as
    /// side 1, the same value given to cells the route never reached.
    /// </summary>
    int SideAt(float x, float z)
    {
        int ix = Mathf.FloorToInt((x - gx0) / Cell), iz = Mathf.FloorToInt((z - gz0) / Cell);
        if (ix < 0 || iz < 0 || ix >= gw || iz >= gh) return 1;
        return sidegrid[iz * gw + ix];
    }

    /// <summary>
    /// Reads the distance and route position for the cell under x, z. Outside the grid it reports
    /// 999 and 0. Inside the grid, unreached cells also hold 999, so the 900 threshold returns
    /// false in both cases.
    /// </summary>
    bool Road(float x, float z, out float d, out float s)
    {
        int ix = Mathf.FloorToInt((x - gx0) / Cell), iz = Mathf.FloorToInt((z - gz0) / Cell);
        if (ix < 0 || iz < 0 || ix >= gw || iz >= gh) { d = 999f; s = 0f; return false; }
        d = dgrid[iz * gw + ix]; s = sgrid[iz * gw + ix];
        return d < 900f;
    }

    // Afstand, rute-position og side for hver celle i nettet rundt om ruten
    void BuildDistanceGrid()
    {
        List<Vector3> pos = new List<Vector3>();
        List<float> ss = new List<float>();
        float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
        // Samples every Cell metres from 0 up to but not including L, so the last sample lies less
        // than 2 m before the end.
        for (float s = 0; s < L; s += Cell)
        {
            Vector3 p = course.GetPosition(s); pos.Add(p); ss.Add(s);
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
            minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z);
        }
        // The cbx and cbz values form the padded box of the route, widened in land mode by the LA
        // points. The grid below is sized from the route samples alone.
        cbx0 = minX; cbx1 = maxX; cbz0 = minZ; cbz1 = maxZ;
        if (land)
        {
            for (int i = 0; i < LA.X.Length; i++)
            {
                cbx0 = Mathf.Min(cbx0, LA.X[i]); cbx1 = Mathf.Max(cbx1, LA.X[i]);
                cbz0 = Mathf.Min(cbz0, LA.Z[i]); cbz1 = Mathf.Max(cbz1, LA.Z[i]);
            }
        }
        float pad = farRange + 40f;
        cbx0 -= pad; cbx1 += pad; cbz0 -= pad; cbz1 += pad;
        // The origin is rounded down to a ChunkSize multiple. Example: minX - pad = -337 gives gx0
        // = -352. The extra +1 cell in gw and gh covers this rounding.
        gx0 = Mathf.Floor((minX - pad) / ChunkSize) * ChunkSize;
        gz0 = Mathf.Floor((minZ - pad) / ChunkSize) * ChunkSize;
        gw = Mathf.CeilToInt((maxX + pad - gx0) / Cell) + 1;
        gh = Mathf.CeilToInt((maxZ + pad - gz0) / Cell) + 1;

        dgrid = new float[gw * gh]; sgrid = new float[gw * gh]; int[] cs = new int[gw * gh];
        // Squared distances start at 1e12 so that any real sample wins. Cells still above 1e11
        // after the pass were reached by no sample.
        for (int i = 0; i < dgrid.Length; i++) dgrid[i] = 1e12f;
        // Each sample updates only a square of rc cells on every side of it. Example: farRange =
        // 100 gives rc = ceil(120 / 2) = 60 cells, which is 120 m.
        int rc = Mathf.CeilToInt((farRange + 20f) / Cell);
        int npos = pos.Count; float[] px = new float[npos], pz = new float[npos]; int[] pci = new int[npos], pcj = new int[npos];
        // rows[j] lists the samples whose square covers row j. This lets the parallel pass hand
        // each row to a single task, so no two tasks write the same cell and no locking is needed.
        List<int>[] rows = new List<int>[gh];
        for (int k = 0; k < npos; k++)
        {
            px[k] = pos[k].x; pz[k] = pos[k].z;
            pci[k] = Mathf.FloorToInt((px[k] - gx0) / Cell); pcj[k] = Mathf.FloorToInt((pz[k] - gz0) / Cell);
            for (int j = Mathf.Max(0, pcj[k] - rc); j <= Mathf.Min(gh - 1, pcj[k] + rc); j++)
            {
                List<int> l = rows[j]; if (l == null) rows[j] = l = new List<int>(); l.Add(k);
            }
        }
        float[] ssA = ss.ToArray();
        // These locals are captured by the lambdas, so the parallel loops read no instance fields.
        float[] gDist = dgrid, gSs = sgrid; int gW = gw; float gX0 = gx0, gZ0 = gz0, gC = Cell;
        System.Threading.Tasks.Parallel.For(0, gh, j =>
        {
            List<int> lst = rows[j]; if (lst == null) return;
            // Distances are measured from cell centres, which is why the half-cell offset is
            // added.
            float gz = gZ0 + (j + 0.5f) * gC;
            for (int t = 0; t < lst.Count; t++)
            {
                int k = lst[t]; float dz = gz - pz[k];
                int i1 = Mathf.Min(gW - 1, pci[k] + rc), i0 = Mathf.Max(0, pci[k] - rc);
                for (int i = i0; i <= i1; i++)
                {
                    float dx = gX0 + (i + 0.5f) * gC - px[k];
                    float d2 = dx * dx + dz * dz;
                    int gi = j * gW + i;
                    // Keeps the nearest sample: its squared distance, its route position and its
                    // index, which the side pass needs.
                    if (d2 < gDist[gi]) { gDist[gi] = d2; gSs[gi] = ssA[k]; cs[gi] = k; }
                }
            }
        });
        sbyte[] sideg = sidegrid = new sbyte[gw * gh];
        System.Threading.Tasks.Parallel.For(0, gh, j =>
        {
            for (int i = 0; i < gW; i++)
            {
                int gi = j * gW + i;
                // Cells that no sample reached get side 1 and distance 999, which Road treats as
                // off-road.
                if (gDist[gi] > 1e11f) { sideg[gi] = 1; gDist[gi] = 999f; continue; }
                int k = cs[gi];
                // The tangent runs from the previous sample to the next one, with indices wrapping
                // at the ends. The first and last samples therefore use each other as neighbours.
                int k1 = (k + 1) % npos, k0 = (k - 1 + npos) % npos;
                float tx = px[k1] - px[k0], tz = pz[k1] - pz[k0];
                float wxp = gX0 + (i + 0.5f) * gC - px[k], wzp = gZ0 + (j + 0.5f) * gC - pz[k];
                // The sign of the 2D cross product of the tangent and the offset from the nearest
                // sample decides the side. A cell lying exactly on the line gets 1.
                sideg[gi] = (tx * wzp - tz * wxp) >= 0f ? (sbyte)1 : (sbyte)-1;
                // The square root is taken only now, after every comparison has been done on
                // squared values.
                gDist[gi] = Mathf.Sqrt(gDist[gi]);
            }
        });
    }

    // Højde, topfarve og pynt (græs/blomst) for én jordsøjle
    void Column(float wx, float wz, float vs, int lod, out int H, out Color32 top, out int deco, out Color32 flo)
    {
        colVs = vs;
        float th = TerH(wx, wz);
        // Height in whole voxels is the terrain height minus 0.06, divided by vs and floored.
        // Example: th = 3.5 and vs = 0.5 give H = 6.
        H = Mathf.FloorToInt((th - 0.06f) / vs);
        float dist, sAlong;
        if (!Road(wx, wz, out dist, out sAlong)) { dist = 999f; sAlong = 0f; }
        int ix = Mathf.FloorToInt(wx / vs), iz = Mathf.FloorToInt(wz / vs);
        // Five per-voxel hashes keyed by integer voxel coordinates. h1 jitters the zone, h2 and h4
        // blend colours, h3 thins the grass, and h5 picks flowers and shading.
        float h1 = Hash(ix, iz, 1), h2 = Hash(ix, iz, 2), h3 = Hash(ix, iz, 3), h4 = Hash(ix, iz, 4), h5 = Hash(ix, iz, 5);
        // Route fraction plus up to ±0.025 of hash jitter and ±0.03 of noise, wrapped into [0, 1),
        // which makes zone borders ragged. The Min below caps the zone at 2. Example: sAlong = 0.4
        // L with no jitter gives zone 1.
        float frac = Mathf.Repeat(sAlong / L + (h1 - 0.5f) * 0.05f
            + (Mathf.PerlinNoise(wx * 0.01f + 50f, wz * 0.01f + 50f) - 0.5f) * 0.06f, 1f);
        int zone = Mathf.Min(2, (int)(frac * 3f));
        float noise = Mathf.PerlinNoise(wx * 0.06f + 17f, wz * 0.06f + 31f);
        float field = Mathf.PerlinNoise(wx * 0.018f + 200f, wz * 0.018f + 90f);
        deco = 0;
        flo = new Color32(255, 255, 255, 255);
        Color col;
        bool grass = true;

        // Base grass colour for each zone. Any later case may replace it.
        if (zone == 0)
        {
            if (noise < 0.45f) col = new Color(0.3f, 0.5f, 0.2f);
            else if (noise < 0.75f) col = new Color(0.38f, 0.52f, 0.2f);
            else col = new Color(0.5f, 0.5f, 0.22f);
        }
        else if (zone == 1)
        {
            if (field > 0.62f) col = new Color(0.86f, 0.74f, 0.18f);
            else if (field < 0.28f) col = new Color(0.72f, 0.64f, 0.3f);
            else if (h2 < 0.5f) col = new Color(0.32f, 0.58f, 0.2f);
            else col = new Color(0.38f, 0.62f, 0.22f);
        }
        else if (noise > 0.62f) col = new Color(0.56f, 0.54f, 0.28f);
        else if (noise < 0.3f) col = new Color(0.4f, 0.54f, 0.24f);
        else col = new Color(0.48f, 0.52f, 0.26f);

        // walkEdge is the road half-width plus 2.95 m. Example: a roadWidth of 8 gives 6.95 m,
        // which is the pavement's outer edge in the urban branch.
        float walkEdge = halfW + 0.35f + 2.6f;
        // 255 means no fortov value. Other values occur only in land mode on the Kbh course.
        int fortov = land && course.Kbh ? KbhFortov.Cell(wx, wz) : 255;
        int plads = 0;
        float vejH = 0f;
        int indre = course.Kbh && IndreBy.Sandbox ? IndreByVej.Cell(wx, wz, out vejH) : 0;
        // indre 255 is full road. Values from 1 to 254 blend the height from the terrain toward
        // vejH + 0.1 by indre / 254, so indre 127 lands about halfway.
        if (indre > 0 && indre < 255)
        {
            float blended = Mathf.Lerp(th, vejH + 0.1f, indre / 254f);
            H = Mathf.FloorToInt((blended - 0.06f) / vs);
        }

        // From here on, the first matching surface case wins. Moving a branch changes which
        // surface shows wherever cases overlap.
        if (indre == 255)
        {
            col = Color.Lerp(new Color(0.6f, 0.58f, 0.54f), new Color(0.66f, 0.64f, 0.6f), h2);
            grass = false;
            // Road columns take their height from vejH - 0.3 instead of the terrain.
            H = Mathf.FloorToInt((vejH - 0.3f) / vs);
        }
        else if (land && course.Kbh && (TgBane.InBed(wx, wz) || NeBane.InBed(wx, wz)) && !course.LandArmPaved(wx, wz))
        {
            col = Color.Lerp(new Color(0.45f, 0.43f, 0.4f), new Color(0.5f, 0.48f, 0.45f), h2);
            grass = false;
        }
        else if (land && course.Kbh && fortov != 0 && fortov != 4
            && (course.LandArmPaved(wx, wz) || course.LandJunctionPaved(wx, wz))
            && (dist > 900f || dist > course.PavedExtent(sAlong, SideAt(wx, wz)) + 0.3f))
        {
            col = new Color(0.46f, 0.44f, 0.4f);
            grass = false;
            // The H reductions in this chain apply only at lod 0, and each one sinks the column
            // one or two voxels.
            if (lod == 0 && (course.LandJunctionPaved(wx, wz) || course.LandArmPavedStrict(wx, wz))) H -= 1;
        }
        else if (land && course.Kbh && fortov != 1 && fortov != 2 && (plads = Raadhus7Plads(wx, wz)) != 0)
        {
            // Builds a checkerboard of 4 m squares by shifting the floored coordinates right by 2
            // and summing them. Odd squares are darkened to 0.93.
            float chk = (((Mathf.FloorToInt(wx) >> 2) + (Mathf.FloorToInt(wz) >> 2)) & 1) == 0 ? 1f : 0.93f;
            col = plads == 3 ? new Color(0.92f, 0.92f, 0.88f)
                : plads == 2 ? new Color(0.44f, 0.44f, 0.46f)
                : new Color(0.64f * chk, 0.58f * chk, 0.54f * chk);
            grass = false;
        }
        else if (fortov == 1 || fortov == 2 || fortov == 6)
        {
            col = Color.Lerp(new Color(0.6f, 0.58f, 0.54f), new Color(0.66f, 0.64f, 0.6f), h2);
            grass = false;
            if (lod == 0 && fortov == 1) H -= 2;
            else if (lod == 0 && fortov == 6) H -= 1;
        }
        else if (fortov == 4)
        {
            // fortov 4 only lowers the column. It keeps the grass colour and can still be
            // decorated.
            if (lod == 0) H -= 2;
        }
        else if (fortov == 3)
        {
            col = new Color(0.46f, 0.44f, 0.4f);
            grass = false;
            if (lod == 0) H -= 1;
        }
        else if (fortov == 5 && land && course.Kbh)
        {
            col = new Color(0.46f, 0.44f, 0.4f);
            grass = false;
            if (lod == 0) H -= 1;
        }
        else if (land && course.Kbh && fortov == 255 && dist > 60f && course.LandArmPaved(wx, wz, 5.5f)
            && (!course.HvBygade(wx, wz) || course.HvWalkCell(wx, wz)))
        {
            col = Color.Lerp(new Color(0.6f, 0.58f, 0.54f), new Color(0.66f, 0.64f, 0.6f), h2);
            grass = false;
            if (lod == 0 && course.ValbyUrban(wx, wz) && course.LandArmPaved(wx, wz, 2.7f)) H -= 2;
            else if (lod == 0 && course.HvLowerCell(wx, wz)) H -= 2;
        }
        else if (land && !course.Kbh)
        {
            // LandColumn may change the height, the colour and the grass flag through its ref
            // parameters.
            LandColumn(wx, wz, dist, sAlong, lod, h2, h4, ref H, ref col, ref grass);
            // Crop codes start at 3 (2 + landCrop), above grass 1 and flower 2. About 55% of cells
            // within 24 m get one, unless the grass step below overwrites it.
            if (lod == 0 && landCrop > 0 && dist < 24f && h3 < 0.55f) deco = 2 + landCrop;
        }
        else if (urban && !hvid || course.Kbh)
        {
            // PavedExtent is asked only for cells that have a route distance. All other cells use
            // 0.
            float paved = dist < 900f ? course.PavedExtent(sAlong, SideAt(wx, wz)) : 0f;
            bool lot = wx > 318f && wx < 362f && wz > -46f && wz < -27f;
            bool inZone = course.FbgInZone(wx, wz);
            // This parses as (!inZone && dist < paved + 0.3) || FbgExtraPaved, so extra paved
            // areas apply inside the zone too.
            if (!inZone && dist < paved + 0.3f || course.FbgExtraPaved(wx, wz))
            {
                col = new Color(0.62f, 0.6f, 0.56f);
                grass = false;
                if (lod == 0) H -= 1;
            }
            else
            {
                col = Color.Lerp(new Color(0.3f, 0.52f, 0.2f), new Color(0.4f, 0.62f, 0.24f), noise);
                // A strip up to 1.5 m past the paved edge keeps its colour but gets no grass at
                // lod 0.
                if (lod == 0 && !inZone && dist < paved + 1.5f) grass = false;
                // The ifs below do not exclude each other, so the last matching area decides the
                // colour.
                if (lot)
                {
                    col = Color.Lerp(new Color(0.46f, 0.45f, 0.43f), new Color(0.6f, 0.58f, 0.55f), h2 * 0.7f + h4 * 0.3f);
                    grass = false;
                }
                if (InKirkeP(wx, wz))
                {
                    // Draws 0.5 m white stripes every 2.5 m along x, only where wz < -66.5.
                    col = Mathf.Repeat(wx - 417f, 2.5f) < 0.5f && wz < -66.5f ? new Color(0.9f, 0.9f, 0.88f) : new Color(0.4f, 0.4f, 0.42f);
                    grass = false;
                    if (lod == 0) H -= 1;
                }
                if (course.Kbh && InDamhus(wx, wz))
                {
                    col = Color.Lerp(new Color(0.3f, 0.42f, 0.5f), new Color(0.36f, 0.5f, 0.58f), h2);
                    grass = false;
                    if (lod == 0) H -= 2;
                }
                if (InKirkegaard(wx, wz))
                {
                    if (KgSti(wx, wz)) col = Color.Lerp(new Color(0.72f, 0.67f, 0.55f), new Color(0.78f, 0.73f, 0.6f), h2);
                    else col = Color.Lerp(new Color(0.27f, 0.48f, 0.19f), new Color(0.33f, 0.55f, 0.22f), h2);
                    grass = false;
                }
                if (InZooP(wx, wz))
                {
                    bool stripe = false;
                    float zd, zs;
                    // Stripes repeat every 2.5 m of route position and appear only within 5 m of
                    // either outline.
                    if (Road(wx, wz, out zd, out zs) && Mathf.Repeat(zs, 2.5f) < 0.5f)
                        stripe = PolyDist(ZooP1, wx, wz) < 5f || PolyDist(ZooP2, wx, wz) < 5f;
                    col = stripe ? new Color(0.9f, 0.9f, 0.88f) : new Color(0.4f, 0.4f, 0.42f);
                    grass = false;
                    if (lod == 0) H -= 1;
                }
                if (InRaadhusplads(wx, wz))
                {
                    col = Mathf.Repeat(wx + wz, 8.5f) < 0.5f || Mathf.Repeat(wx - wz, 8.5f) < 0.5f
                        ? new Color(0.72f, 0.71f, 0.68f)
                        : Color.Lerp(new Color(0.55f, 0.55f, 0.54f), new Color(0.6f, 0.6f, 0.58f), h2);
                    grass = false;
                }
                int surf = SmSurface(wx, wz);
                if (surf == 1)
                {
                    col = Color.Lerp(new Color(0.76f, 0.7f, 0.56f), new Color(0.82f, 0.76f, 0.62f), h2);
                    grass = false;
                }
                else if (surf == 2)
                {
                    col = new Color(0.8f, 0.79f, 0.75f);
                    grass = false;
                }
            }
        }
        else if (urban)
        {
            grass = false;
            // A positive sFin means the finish parameters were set. Cells within 7.6 of a stub
            // become pavement, and cells within 3.8 become asphalt.
            if (sFin > 0f && (InStub(wx, wz, cS, dS, 7.6f) || InStub(wx, wz, cN, dN, 7.6f)))
            {
                col = InStub(wx, wz, cS, dS, 3.8f) || InStub(wx, wz, cN, dN, 3.8f) ? new Color(0.2f, 0.2f, 0.22f) : new Color(0.62f, 0.6f, 0.56f);
                if (lod == 0) H -= 1;
            }
            else if (dist < walkEdge)
            {
                // Asphalt reaches up to halfW - 0.2 m from the route, and pavement continues from
                // there to walkEdge.
                col = dist < halfW - 0.2f ? new Color(0.2f, 0.2f, 0.22f) : new Color(0.62f, 0.6f, 0.56f);
                if (lod == 0) H -= 1;
            }
            else
            {
                grass = true;
                if (field > 0.72f && dist > 10f) col = new Color(0.52f, 0.5f, 0.46f);
                else col = Color.Lerp(new Color(0.3f, 0.52f, 0.2f), new Color(0.4f, 0.62f, 0.24f), noise);
                // PlazaColor runs only in a band from 3.5 m to 32 m beyond walkEdge.
                if (dist >= walkEdge + 3.5f && dist < walkEdge + 32f) PlazaColor(wx, sAlong, ix, iz, dist, ref col, ref grass);
                if (sFin > 0f && CrossRoad(wx, wz, dist, walkEdge, ref col)) grass = false;
            }
        }
        else if (dist < halfW - 0.2f)
        {
            // For the plain route, only the road itself is recoloured. Everything else keeps its
            // zone colour and grass.
            col = new Color(0.2f, 0.2f, 0.22f);
            grass = false;
        }

        // Decoration happens only at lod 0, between the road edge (walkEdge in hvid mode) and
        // grassRange.
        if (lod == 0 && grass)
        {
            if (dist > (hvid ? walkEdge + 0.2f : halfW + 0.2f) && dist < grassRange)
            {
                // Zone 2 outside urban mode gets 60% of the normal grass density.
                if (h3 < grassDensity * (zone == 2 && !urban ? 0.6f : 1f))
                {
                    deco = 1;
                    // About one grass cell in ten becomes a flower. A further hash gives roughly
                    // 40% red, 30% yellow and 30% white.
                    if (h5 < 0.1f)
                    {
                        deco = 2;
                        float fh = Hash(ix, iz, 6);
                        flo = fh < 0.4f ? new Color32(235, 50, 50, 255)
                            : fh < 0.7f ? new Color32(250, 230, 50, 255)
                            : new Color32(245, 245, 245, 255);
                    }
                }
            }
        }
        // Brightness varies per voxel from 0.95 to 1.05 by h5 and is clamped at 255 per channel.
        // Flower cells always sit near the dark end, because h5 < 0.1 there.
        float shade = 0.95f + 0.1f * h5;
        top = new Color32((byte)Mathf.Min(255f, col.r * shade * 255f), (byte)Mathf.Min(255f, col.g * shade * 255f),
            (byte)Mathf.Min(255f, col.b * shade * 255f), 255);
    }

    /// <summary>Landbanens overflade (Hedebo): belagt hovedrute, arme og kryds bliver vej i vejfladens
    /// højde; en rabat uden strå langs vejkanten; klippet græs om de placerede modeller; ellers
    /// marker, hver med sin afgrøde (landCrop 1 korn, 2 raps) eller eng i zonens græsfarve.</summary>
    void LandColumn(float wx, float wz, float dist, float sAlong, int lod, float h2, float h4, ref int H, ref Color col, ref bool grass)
    {
        landCrop = 0;
        // Hovedrutens belægning findes kun for celler med en ruteafstand
        float paved = dist < 900f ? course.PavedExtent(sAlong, SideAt(wx, wz)) : -9f;
        if (dist < paved || course.LandArmPaved(wx, wz) || course.LandJunctionPaved(wx, wz))
        {
            col = Color.Lerp(new Color(0.2f, 0.2f, 0.22f), new Color(0.26f, 0.26f, 0.27f), h2);
            grass = false;
            // Vejen er selve jorden: søjlens top følger vejfladen (som terrænet: 0,06 under, nedrundet),
            // så terrænet hverken stikker op gennem vejen eller ligger under rytteren
            H = Mathf.FloorToInt((course.RoadSurfaceY(wx, wz) - 0.06f) / colVs);
            return;
        }
        // Rabatten: 1,5 m langs vejkanten uden strå og afgrøder
        if (dist < paved + 1.5f || course.LandArmPaved(wx, wz, 1.5f))
        {
            grass = false;
            return;
        }
        if (ModelGrass(wx, wz))
        {
            col = Color.Lerp(new Color(0.3f, 0.52f, 0.2f), new Color(0.4f, 0.62f, 0.24f), h4);
            return;
        }
        // Marker på 140 x 110 m; hashen vælger eng (beholder farven), korn eller raps
        float f = Hash(Mathf.FloorToInt(wx / 140f), Mathf.FloorToInt(wz / 110f), 12);
        if (f < 0.45f) return;
        landCrop = f < 0.8f ? 1 : 2;
        col = landCrop == 1 ? Color.Lerp(new Color(0.72f, 0.64f, 0.3f), new Color(0.8f, 0.7f, 0.34f), h2)
            : Color.Lerp(new Color(0.3f, 0.46f, 0.14f), new Color(0.36f, 0.52f, 0.16f), h2);
        // uden græsstrå, så græstrinnet i Column ikke overskriver afgrøden
        grass = false;
    }

    /// <summary>
    /// Shifts chunk coordinates into the lodMap window. Anything outside the window returns -1.
    /// </summary>
    int LodAt(int cx, int cz) { int i = cx - ccx0, j = cz - ccz0; return (i < 0 || j < 0 || i >= ccw || j >= cch) ? -1 : lodMap[j * ccw + i]; }
}
