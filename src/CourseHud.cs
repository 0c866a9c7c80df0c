/*
 * Draws a rider's heads-up panel each OnGUI call: a minimap that turns with the rider, an
 * elevation profile and status text. On the first usable call it samples the whole course once
 * into a large static map texture and a whole-route profile, and scales both to a planned route
 * when the follower supplies one. Every frame it locates the rider and decides whether the rider
 * is off the plan. It rebuilds a short look-ahead profile only when that profile's key changes,
 * smooths the heading, and draws the map by sampling a rotated window of the static texture
 * through GL. The textures, the material and the map bounds are shared state between these steps,
 * and OnDestroy releases them.
 */
using System.Globalization;
using UnityEngine;

public class CourseHud : MonoBehaviour
{
    [Tooltip("Afstand til skærmkanten (pixels).")]
    public float margin = 16f;
    /// <summary>
    /// Bottom edge of the whole panel in GUI screen pixels, rewritten on every OnGUI pass; being
    /// static, it is one value shared by all instances.
    /// </summary>
    public static float PanelBottom;
    public CourseBuilder course;
    public CourseFollower follower;

    const int MapPx = 256;
    const int TexPx = 2048;          // oversampled, så roteringen er skarp

    // ---------- baggrundsbilledet ----------
    const float ViewSpan = 1500f;    // den bredde kortet højst viser
    const float WinAhead = 5000f;    // næste 5 km i højdeprofilet
    const float WinBack = 250f;      // normalt højdeprofil: lidt vej bagud
    // Bagvægt på retningen: øjeblikkets bevægelse *blandes ind* i den førte retning,
    // så en slingrebevægelse aldrig kan vende kortet om — og når det nu er blandet, skal
    // værdien bruges og udglattes over tid, ellers uddør bevægelsesretningen i samme sekund
    // den blandes ind, og kortet står stille igen
    Vector3 lastPos;
    /// <summary>
    /// False until one frame has stored lastPos, so the first frame blends no movement into the
    /// direction.
    /// </summary>
    bool haveLast;
    /// <summary>
    /// Smoothed map rotation in degrees; while it is NaN, the first valid direction is taken as is
    /// instead of being eased toward.
    /// </summary>
    float heading = float.NaN;

    // højdeprofilet i miniature
    const int ProfW = 256, ProfH = 80;
    Texture2D mapTex, profileTex, dotTex, aheadTex;
    int aheadKey = int.MinValue;     // det stykke foran som højdeprofilet er bygget for

    // det viste stykke foran rytteren og dets højdeskala
    Vector3[] ahead;
    float[] aheadAcc;
    float aheadLen;
    float aheadMin, aheadMax;
    /// <summary>
    /// Previous frame's off-route decision, reused when PathIndex is 2 so that state keeps the last
    /// answer.
    /// </summary>
    bool lastOff;

    // den planlagte rute
    Vector3[] plan;
    float[] planAcc;
    /// <summary>
    /// Horizontal plan length in metres, overwritten from planAcc after PlanRoute returns so it
    /// matches the cumulative table exactly.
    /// </summary>
    float planLen;

    /// <summary>
    /// Set after BuildTextures so the heavy sampling runs once, on the first OnGUI that has a
    /// course and a follower.
    /// </summary>
    bool built;

    /// <summary>
    /// World extent of everything drawn on the map; ToMap subtracts minX and minZ so this extent
    /// starts at the padded texture corner.
    /// </summary>
    float minX, maxX, minZ, maxZ;
    float minH = float.MaxValue, maxH = float.MinValue;
    float mapScale, mapOffX, mapOffY;          // meter -> tekstur-pixel
    const int MapPad = 14;                     // ramme-afstand ned til kortet
    const float ProfileMin = -50f, ProfileMax = 50f;   // fast lodret skala for en HEL tur
    float profMin = ProfileMin, profMax = ProfileMax;  // ...en plan tilpasses til den endelige højde
    GUIStyle label, vejStyle;

    /// <summary>
    /// Samples the course at 801 evenly spaced distances for positions, grades and extent. With a
    /// plan, the plan becomes the coloured line and the full course turns grey. The extent is then
    /// widened by the land arms before the map scale is fixed. Then it rasterises the map into one
    /// 2048 px texture, renders the whole-route profile and builds the soft dot used for every
    /// marker.
    /// </summary>
    void BuildTextures()
    {
        // højdeprofil af hele ruten, og samtidig dens udbredelse til det faste målestokskort
        float len = course.TotalLength;
        const int N = 800;
        Vector3[] pts = new Vector3[N + 1];
        float[] grades = new float[N + 1];
        minX = minZ = minH = float.MaxValue;
        maxX = maxZ = maxH = float.MinValue;
        // Both ends are included: on a 12 km course, i = 400 reads the point at 6000 m.
        for (int i = 0; i <= N; i++)
        {
            float d = len * i / N;
            pts[i] = course.GetPosition(d);
            grades[i] = course.GetGradePercent(d);
            minX = Mathf.Min(minX, pts[i].x); maxX = Mathf.Max(maxX, pts[i].x);
            minZ = Mathf.Min(minZ, pts[i].z); maxZ = Mathf.Max(maxZ, pts[i].z);
            minH = Mathf.Min(minH, pts[i].y); maxH = Mathf.Max(maxH, pts[i].y);
        }

        // Findes en planlagt rute, tegnes den i farver og højdeprofilet udbredes til planen alene;
        // resten af ruten tegnes gråt
        var zones = new System.Collections.Generic.List<Vector3[]>();
        if (follower.PlanRoute(out plan, out planLen))
        {
            // planAcc[k] is the horizontal distance along the plan to point k, with y zeroed so
            // climbs do not lengthen it; planAcc[0] stays 0.
            planAcc = new float[plan.Length];
            for (int k = 1; k < plan.Length; k++)
            {
                Vector3 dd = plan[k] - plan[k - 1]; dd.y = 0f;
                planAcc[k] = planAcc[k - 1] + dd.magnitude;
            }
            planLen = planAcc[plan.Length - 1];
            var planGrades = new float[plan.Length];
            for (int k = 0; k < plan.Length; k++)
            {
                // Grade is rise over horizontal run across up to four points on each side, clipped
                // at the ends: a 6 m rise over 120 m gives 5 percent. Runs of 1 m or less give 0
                // to avoid a near-zero divisor.
                int lo = Mathf.Max(0, k - 4), hi = Mathf.Min(plan.Length - 1, k + 4);
                float dd = planAcc[hi] - planAcc[lo];
                planGrades[k] = dd > 1f ? (plan[hi].y - plan[lo].y) / dd * 100f : 0f;
            }
            // The full-course samples join the grey zones before pts is redirected to the plan.
            zones.Add(pts);          // resten af ruten tegnes gråt
            pts = plan; grades = planGrades;
            // Only the height range is reset; x and z keep the full-course extent, so the grey
            // course still fits on the map.
            minH = float.MaxValue; maxH = float.MinValue;
            foreach (Vector3 p in plan)
            {
                minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z);
                minH = Mathf.Min(minH, p.y); maxH = Mathf.Max(maxH, p.y);
            }
            // ±50 m for en hel tur, men bjergene strækker sig: skalaen tilpasses til ruten,
            // så den mindste synlige højdeforskel stadig er mere end nul rækker
            float span = Mathf.Max(40f, maxH - minH + 10f);
            profMin = 0.5f * (minH + maxH) - span * 0.5f;
            profMax = profMin + span;
            Debug.Log("Højdeprofil for den faste rute: " + (planLen / 1000f).ToString("F1") + " km, " +
                      minH.ToString("F0") + "-" + maxH.ToString("F0") + " m");
        }

        // landarmene tegnes også ind i mini-kortet
        foreach (string nm in new[] { "Afst", "AagV", "Hvst", "Lang", "Gmag", "Ostr", "Veks", "Hdld",
                                      "Luft", "GGan", "Abbv", "Flyv", "FlyB", "FlyI", "Rosk", "HvidO", "Valby" })
        {
            // Each named arm found with at least two points is drawn grey and widens the map
            // extent, but leaves the height range untouched.
            if (course.LandArmPath(nm, out Vector3[] arm, out float al) && arm != null && arm.Length > 1)
            {
                zones.Add(arm);
                foreach (Vector3 p in arm)
                {
                    minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                    minZ = Mathf.Min(minZ, p.z); maxZ = Mathf.Max(maxZ, p.z);
                }
            }
        }

        // Fast målestok: tekstur-pixel pr. meter.
        float w = maxX - minX, h = maxZ - minZ;
        // 2048 px minus 14 px padding on each side leaves 2020 px for the longer side.
        const float TargetPx = TexPx - 2f * MapPad;
        // One scale is taken from the longer side, so the map keeps its shape: an 8000 by 5000 m
        // extent gives 0.2525 px per metre. The 1 m floor prevents division by zero for a
        // point-sized extent.
        mapScale = TargetPx / Mathf.Max(Mathf.Max(w, h), 1f);
        // The shorter side is centred; in that example mapOffY = (2020 − 1262.5) / 2 = 378.75 px
        // and mapOffX = 0.
        mapOffX = (TargetPx - w * mapScale) * 0.5f;
        mapOffY = (TargetPx - h * mapScale) * 0.5f;

        // baggrund: grå sideruter og ruten farvet efter stigning, begge med sort konturlinje
        var bgPx = new Color[TexPx * TexPx];
        // Pass 0 stamps wide black discs and pass 1 narrower coloured ones over them, giving every
        // line a dark outline. Within each pass the route follows the grey zones, so it lies on
        // top.
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (Vector3[] zone in zones)
            {
                for (int i = 0; i + 1 < zone.Length; i++)
                {
                    Vector2 a = ToMap(zone[i]), b = ToMap(zone[i + 1]);
                    // The step count is the pixel length plus one, so stamped discs are at most
                    // one pixel apart and the line has no gaps.
                    int steps = Mathf.CeilToInt(Vector2.Distance(a, b)) + 1;
                    Color c = pass == 0 ? new Color(0f, 0f, 0f, 0.7f) : new Color(0.8f, 0.8f, 0.78f);
                    for (int s = 0; s <= steps; s++)
                    {
                        Vector2 p = Vector2.Lerp(a, b, (float)s / steps);
                        Disc(bgPx, TexPx, TexPx, Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), pass == 0 ? 4 : 2, c);
                    }
                }
            }
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                Vector2 a = ToMap(pts[i]), b = ToMap(pts[i + 1]);
                int steps = Mathf.CeilToInt(Vector2.Distance(a, b)) + 1;
                // Each segment takes the colour of the grade at its starting point.
                Color c = pass == 0 ? new Color(0f, 0f, 0f, 0.7f) : GradeColor(grades[i]);
                int r = pass == 0 ? 5 : 3;
                for (int s = 0; s <= steps; s++)
                {
                    Vector2 p = Vector2.Lerp(a, b, (float)s / steps);
                    Disc(bgPx, TexPx, TexPx, Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), r, c);
                }
            }
        }
        // Mipmaps are on because the 2048 px texture is shown shrunk inside the minimap.
        mapTex = new Texture2D(TexPx, TexPx, TextureFormat.RGBA32, true);
        mapTex.SetPixels(bgPx);
        mapTex.wrapMode = TextureWrapMode.Clamp;
        mapTex.filterMode = FilterMode.Bilinear;
        mapTex.Apply();

        // højdeprofil: farvet kurve med mørkere fyld; for en plan udjævnes højderne pr. kolonne først
        var profPx = new Color[ProfW * ProfH];
        float[] coarse = null, cgrade = null;
        // Plan heights are averaged per column because plan points are not evenly spaced over the
        // 256 columns.
        if (plan != null)
        {
            coarse = new float[ProfW];
            cgrade = new float[ProfW];
            // højden i en kolonne er gennemsnittet over kolonnen, ikke i dens startpunkt — en skarp stigning
            // bliver ellers til en kant der står foran dens egen begyndelse
            float cell = planLen / ProfW;
            for (int j = 0; j < ProfW; j++)
            {
                // All points from the one at the column start to the one at its end are averaged;
                // n is at least one because lo never exceeds hi.
                int lo = PlanIndex(j * cell), hi = PlanIndex((j + 1) * cell);
                float sum = 0f; int n = 0;
                for (int k = lo; k <= hi; k++) { sum += pts[k].y; n++; }
                coarse[j] = sum / Mathf.Max(1, n);
            }
            var smooth = new float[ProfW];
            for (int j = 0; j < ProfW; j++)
                smooth[j] = (coarse[Mathf.Max(0, j - 1)] + 2f * coarse[j] + coarse[Mathf.Min(ProfW - 1, j + 1)]) * 0.25f;
            coarse = smooth;
            for (int j = 0; j < ProfW; j++)
            {
                int lo = Mathf.Max(0, j - 1), hi = Mathf.Min(ProfW - 1, j + 1);
                // Central difference over two cells, one cell at the edges: a 4 m change across
                // two 100 m cells gives 2 percent.
                cgrade[j] = hi > lo ? (coarse[hi] - coarse[lo]) / ((hi - lo) * cell) * 100f : 0f;
            }
        }
        for (int x = 0; x < ProfW; x++)
        {
            // Without a plan, each column samples the course directly, with the last column at the
            // full length.
            float d = (plan != null ? planLen : len) * x / (ProfW - 1);
            float h2 = plan != null ? coarse[x] : course.GetPosition(d).y;
            float gr = plan != null ? cgrade[x] : course.GetGradePercent(d);
            // A column is filled from row 0 up to its height row; the top two rows take the full
            // grade colour and the rest a fill darkened to 45 percent.
            int yMax = Mathf.RoundToInt(ProfileY(h2));
            Color c = GradeColor(gr);
            Color fill = new Color(c.r * 0.45f, c.g * 0.45f, c.b * 0.45f, 0.9f);
            for (int y = 0; y <= yMax && y < ProfH; y++)
                profPx[y * ProfW + x] = (y >= yMax - 1) ? c : fill;
        }
        profileTex = new Texture2D(ProfW, ProfH, TextureFormat.RGBA32, false);
        profileTex.SetPixels(profPx);
        profileTex.wrapMode = TextureWrapMode.Clamp;
        profileTex.filterMode = FilterMode.Bilinear;
        profileTex.Apply();

        // blød hvid plet til retningsprikken
        dotTex = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        var dot = new Color[1024];
        for (int y = 0; y < 32; y++)
            for (int x = 0; x < 32; x++)
            {
                // Alpha is 1 out to 15 px from the centre and falls to 0 at 16 px, giving a
                // one-pixel soft edge.
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(16f, 16f));
                dot[y * 32 + x] = new Color(1f, 1f, 1f, Mathf.Clamp01(16f - d));
            }
        dotTex.SetPixels(dot);
        dotTex.Apply();
    }

    /// <summary>
    /// Texture y grows with world z; the point (minX, minZ) lands at (14 + mapOffX, 14 + mapOffY).
    /// </summary>
    Vector2 ToMap(Vector3 p)
    {
        // meter -> tekstur-pixel; teksturen, rytterens position og de andre ryttere bruger alle
        // denne ene formel.
        return new Vector2(MapPad + mapOffX + (p.x - minX) * mapScale,
                           MapPad + mapOffY + (p.z - minZ) * mapScale);
    }

    // det næste stykke (5 km / til næste kryds) fører sin egen højdeskala
    float aheadLive = -1f;
    int planIdx = -1;                              // nærmeste planpunkt — følges fra billede til billede
    /// <summary>
    /// Returns the plan index nearest the rider horizontally. With a known index it scans 15 points
    /// back and 60 ahead. A positive modulo wraps the window, so index -3 on a 500-point plan reads
    /// 497. A best match over 60 m away clears planIdx and triggers a full search. That search
    /// takes the first point within 20 m, otherwise the overall nearest, so where the route crosses
    /// itself the earlier passage wins.
    /// </summary>
    int PlanNearest(Vector3 rp)
    {
        int n = plan.Length;
        int lo = 0, hi = n - 1;
        if (planIdx >= 0) { lo = planIdx - 15; hi = planIdx + 60; }    // ruten skærer sig selv to gange
        int best = -1; float bd = 1e18f;
        for (int i = lo; i <= hi; i++)
        {
            int k = ((i % n) + n) % n;
            float dx = plan[k].x - rp.x, dz = plan[k].z - rp.z, d = dx * dx + dz * dz;
            if (d < bd) { bd = d; best = k; }
        }
        // The recursion runs only once, because planIdx is now -1 and the second call takes the
        // global path.
        if (planIdx >= 0 && bd > 60f * 60f) { planIdx = -1; return PlanNearest(rp); }  // diskontinuitet → global
        if (planIdx < 0)
            for (int i = 0; i < n; i++)
            {
                float dx = plan[i].x - rp.x, dz = plan[i].z - rp.z;
                if (dx * dx + dz * dz < 20f * 20f) { best = i; break; }   // første passage, figur-otte
            }
        planIdx = best;
        return best;
    }

    /// <summary>
    /// Maps a height to rows 6–74 of the 80-row look-ahead texture using its own range; heights
    /// outside that range are clamped by InverseLerp.
    /// </summary>
    float AheadY(float h)
    {
        return 6f + Mathf.InverseLerp(aheadMin, aheadMax, h) * 68f;
    }

    /// <summary>
    /// Makes the given points the current look-ahead and builds their horizontal cumulative
    /// distances. It then chooses a height scale and repaints aheadTex, which is created once and
    /// reused afterwards.
    /// </summary>
    void BuildAhead(Vector3[] pts, float len)
    {
        ahead = pts; aheadLen = len;
        aheadAcc = new float[pts.Length];
        for (int i = 1; i < pts.Length; i++)
        {
            Vector3 d = pts[i] - pts[i - 1]; d.y = 0f;
            aheadAcc[i] = aheadAcc[i - 1] + d.magnitude;
        }
        float lo = float.MaxValue, hi = float.MinValue;
        foreach (Vector3 p in pts) { lo = Mathf.Min(lo, p.y); hi = Mathf.Max(hi, p.y); }
        // The span is at least 20 m, otherwise the range plus 6 m, centred: heights 5–9 m give -3
        // to 17 m.
        float span = Mathf.Max(20f, (hi - lo) + 6f), mid = 0.5f * (lo + hi);
        aheadMin = mid - span * 0.5f; aheadMax = mid + span * 0.5f;
        // The 1 m floor keeps the column spacing finite when all points coincide.
        float totalLen = Mathf.Max(1f, aheadAcc[pts.Length - 1]);
        var track = new Color[ProfW * ProfH];
        int j = 0;
        for (int x = 0; x < ProfW; x++)
        {
            float target = totalLen * x / (ProfW - 1);
            while (j < pts.Length - 2 && aheadAcc[j + 1] < target) j++;
            float u = Mathf.InverseLerp(aheadAcc[j], aheadAcc[j + 1], target);
            float y = Mathf.Lerp(pts[j].y, pts[j + 1].y, u);
            // stigningen er højdeforskellen OVER et stykke vej — ikke tangenten i ét punkt,
            // som knækkene i et fladt stykke ellers gør til uanvendelige spring
            int iLo = Mathf.Max(0, j - 4), iHi = Mathf.Min(pts.Length - 1, j + 5);
            float dist = aheadAcc[iHi] - aheadAcc[iLo];
            float grade = dist > 1f ? (pts[iHi].y - pts[iLo].y) / dist * 100f : 0f;
            int yMax = Mathf.RoundToInt(AheadY(y));
            Color c = GradeColor(grade);
            Color fill = new Color(c.r * 0.45f, c.g * 0.45f, c.b * 0.45f, 0.9f);
            for (int gy = 0; gy <= yMax && gy < ProfH; gy++)
                track[gy * ProfW + x] = (gy >= yMax - 1) ? c : fill;
        }
        if (aheadTex == null)
        {
            aheadTex = new Texture2D(ProfW, ProfH, TextureFormat.RGBA32, false);
            aheadTex.wrapMode = TextureWrapMode.Clamp;
            aheadTex.filterMode = FilterMode.Bilinear;
        }
        aheadTex.SetPixels(track);
        aheadTex.Apply();
    }

    // Skalaen for højdeprofilet — ±50 m for hele ruten, tilpasset ruten når en plan findes.
    float ProfileY(float h)
    {
        // A height of profMin lands on row 6 and profMax on row 74, leaving margins in the 80-row
        // texture.
        return 6f + Mathf.InverseLerp(profMin, profMax, h) * 68f;
    }

    // Punktet på den planlagte rute i afstanden d, interpoleret mellem planpunkterne.
    Vector3 PlanAt(float d)
    {
        int a = PlanIndex(d), b = Mathf.Min(plan.Length - 1, a + 1);
        // u is 0 when two points share a distance, so repeated points give no division by zero;
        // past the last point, InverseLerp clamps u to 1.
        float u = planAcc[b] > planAcc[a] ? Mathf.InverseLerp(planAcc[a], planAcc[b], d) : 0f;
        return Vector3.Lerp(plan[a], plan[b], u);
    }

    // Det sidste punkt i planAcc, hvis værdi ikke overstiger d (d i [0, planLen]).
    int PlanIndex(float d)
    {
        // Binary search over the increasing planAcc: for [0, 10, 25, 40] and d = 30, mid 1 moves
        // lo to 1, mid 2 moves lo to 2, and 2 is returned. lo never reaches the final index.
        int lo = 0, hi = planAcc.Length - 1;
        while (hi - lo > 1)
        {
            int mid = (lo + hi) / 2;
            if (planAcc[mid] <= d) lo = mid; else hi = mid;
        }
        return lo;
    }

    /// <summary>
    /// Grade bands: -2 or less is blue, under 2 green, under 5 yellow, under 8 orange, else red;
    /// 4.9 percent is yellow and 5 is orange.
    /// </summary>
    static Color GradeColor(float g)
    {
        if (g <= -2f) return new Color(0.40f, 0.70f, 1.00f);   // nedkørsel
        if (g < 2f) return new Color(0.35f, 0.85f, 0.35f);
        if (g < 5f) return new Color(1.00f, 0.90f, 0.25f);
        if (g < 8f) return new Color(1.00f, 0.55f, 0.15f);
        return new Color(0.95f, 0.20f, 0.20f);
    }

    /// <summary>
    /// Stamps a filled circle of radius r by testing every pixel of the bounding square, skipping
    /// pixels outside the buffer.
    /// </summary>
    static void Disc(Color[] px, int w, int h, int cx, int cy, int r, Color c)
    {
        for (int dy = -r; dy <= r; dy++)
            for (int dx = -r; dx <= r; dx++)
                if (dx * dx + dy * dy <= r * r)
                {
                    int x = cx + dx, y = cy + dy;
                    if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = c;
                }
    }

    void DrawDot(float cx, float cy, float size, Color c)
    {
        // GUI.color tints the white dot and is reset afterwards, so later GUI draws are not
        // tinted.
        GUI.color = c;
        GUI.DrawTexture(new Rect(cx - size * 0.5f, cy - size * 0.5f, size, size), dotTex);
        GUI.color = Color.white;
    }

    // ---------- roterende minikort ----------

    Material glMat;

    void FillRect(Rect r, Color c)
    {
        // Tinting the built-in white texture gives a flat coloured rectangle; the colour is reset
        // for the same reason as in DrawDot.
        GUI.color = c;
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = Color.white;
    }

    /// <summary>
    /// Runs per GUI event: lay out the panel, pick which profile to show, update the heading (in
    /// Repaint), then draw the map, markers, road name and profile marker.
    /// </summary>
    void OnGUI()
    {
        if (course == null || follower == null || course.TotalLength <= 0f) { return; }
        if (!built) { BuildTextures(); built = true; }

        // Alt glider med skærmen: ved høj opløsning blev mini-kortet (256+14 px fast i pixel)
        // ellers forholdsvis lille og liggende oppe i øverste højre hjørne.
        float scale = Mathf.Clamp(Screen.height / 1080f, 0.8f, 2f);
        float pad = 12f * scale, gap = 6f * scale;
        float lineH = 18f * scale;
        const float mapPng = MapPx;                  // kortets kildeformat — vedbliver at være 256
        float mapSize = mapPng * scale;
        // The panel is anchored to the right screen edge, inset by the scaled margin.
        float panelX = Screen.width - (mapSize + 2f * pad) - margin * scale;
        float top = margin * scale;
        Rect mapRect = new Rect(panelX + pad, top + pad + lineH, mapSize, mapSize);
        Rect profileRect = new Rect(panelX + pad, mapRect.yMax + gap + lineH, mapPng * scale, ProfH * scale);
        bool showRoadName = course.route == 3;
        // The road-name strip only gets height when course.route is 3 (showRoadName); otherwise the box
        // ends at the profile.
        float roadH = showRoadName ? 26f * scale : 0f;
        Rect roadRect = new Rect(panelX + pad, profileRect.yMax + 4f * scale, mapSize, roadH);
        Rect box = new Rect(panelX, top, mapSize + 2f * pad, profileRect.yMax + roadH + pad - top);
        PanelBottom = box.yMax;

        if (label == null)
        {
            label = new GUIStyle(GUI.skin.label);
            label.normal.textColor = Color.white;
        }
        label.fontSize = Mathf.RoundToInt(13f * scale);

        float len = course.TotalLength;

        // baggrundspaneler
        FillRect(box, new Color(0f, 0f, 0f, 0.55f));
        FillRect(mapRect, new Color(0f, 0f, 0f, 0.25f));
        FillRect(profileRect, new Color(0f, 0f, 0f, 0.25f));
        // The default line shows the route or plan length; it is replaced when RemainingToFinish
        // succeeds, formatted with the da-DK culture and so with a decimal comma.
        string textL1 = $"Rute   {((plan != null) ? planLen : len) / 1000f:F2} km rundt";
        if (follower.RemainingToFinish(out float left, out bool outside))
            textL1 = "Tilbage til mål   " + (left / 1000f).ToString("F1", CultureInfo.GetCultureInfo("da-DK")) + " km" +
                     ((outside) ? "   (uden for ruten)" : "");
        GUI.Label(new Rect(mapRect.x, top + pad - 2f * scale, mapSize, lineH), textL1, label);

        // rytterens stilling
        float nowArc = Mathf.Repeat(follower.distanceMeters, len);
        Vector3 rp = course.GetPosition(nowArc);
        // den fasthaldte position følger vejen — kortet rulle-drejer ikke når klossen vandrer sideløbs
        Vector3 mp = follower.RoadPoint.sqrMagnitude > 0f ? follower.RoadPoint : rp;

        // Er rytteren mere end 25 m fra den planlagte rute (eller på et sidespor uden plan),
        // vises højdeprofilet frem til næste kryds i stedet.
        bool off = false;
        if (plan != null)
        {
            int ni = PlanNearest(mp);
            Vector3 dv = plan[ni] - mp; dv.y = 0f;
            // Off means the nearest plan point is more than 25 m away horizontally.
            off = dv.magnitude > 25f;
            if (off && follower.AheadToJunction(out Vector3[] ap, out float at, out int ak))
            {
                aheadLive = at;
                // The junction profile is rebuilt only when AheadToJunction reports a new key;
                // aheadLive still updates every frame.
                if (ak != aheadKey) { aheadKey = ak; BuildAhead(ap, at); }
            }
            else if (off && aheadTex == null) off = false;
        }
        else
        {
            int pathIdx = follower.PathIndex;
            // PathIndex 0 counts as on route, 2 keeps the previous decision, and anything else is
            // off.
            off = pathIdx == 2 ? lastOff : pathIdx != 0;
            if (off && follower.AheadToJunction(out Vector3[] ap, out float at, out int ak))
            {
                aheadLive = at;
                if (ak != aheadKey) { aheadKey = ak; BuildAhead(ap, at); }
            }
            else if (off && aheadTex == null) off = false;
        }
        // Without a junction profile, and with none ever built, the rider is treated as on route
        // so a stale texture is never required.
        if (!off) aheadLive = -1f;
        lastOff = off;

        // Næste 5 km: det stykke der ligger foran rytteren nu
        bool showAhead = false;
        if (!off)
        {
            // from stays -1 when the rider is on a side path without a plan, so no 5 km window is
            // built.
            float from = -1f, to = len;
            if (plan != null) { from = planAcc[PlanNearest(mp)]; to = planLen; }
            else if (follower.PathIndex == 0) from = nowArc;
            if (from >= 0f)
            {
                // The key changes every 20 m of progress; from = 1234 gives -1000061. The large
                // negative offset sets these keys apart from the ak values while those lie above
                // it.
                int key = -1_000_000 - Mathf.FloorToInt(from / 20f);  // skifter hver 20 m
                if (key != aheadKey)
                {
                    var pts = new System.Collections.Generic.List<Vector3>();
                    // With a plan the window is clamped to [0, planLen]; without one it may run
                    // past either end and is wrapped with Repeat.
                    float a0 = plan != null ? Mathf.Max(0f, from - WinBack) : from - WinBack;
                    float ae = plan != null ? Mathf.Min(to, from + WinAhead) : from + WinAhead;
                    // Samples every 10 m with the last sample exactly at ae: from 1000 gives 750
                    // to 6000 m, 526 points.
                    for (float v = a0; ; v += 10f)
                    {
                        float a = Mathf.Min(v, ae);
                        pts.Add(plan != null ? PlanAt(a) : course.GetPosition(Mathf.Repeat(a, len)));
                        if (a >= ae) break;
                    }
                    if (pts.Count > 2)
                    {
                        aheadKey = key;
                        BuildAhead(pts.ToArray(), ae - a0);
                        showAhead = true;
                    }
                }
                else showAhead = aheadTex != null;
            }
        }
        if (showAhead)
        {
            GUI.Label(new Rect(profileRect.x, mapRect.yMax + 4f * scale, mapSize, lineH),
                $"Næste 5 km   {aheadMin:F0} – {aheadMax:F0} m", label);
            GUI.DrawTexture(profileRect, aheadTex);
        }
        else if (off && aheadTex != null)
        {
            GUI.Label(new Rect(profileRect.x, mapRect.yMax + 4f * scale, mapSize, lineH),
                $"Til næste kryds   {(aheadLive >= 0f ? aheadLive : aheadLen) / 1000f:F1} km   {aheadMin:F0} – {aheadMax:F0} m", label);
            GUI.DrawTexture(profileRect, aheadTex);
        }
        else
        {
            GUI.Label(new Rect(profileRect.x, mapRect.yMax + 4f * scale, mapSize, lineH),
                plan != null ? $"Højde   {minH:F0} – {maxH:F0} m" : $"Højde   {minH:F0} – {maxH:F0} m   (skala ±50)", label);
            GUI.DrawTexture(profileRect, profileTex);
        }

        // Kørselsretningen: rytterens retning, blandet med bevægelsen siden sidste billede.
        // OnGUI also runs for layout and input events, so this is updated once a frame, in Repaint.
        bool repaint = Event.current.type == EventType.Repaint;
        Vector3 fwd = follower.transform.forward; fwd.y = 0f;
        if (haveLast && repaint)
        {
            Vector3 move = mp - lastPos; move.y = 0f;
            if (move.sqrMagnitude > 0.0004f && Vector3.Dot(move, fwd) > 0f)
                fwd = Vector3.Lerp(fwd.normalized, move.normalized, 0.5f);
        }
        if (repaint) { lastPos = mp; haveLast = true; }
        if (repaint && fwd.sqrMagnitude > 1e-6f)
        {
            // rutens retning i grader i det vandrette plan
            float aim = -90f - Mathf.Atan2(-fwd.z, fwd.x) * Mathf.Rad2Deg;
            // Exponential easing: the factor 1 − e^(−3·dt) is about 0.049 at 60 frames per second,
            // closing about 95 percent of a turn within one second regardless of frame rate.
            heading = float.IsNaN(heading) ? aim
                : Mathf.LerpAngle(heading, aim, 1f - Mathf.Exp(-3f * Time.unscaledDeltaTime));
        }
        float rot = float.IsNaN(heading) ? 0f : heading;

        // Den synlige bredde: højst ViewSpan meter, mindre hvis hele kortet er mindre.
        float viewSpan = Mathf.Min(ViewSpan, Mathf.Max(maxX - minX, maxZ - minZ) * 1.2f);
        // At scale 1 with 0.2525 px per metre, 1500 m spans 378.75 texture pixels on 256 screen
        // pixels, so k ≈ 0.676.
        float k = mapSize / viewSpan / mapScale;             // tekstur-pixel -> skærm-pixel

        // The pivot sits below the map centre, leaving more of the map above the rider than below.
        Vector2 pivot = new Vector2(mapSize * 0.5f, mapSize * 0.62f);
        // m is the rider's texture position that the rotated window is centred on; the quad is
        // drawn only in Repaint, since OnGUI also runs for layout and input events.
        Vector2 m = ToMap(mp);

        // den roterede baggrund — geometrien er verdenspunktvis, så vejstykkerne drejer med
        if (Event.current.type == EventType.Repaint)
            DrawRotatedMap(mapRect, pivot, m, k, rot);

        // kompasset: bogstavet N i nordlig retning, roterer med kortet
        float north = rot * Mathf.Deg2Rad;
        // At rotation 0 this is (0, -1), straight up on screen; the N marker sits 0.43 of the map
        // size from the map centre.
        Vector2 up = new Vector2(Mathf.Sin(north), -Mathf.Cos(north));
        Vector2 nP = new Vector2(mapRect.x + mapSize * 0.5f, mapRect.y + mapSize * 0.5f) + up * mapSize * 0.43f;
        DrawDot(nP.x, nP.y, 16f * scale, new Color(0f, 0f, 0f, 0.6f));
        var ngStyle = new GUIStyle(label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
        GUI.Label(new Rect(nP.x - 10f * scale, nP.y - 10f * scale, 20f * scale, 20f * scale), "N", ngStyle);

        // andre ryttere i samme retning — som prikker, aldrig som tal
        if (RouteRiders.Active && RouteRiders.SameDir.Count > 0)
        {
            // Applies the same rotation as the map quad, inverted, to place each rider relative to
            // the pivot; screen y is negated because texture y grows upward.
            float a = -rot * Mathf.Deg2Rad;
            float cq = Mathf.Cos(a), sn = Mathf.Sin(a);
            foreach (Vector3 q in RouteRiders.SameDir)
            {
                Vector2 d = ToMap(q);
                float dex = (d.x - m.x) * k;          // skærm-pixel fra gardinets centrum
                float dey = -(d.y - m.y) * k;         // flyttes opad hvor kortet peger opad
                float sx = mapRect.x + pivot.x + dex * cq + dey * sn;
                float sy = mapRect.y + pivot.y - dex * sn + dey * cq;
                // Riders within 4 scaled pixels of the map edge, or outside it, are skipped.
                if (sx < mapRect.x + 4f * scale || sx > mapRect.xMax - 4f * scale
                 || sy < mapRect.y + 4f * scale || sy > mapRect.yMax - 4f * scale) continue;
                DrawDot(sx, sy, 9f * scale, new Color(0f, 0f, 0f, 0.6f));
                DrawDot(sx, sy, 6f * scale, Color.white);
            }
        }

        // rytteren: rød prik, altid i kortets drejepunkt
        float cxp = mapRect.x + pivot.x, cyp = mapRect.y + pivot.y;
        // The rider is always drawn at the pivot, because the map moves and turns around that
        // point.
        DrawDot(cxp, cyp, 15f * scale, Color.white);
        DrawDot(cxp, cyp, 10f * scale, new Color(0.9f, 0.1f, 0.1f));

        // vejnavn under højdeprofilet
        if (showRoadName)
        {
            if (vejStyle == null)
                vejStyle = new GUIStyle(label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            vejStyle.fontSize = Mathf.RoundToInt(17f * scale);
            // The current road name is looked up from the road-following position and the blended
            // direction; an empty result draws nothing.
            string vej = VejNavne.Current(mp, fwd);
            if (vej.Length > 0) GUI.Label(roadRect, vej, vejStyle);
        }

        // markering i højdeprofilet: rytterens sted på den viste graf
        float profMarker = profileRect.x + nowArc / len * profileRect.width;
        // Default marker: the fraction of the course length and the whole-route scale; profile
        // rows are multiplied by scale because the 80-row texture is drawn 80·scale pixels tall.
        float profY = profileRect.yMax - ProfileY(rp.y) * scale;
        // For the look-ahead profile, the marker goes to the nearest sampled point by horizontal
        // distance, positioned by its share of aheadAcc.
        if ((off || showAhead) && aheadTex != null)
        {
            int best = 0; float bd = 1e18f;
            for (int i = 0; i < ahead.Length; i++)
            {
                float dex = ahead[i].x - mp.x, dez = ahead[i].z - mp.z, d = dex * dex + dez * dez;
                if (d < bd) { bd = d; best = i; }
            }
            profMarker = profileRect.x + aheadAcc[best] / Mathf.Max(1f, aheadAcc[ahead.Length - 1]) * profileRect.width;
            profY = profileRect.yMax - AheadY(ahead[best].y) * scale;
        }
        else if (plan != null)
        {
            // With a plan, the marker uses the plan's own distance and height at the nearest plan
            // point.
            int ni = PlanNearest(mp);
            profMarker = profileRect.x + planAcc[ni] / planLen * profileRect.width;
            profY = profileRect.yMax - ProfileY(plan[ni].y) * scale;
        }
        // A faint vertical bar marks the position, with a red dot on the curve.
        FillRect(new Rect(profMarker - 1f * scale, profileRect.y, 2f * scale, profileRect.height), new Color(1f, 1f, 1f, 0.7f));
        DrawDot(profMarker, profY, 13f * scale, Color.white);
        DrawDot(profMarker, profY, 8f * scale, new Color(0.9f, 0.1f, 0.1f));
    }

    /// <summary>
    /// Draws one textured quad over the map rectangle. Each corner is turned about the pivot,
    /// divided by k into texture pixels, offset from m and normalised by 2048, so the rotation
    /// lives entirely in the texture coordinates.
    /// </summary>
    void DrawRotatedMap(Rect r, Vector2 pivot, Vector2 m, float k, float rotDeg)
    {
        if (glMat == null)
        {
            // If the shader cannot be found, nothing is drawn and no material is kept, so the
            // lookup is tried again on the next repaint.
            Shader sh = Shader.Find("UI/Default");
            if (sh == null) return;
            glMat = new Material(sh);
        }
        glMat.mainTexture = mapTex;
        glMat.SetPass(0);
        float a = -rotDeg * Mathf.Deg2Rad;
        float cq = Mathf.Cos(a), sn = Mathf.Sin(a);

        // skærmkoordinaterne bestemmer hvilket tekstur-område der vises —
        // dem placerer GL.LoadPixelMatrix 1:1 i skærm-pixels, så den er vendt om
        GL.PushMatrix();
        // This matrix puts the origin at the top left in screen pixels, matching GUI rectangle
        // coordinates.
        GL.LoadPixelMatrix(0f, Screen.width, Screen.height, 0f);
        GL.Begin(GL.QUADS);
        GL.Color(Color.white);
        Vector2[] corners = { new Vector2(0, 0), new Vector2(r.width, 0), new Vector2(r.width, r.height), new Vector2(0, r.height) };
        foreach (Vector2 sv in corners)
        {
            Vector2 d = sv - pivot;
            Vector2 rv = new Vector2(d.x * cq - d.y * sn, d.x * sn + d.y * cq);
            float u = (m.x + rv.x / k) / TexPx;
            // v subtracts because screen y points down while texture y grows with world z.
            float v = (m.y - rv.y / k) / TexPx;      // kortets tekstur har y ned mod syd
            GL.TexCoord2(u, v);
            GL.Vertex3(r.x + sv.x, r.y + sv.y, 0f);
        }
        GL.End();
        GL.PopMatrix();
    }

    /// <summary>
    /// Textures and the material created in code are destroyed explicitly because Unity does not
    /// free them with the component; VejNavne is reset at the same time.
    /// </summary>
    void OnDestroy()
    {
        VejNavne.Reset();
        if (mapTex != null) Destroy(mapTex);
        if (profileTex != null) Destroy(profileTex);
        if (aheadTex != null) Destroy(aheadTex);
        if (dotTex != null) Destroy(dotTex);
        if (glMat != null) Destroy(glMat);
    }
}
