using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Løbende indlæst 3D-verden af små terrænklodser langs cykelstien.
/// </summary>
public partial class VoxelWorld : MonoBehaviour
{
    [Header("Klodser")]
    public float voxelSize = 0.5f;          // fine klodser (inderst)
    public float coarseVoxelSize = 2f;      // grove klodser (længst ude)
    [Tooltip("Inden for så mange meter fra vejen bruges de fine klodser.")]
    public float fineRange = 45f;
    [Tooltip("Længere væk end dette vises ingen jord (skjules af tåge).")]
    public float farRange = 240f;

    [Header("Detaljer")]
    [Range(0f, 1f)] public float grassDensity = 0.45f;     // græsstrå på græsklodserne
    [Tooltip("Græsstrå vises kun inden for så mange meter fra vejen.")]
    public float grassRange = 30f;
    public int treeCount = 1600;
    public float treeMaxOffset = 120f;                     // træer/skov længst ude fra vejen

    [Header("Lys, tåge og himmel")]
    public float sunElevation = 32f;
    public float sunAzimuth = -40f;
    public Color sunColor = new Color(1f, 0.90f, 0.74f);
    public float sunIntensity = 1.15f;
    public float shadowDistance = 100f;
    public float fogStart = 120f;
    public float fogEnd = 310f;
    public Color fogColor = new Color(0.72f, 0.82f, 0.93f);
    public bool proceduralSky = true;
    public bool clouds = true;
    public float cloudHeight = 130f;
    public float cloudSpeed = 0.8f;
    public bool postFx = true;

    float colVs = 0.5f;

    readonly HashSet<long> houseOcc = new HashSet<long>();
    readonly List<Vector4> r7Rects = new List<Vector4>();
    readonly List<Vector2> r7Dir = new List<Vector2>();

    [Header("Løbende indlæsning (10'eren / Hedebo)")]
    public float streamBuild = 410f;        // m: klodsflader inden for denne afstand af cyklisten bygges
    public float streamDrop = 550f;         // m: længere væk end dette fjernes de igen (hysterese)
    public float streamBudgetMs = 5f;       // loftet pr. billede i "Kør"
    public float warmBudgetMs = 40f;
    public float warmRideBudgetMs = 15f;
    float warmT0 = -1f;
    // 64 m-objektcelle: træer (forskud i LV.T), hække (indeks i hedgeOff), huse (indeks i LM.Place);
    // live/own er det byggede, step: 0 træer, 1..blds.Count huse, -1 færdig
    class ObjCellData
    {
        public int cx, cz;
        public readonly List<int> trees = new List<int>(), hedges = new List<int>(), blds = new List<int>();
        public List<GameObject> live;
        public List<Mesh> own;
        public int step;
    }
    // Et job i køen: et jord-stykke (chunk >= 0) eller en objektcelle, d = afstand til kameraet
    struct Job { public float d; public int chunk; public ObjCellData cell; }
    readonly List<int> liveChunks = new List<int>();
    readonly Dictionary<long, ObjCellData> objCells = new Dictionary<long, ObjCellData>();
    readonly List<ObjCellData> liveCells = new List<ObjCellData>();
    readonly List<Job> jobs = new List<Job>();
    Vector3 lastScan = new Vector3(1e9f, 0f, 1e9f);

    // Hække pr. område: trinvise, græsgrønne klodser der følger terrænet.
    // Ét trin langs hækken: midte c, retning u, længde len
    struct HedgeStep { public Vector3 c, u; public float len; public bool newRun, skip, outside; }
    readonly List<HedgeStep> hcs = new List<HedgeStep>();
    /// <summary>
    /// Reads hedge data from LV.H at hedgeOff; every mesh goes into cell.own and every spawned
    /// object into cell.live.
    /// </summary>
    void BuildHedgeCell(ObjCellData cell)
    {
        // Cleared first so geometry left in the shared lists does not end up in the first hedge
        // mesh.
        V.Clear(); Cc.Clear(); I.Clear();
        Color[] pal = { new Color(0.20f, 0.40f, 0.12f), new Color(0.24f, 0.46f, 0.14f),
                        new Color(0.17f, 0.35f, 0.11f), new Color(0.27f, 0.48f, 0.16f),
                        new Color(0.22f, 0.43f, 0.15f) };
        var H = LV.H;
        int parts = 0;
        // Does nothing on empty lists, so the final call never makes an empty mesh.
        System.Action flush = () =>
        {
            if (V.Count == 0) return;
            Mesh mesh = MakeMesh("Haek"); cell.own.Add(mesh);
            cell.live.Add(Spawn(mesh, Vector3.zero, Quaternion.identity, treeParent, "Haek", true));
            parts++;
            V.Clear(); Cc.Clear(); I.Clear();
        };
        // topP holds the block tops of the current step and topL those of the previous step; 16
        // matches the upper clamp of n.
        var topP = new float[16];
        var topL = new float[16];
        foreach (int h in cell.hedges)
        {
            // Hækdata: antal punkter, højde, derefter punkternes x/z.
            int o = hedgeOff[h]; int np = (int)H[o]; float ht = H[o + 1]; o += 2;
            // Hedges taller than 2.5 get wider steps, a stronger wobble and a rounder top.
            bool wide = ht > 2.5f;
            float step = wide ? 1.1f : 0.5f;
            float reach = hedgeNear[h] ? 0.25f : 0.5f;
            // Bredden deles i et helt antal klodser.
            int n = Mathf.Clamp(Mathf.RoundToInt(2f * step / reach), 2, 16);
            step = n * reach * 0.5f;
            hcs.Clear();
            Vector3 prevU = Vector3.zero; bool hadPrev = false;
            for (int i = 0; i < np - 1; i++)   // trinlinjerne langs hvert linjestykke
            {
                Vector3 a = new Vector3(H[o + 2 * i], 0f, H[o + 2 * i + 1]);
                Vector3 b = new Vector3(H[o + 2 * i + 2], 0f, H[o + 2 * i + 3]);
                float len = Vector3.Distance(a, b);
                // Near-zero segments are skipped before the division and leave prevU unchanged.
                if (len < 0.05f) continue;
                Vector3 u = (b - a) / len;
                // A dot product below 0.9 means a turn of more than about 26 degrees; the new run
                // gets its own front cap instead of joining the previous tops.
                bool bend = hadPrev && Vector3.Dot(u, prevU) < 0.9f;   // hækken drejer: ny række
                prevU = u; hadPrev = true;
                // Example: len 2.3 with reach 0.5 gives sn = 5 steps of 0.46 each.
                int sn = Mathf.Max(1, Mathf.RoundToInt(len / reach));
                float ss = len / sn;
                for (int k = 0; k < sn; k++)
                {
                    Vector3 c = a + u * ((k + 0.5f) * ss);
                    bool skip = course.LandArmPaved(c.x, c.z, 0.3f) || course.LandJunctionPaved(c.x, c.z)
                        || course.InTunnel(c.x, c.z, out _) || course.InPondBank(c.x, c.z);
                    // Only steps whose centre lies in this cell are built here.
                    bool outside = Mathf.FloorToInt(c.x / ObjCell) != cell.cx
                        || Mathf.FloorToInt(c.z / ObjCell) != cell.cz;
                    hcs.Add(new HedgeStep { c = c, u = u, len = ss, newRun = bend && k == 0, skip = skip, outside = outside });
                }
            }
            bool first = true;
            for (int si = 0; si < hcs.Count; si++)
            {
                HedgeStep st = hcs[si];
                if (st.newRun) first = true;
                // Any gap resets first, so the next built step closes its front face down to the
                // bottom.
                if (st.skip || st.outside) { first = true; continue; }
                Vector3 c = st.c, u = st.u;
                Vector3 p = new Vector3(-u.z, 0f, u.x);
                float terY = GroundAt(c.x, c.z);
                // The bottom sits 0.4 below the ground so blocks reach into the terrain on slopes.
                float btm = terY - 0.4f;
                float wob = (Mathf.PerlinNoise(c.x * 0.23f + 11f, c.z * 0.23f + 5f) - 0.5f)
                            * (wide ? 1.6f : 0.45f);
                for (int i = 0; i < n; i++)
                {
                    float off = (i + 0.5f) * reach - step;        // hækkens klodser midt i trinet
                    // t is near 0 at the middle column and near 1 at the outer ones; the parabola
                    // in tB lowers the edges.
                    float t = Mathf.Abs(off) / step;
                    Vector3 sp = c + p * off;
                    int qx = Mathf.FloorToInt(sp.x / reach), qz = Mathf.FloorToInt(sp.z / reach);
                    float tB = terY + ht + wob - (wide ? 0.9f : 0.35f) * t * t + (Hash(qx, qz, 31) - 0.5f) * reach * 1.6f;
                    // The top is snapped to whole blocks above the ground and kept at least one
                    // block above btm. Example: terY 10, tB 11.3, reach 0.5 gives 10 +
                    // round(2.6)*0.5 = 11.5.
                    topP[i] = Mathf.Max(btm + reach, terY + Mathf.Round((tB - terY) / reach) * reach);
                }
                Vector3 U = u * (st.len * 0.5f), P = p * (reach * 0.5f);
                // The step closes its back face when the next step is missing, skipped, outside or
                // starts a new run.
                bool last = si == hcs.Count - 1 || hcs[si + 1].skip || hcs[si + 1].newRun
                    || hcs[si + 1].outside;
                for (int i = 0; i < n; i++)
                {
                    Vector3 cc = c + p * ((i + 0.5f) * reach - step);
                    int qx = Mathf.FloorToInt(cc.x / reach), qz = Mathf.FloorToInt(cc.z / reach);
                    // Colour and brightness come from the block's grid cell, so they stay the same
                    // between rebuilds; the modulo wraps an index equal to the palette length back
                    // to 0.
                    Color bc = pal[(int)(Hash(qx, qz, 17) * pal.Length) % pal.Length];
                    float br = 0.88f + 0.24f * Hash(qx, qz, 5);
                    Color32 top = Col(bc.r, bc.g, bc.b, br * 0.92f);
                    Color32 sun = Col(bc.r, bc.g, bc.b, br * 1.12f);
                    float tp = topP[i];
                    Vector3 a0 = cc - P - U, a1 = cc - P + U, a2 = cc + P + U, a3 = cc + P - U;
                    Vector3 up = Vector3.up * tp;
                    QN(a0 + up, a3 + up, a2 + up, a1 + up, Vector3.up, sun);
                    // A side face is drawn only where this column stands above its neighbour, from
                    // the neighbour's top, or from btm at the outer edge.
                    float lP = i == 0 ? btm : Mathf.Max(btm, topP[i - 1]);
                    if (tp > lP) QN(a0 + Vector3.up * lP, a1 + Vector3.up * lP, a1 + up, a0 + up, -p, top);
                    float rp = i == n - 1 ? btm : Mathf.Max(btm, topP[i + 1]);
                    if (tp > rp) QN(a3 + Vector3.up * rp, a3 + up, a2 + up, a2 + Vector3.up * rp, p, top);

                    // Against the previous step only the part above its tops is drawn; when first
                    // is set, the face goes down to btm.
                    float fp = first ? btm : Mathf.Max(btm, topL[i]);
                    if (tp > fp) QN(a0 + Vector3.up * fp, a0 + up, a3 + up, a3 + Vector3.up * fp, -u, top);
                    // Where the previous step was taller, its back face above this top is drawn
                    // here.
                    if (!first && topL[i] > tp) QN(a0 + up, a3 + up, a3 + Vector3.up * topL[i], a0 + Vector3.up * topL[i], u, top);
                    if (last) QN(a1 + Vector3.up * btm, a2 + Vector3.up * btm, a2 + up, a1 + up, u, top);
                }
                // These tops become the previous tops for the next step, even after a flush.
                for (int i = 0; i < n; i++) topL[i] = topP[i];
                first = false;
                // Splitting at 60000 vertices keeps each piece under 65535, the limit of Unity's
                // default 16-bit index buffer.
                if (V.Count > 60000) flush();
            }
        }
        // Emits whatever is left after the last hedge.
        flush();
    }
}
