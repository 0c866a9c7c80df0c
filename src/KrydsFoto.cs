/*
 * Runs a scripted photo session. Init runs before the first scene loads: it checks for a request,
 * sets the IndreBy flag, creates one persistent KrydsFoto object, and reloads the scene if the
 * stored route differs from the wanted one. Start then waits for a CourseBuilder on that route,
 * applies the optional wait, rider look and hidden names, and gathers shots from the request lines
 * plus, with a rutekryds line, the junction shots from RouteShots. Each shot is rendered by a
 * separate camera into a 1920x1080 texture and written as PNG, then _log.txt is written, the
 * request file is deleted and the application quits. Every parser rereads the request file on each
 * call and swallows errors, falling back to its default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;
using UnityEngine.Rendering.Universal;

// Fotobestilling af kryds på banen. Slås til med -krydsfoto på kommandolinjen eller, i editoren,
// af filen Tools/kryds/foto_bestil.txt med én bestilling pr. linje:
//     rute 2                    vælger ruten
//     spil                      viser spærringen i indre by
//     vent 12                   sekunder i spillet før billederne tages
//     rytter python             rytter: python, chatgpt eller klods
//     skjul navn                skjuler objekter hvis navn begynder sådan
//     rutekryds fra 7 til 13    alle markerede kryds på ruten, evt. kun nr. 7 til 13
//     navn x z h yaw pitch fov  et billede fra stedet, fov kan udelades
// Billederne og loggen skrives til Tools/kryds/foto.
public class KrydsFoto : MonoBehaviour
{
    /// <summary>
    /// Root is the folder above Assets; all request and output paths hang off it.
    /// </summary>
    static string Root { get { return Path.GetFullPath(Path.Combine(Application.dataPath, "..")); } }
    static string ReqPath { get { return Path.Combine(Root, "Tools", "kryds", "foto_bestil.txt"); } }
    static string OutDir { get { return Path.Combine(Root, "Tools", "kryds", "foto"); } }

    /// <summary>
    /// The command-line flag works anywhere; the request file only starts a run when
    /// Application.isEditor is true.
    /// </summary>
    static bool Requested()
    {
        foreach (var arg in Environment.GetCommandLineArgs()) if (arg == "-krydsfoto") return true;
        return Application.isEditor && File.Exists(ReqPath);
    }

    /// <summary>
    /// BeforeSceneLoad sets IndreBy.VisSpaerring before the first scene's objects wake, and a route
    /// change is caught before anything is built.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init()
    {
        if (!Requested()) return;
        IndreBy.VisSpaerring = HasLine("spil");

        Application.runInBackground = true;
        int want = WantedRoute();
        // DontDestroyOnLoad keeps this single object alive through the reload below, so its Start
        // coroutine is not lost.
        if (FindFirstObjectByType<KrydsFoto>() == null) { var go = new GameObject("KrydsFoto"); DontDestroyOnLoad(go); go.AddComponent<KrydsFoto>(); }
        // Writing the route and reloading makes the scene build the wanted route; buildIndex is -1
        // for a scene outside the build list, and then scene 0 is loaded.
        if (UserStore.Route != want)
        {
            UserStore.Route = want;
            int idx = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
            UnityEngine.SceneManagement.SceneManager.LoadScene(idx >= 0 ? idx : 0);
        }
    }

    IEnumerator Start()
    {
        yield return new WaitForSecondsRealtime(5f);
        int want = WantedRoute();
        var course = FindFirstObjectByType<CourseBuilder>();
        // Polls once a second, at most 120 times, until a CourseBuilder exists on
        // RouteChoice.World(want) with a positive length; after that the run goes on with whatever
        // was found.
        for (int w = 0; w < 120 && (course == null || course.route != RouteChoice.World(want) || course.TotalLength <= 0f); w++)
        { yield return new WaitForSecondsRealtime(1f); course = FindFirstObjectByType<CourseBuilder>(); }

        float wait = WantedWait();
        if (wait > 0f) yield return new WaitForSecondsRealtime(wait);

        // Each rider with a follower gets the look and is put at the finish distance; one frame
        // passes with the follower active before it is disabled.
        var look = WantedLook();
        if (look.HasValue && course != null)
            foreach (var br in FindObjectsByType<BikeRider>(FindObjectsSortMode.None))
                if (br.follower != null)
                {
                    br.SetLook(look.Value);
                    br.follower.distanceMeters = course.FinishS;
                    yield return null;
                    br.follower.enabled = false;
                }
        yield return new WaitForSecondsRealtime(2f);

        // The prefix match is case-sensitive. FindObjectsByType skips inactive objects, so
        // anything hidden under an earlier name is not visited again.
        foreach (var hideName in HideNames())
            foreach (var t in FindObjectsByType<Transform>(FindObjectsSortMode.None))
                if (t != null && t.name.StartsWith(hideName)) t.gameObject.SetActive(false);

        var main = Camera.main;
        var shots = ReadShots();
        // Junction shots come after the explicit shots, so they are rendered and logged last.
        if (HasRouteLine()) shots.AddRange(RouteShots(course));
        Directory.CreateDirectory(OutDir);
        var log = new List<string>();
        // Without a course or a main camera, no picture is taken, but the log is still written and
        // the application still quits.
        if (course != null && main != null)
        {
            // One extra camera serves every shot and copies the main camera each time, so the main
            // camera itself is never moved or retargeted.
            var go = new GameObject("FotoKamera");
            var cam = go.AddComponent<Camera>();
            foreach (var s in shots)
            {
                // "@nulpunkt x z" flytter nulpunktet hen til stedet
                if (s.name == "@nulpunkt")
                {
                    WorldOrigin.MoveTo(new Vector3(s.x, 0, s.z));
                    log.Add("nulpunkt flyttet til " + s.x.ToString("F1") + " / " + s.z.ToString("F1"));
                    yield return null;
                    continue;
                }
                cam.CopyFrom(main);
                // billeder med navn på _fx tages med efterbehandling
                cam.GetUniversalAdditionalCameraData().renderPostProcessing = s.name.EndsWith("_fx");
                cam.allowHDR = s.name.EndsWith("_fx") ? main.allowHDR : cam.allowHDR;
                cam.fieldOfView = s.fov;
                // The far clip is at least 1500 so that distant terrain stays in high shots.
                cam.farClipPlane = Mathf.Max(main.farClipPlane, 1500f);
                // h is height above the road surface at (x, z) in data coordinates: road at 12 and
                // h 70 gives y 82. ToUnity then shifts by the current origin.
                float y = course.RoadSurfaceY(s.x, s.z) + s.h;
                cam.transform.position = WorldOrigin.ToUnity(new Vector3(s.x, y, s.z));
                // Pitch 90 looks straight down; yaw turns about the vertical axis.
                cam.transform.rotation = Quaternion.Euler(s.pitch, s.yaw, 0f);
                // Terrænet er straks fuldt på stedet, uanset hvor kameraet peger hen:
                // voxlerne ude ved horisonten springer ellers ind i udsnittet under optagelsen.
                var vw = FindFirstObjectByType<VoxelWorld>();
                if (vw != null) vw.enabled = false;
                if (vw != null) vw.DropAround(new Vector3(s.x, y, s.z));
                // The build radius is min(700, streamBuild + 2 h): with streamBuild 300 and h 70
                // it is 440. VoxelWorld stays disabled for all later shots.
                if (vw != null) vw.EnsureAround(new Vector3(s.x, y, s.z), Mathf.Min(700f, vw.streamBuild + 2f * s.h));
                // HDR target only for _fx shots, matching the post-processing switch above.
                var format = s.name.EndsWith("_fx") ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.ARGB32;
                var rt = new RenderTexture(1920, 1080, 24, format);
                cam.targetTexture = rt;

                var req = new UnityEngine.Rendering.RenderPipeline.StandardRequest { destination = rt };
                // Under a pipeline that accepts a StandardRequest, the frame is drawn straight
                // into rt.
                if (UnityEngine.Rendering.RenderPipeline.SupportsRenderRequest(cam, req))
                    UnityEngine.Rendering.RenderPipeline.SubmitRenderRequest(cam, req);
                else cam.Render(); // uden URP faldes tilbage til den gamle optagelse

                // ReadPixels reads from the active render texture, so rt is made active and the
                // previous one restored afterwards; RGB24 drops alpha.
                var prev = RenderTexture.active;
                RenderTexture.active = rt;
                var tex = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, false);
                tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                tex.Apply();
                RenderTexture.active = prev;
                cam.targetTexture = null;
                // A shot name repeated in the request overwrites the earlier PNG.
                File.WriteAllBytes(Path.Combine(OutDir, s.name + ".png"), tex.EncodeToPNG());
                Destroy(tex);
                rt.Release(); Destroy(rt);
                log.Add(s.name + " ok");
                yield return null;
            }
            Destroy(go);
        }
        else log.Add("fejl: ingen bane eller intet kamera");
        // The final origin and voxel state are logged whether or not any shot was taken.
        log.Add("nulpunkt " + WorldOrigin.Offset.x.ToString("F1") + " / " + WorldOrigin.Offset.z.ToString("F1"));
        log.Add(VoxelWorld.FarInfo + ", tændt ved sidste foto: " + VoxelWorld.FarShown);
        // Each portal is logged in both data and Unity coordinates, showing the origin shift.
        foreach (var portal in FindObjectsByType<FinishPortal>(FindObjectsSortMode.None))
        {
            var dp = WorldOrigin.ToData(portal.transform.position);
            log.Add("portal-skaerm data " + dp.x.ToString("F1") + " / " + dp.z.ToString("F1") + "  unity " + portal.transform.position.x.ToString("F1") + " / " + portal.transform.position.z.ToString("F1"));
        }
        File.WriteAllLines(Path.Combine(OutDir, "_log.txt"), log);
        // Deleting the request stops the next editor play from starting another run; a failed
        // delete is ignored.
        try { if (File.Exists(ReqPath)) File.Delete(ReqPath); } catch { }
        Application.Quit();
    }

    /// <summary>
    /// The whole trimmed, lowercased line must equal the word, so "spil nu" does not count.
    /// </summary>
    static bool HasLine(string word)
    {
        try
        {
            if (!File.Exists(ReqPath)) return false;
            foreach (var line in File.ReadAllLines(ReqPath)) if (line.Trim().ToLowerInvariant() == word) return true;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// The first well-formed "rute N" wins and is clamped into RouteChoice.Names: "rute 9" with
    /// four names gives 3. Without such a line the route is 2.
    /// </summary>
    static int WantedRoute()
    {
        try
        {
            if (File.Exists(ReqPath))
                foreach (var line in File.ReadAllLines(ReqPath))
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 2 && p[0].ToLowerInvariant() == "rute" && int.TryParse(p[1], out int r))
                        return Mathf.Clamp(r, 0, RouteChoice.Names.Length - 1);
                }
        }
        catch { }
        return 2;
    }

    /// <summary>
    /// There is no File.Exists check: a missing file throws, is caught and gives false.
    /// </summary>
    static bool HasRouteLine()
    {
        try
        {
            foreach (var line in File.ReadAllLines(ReqPath))
                if (line.Trim().ToLowerInvariant().StartsWith("rutekryds")) return true;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Only a five-token line counts and the second and fourth words are not checked; the last
    /// matching line wins. Otherwise from and to keep the caller's values.
    /// </summary>
    static void WantedRange(ref int from, ref int to)
    {
        try
        {
            foreach (var line in File.ReadAllLines(ReqPath))
            {
                var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 5 && p[0].ToLowerInvariant() == "rutekryds"
                    && int.TryParse(p[2], out int a) && int.TryParse(p[4], out int b)) { from = a; to = b; }
            }
        }
        catch { }
    }

    /// <summary>
    /// Invariant culture, so "12.5" means twelve and a half seconds; the first vent line wins,
    /// clamped to 0-300 s.
    /// </summary>
    static float WantedWait()
    {
        try
        {
            if (File.Exists(ReqPath))
                foreach (var line in File.ReadAllLines(ReqPath))
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 2 && p[0].ToLowerInvariant() == "vent"
                        && float.TryParse(p[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s))
                        return Mathf.Clamp(s, 0f, 300f);
                }
        }
        catch { }
        return 0f;
    }

    /// <summary>
    /// An unknown rider name is skipped and the search goes on to later rytter lines; null leaves
    /// every look unchanged.
    /// </summary>
    static BikeRider.Look? WantedLook()
    {
        try
        {
            if (File.Exists(ReqPath))
                foreach (var line in File.ReadAllLines(ReqPath))
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 2 && p[0].ToLowerInvariant() == "rytter")
                    {
                        string v = p[1].ToLowerInvariant();
                        if (v == "python") return BikeRider.Look.Python;
                        if (v == "chatgpt") return BikeRider.Look.ChatGPT;
                        if (v == "klods") return BikeRider.Look.Klods;
                    }
                }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Each skjul line adds exactly one token, so a prefix cannot contain spaces.
    /// </summary>
    static List<string> HideNames()
    {
        var list = new List<string>();
        try
        {
            if (File.Exists(ReqPath))
                foreach (var line in File.ReadAllLines(ReqPath))
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 2 && p[0].ToLowerInvariant() == "skjul") list.Add(p[1]);
                }
        }
        catch { }
        return list;
    }

    /// <summary>
    /// x and z in data coordinates, h above the road, yaw, pitch and fov in degrees; fov goes to
    /// Camera.fieldOfView, which is vertical.
    /// </summary>
    struct Shot { public string name; public float x, z, h, yaw, pitch, fov; }

    /// <summary>
    /// Any line of six or more tokens not starting with # is a shot, and so is "@nulpunkt x z" (the
    /// rest 0). One unparsable number throws, ending the read: shots already read are kept and
    /// later lines are lost.
    /// </summary>
    static List<Shot> ReadShots()
    {
        var list = new List<Shot>();
        try
        {
            if (File.Exists(ReqPath))
                foreach (var line in File.ReadAllLines(ReqPath))
                {
                    var p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (p.Length == 3 && p[0] == "@nulpunkt") p = new[] { p[0], p[1], p[2], "0", "0", "0" };
                    if (p.Length >= 6 && !p[0].StartsWith("#"))
                    {
                        var ci = System.Globalization.CultureInfo.InvariantCulture;
                        // Tallene læses med invariant kultur, så punktum altid er decimaltegn.
                        list.Add(new Shot { name = p[0], x = float.Parse(p[1], ci), z = float.Parse(p[2], ci), h = float.Parse(p[3], ci), yaw = float.Parse(p[4], ci), pitch = float.Parse(p[5], ci), fov = p.Length > 6 ? float.Parse(p[6], ci) : 60f });
                    }
                }
        }
        catch { }
        // The two fixed overhead shots are used only when the request gives no shot and no
        // rutekryds line.
        if (list.Count == 0 && !HasRouteLine())
        {
            list.Add(new Shot { name = "kryds_oppefra_70m", x = -1213f, z = -322f, h = 70f, yaw = 0f, pitch = 90f, fov = 60f });
            list.Add(new Shot { name = "kryds_oppefra_150m", x = -1240f, z = -322f, h = 150f, yaw = 0f, pitch = 90f, fov = 60f });
        }
        return list;
    }

    // Hvert markerede kryds langs den valgte rute: oppefra i højden 2 r + 22, skråt fra 30 m før,
    // ind fra 35 m før, ud fra 35 m efter og fra op til to af krydsets anløb.
    static List<Shot> RouteShots(CourseBuilder course)
    {
        // Builds the shots for every junction on the planned route and writes rutekryds.txt; if
        // PlanRoute fails, it logs that and returns an empty list.
        var list = new List<Shot>();
        var log = new List<string>();
        var follow = FindFirstObjectByType<CourseFollower>();
        if (follow == null || !follow.PlanRoute(out Vector3[] pts, out float total))
        { log.Add("ingen fast rute"); Directory.CreateDirectory(OutDir); File.WriteAllLines(Path.Combine(OutDir, "rutekryds.txt"), log); return list; }

        // acc holds cumulative horizontal distance along pts: points (0,0), (3,4), (3,10) give 0,
        // 5, 11.
        float[] acc = new float[pts.Length];
        for (int i = 1; i < pts.Length; i++) acc[i] = acc[i - 1] + new Vector2(pts[i].x - pts[i - 1].x, pts[i].z - pts[i - 1].z).magnitude;
        // A route counts as a loop when its ends lie within 30 m, and then distances wrap around
        // instead of clamping.
        bool loop = (pts[0] - pts[pts.Length - 1]).magnitude < 30f;
        // at returns the point at distance sv by finding the first acc[i] at or past sv and
        // interpolating. With the example above, sv 8 gives i 2, f (8-5)/6 = 0.5, so (3, 7).
        // Zero-length segments give f 0.
        System.Func<float, Vector3> at = sv =>
        {
            sv = loop ? Mathf.Repeat(sv, acc[acc.Length - 1]) : Mathf.Clamp(sv, 0, acc[acc.Length - 1]);
            int i = 1; while (i < acc.Length - 1 && acc[i] < sv) i++;
            float f = acc[i] > acc[i - 1] ? (sv - acc[i - 1]) / (acc[i] - acc[i - 1]) : 0f;
            return Vector3.Lerp(pts[i - 1], pts[i], Mathf.Clamp01(f));
        };
        // Retning fra et punkt hen mod krydset
        System.Func<Vector3, Vector2, float> seenYaw = (pos, target) => Mathf.Atan2(target.x - pos.x, target.y - pos.z) * Mathf.Rad2Deg;
        var kryds = course.KrydsLangsRute(pts, 14f);
        log.Add("rute " + total.ToString("F0") + " m, " + kryds.Count + " kryds (x z i data-koordinater)");

        var ci = System.Globalization.CultureInfo.InvariantCulture;
        // Numbers are 1-based, matching the rkNN names; the defaults take every junction.
        int from = 1, to = 999;
        WantedRange(ref from, ref to);
        for (int i = 0; i < kryds.Count; i++)
        {
            var k = kryds[i];
            string bn = "rk" + (i + 1).ToString("00");
            // Junctions outside the range are still logged, so numbering stays stable between
            // runs.
            if (i + 1 < from || i + 1 > to)
            { log.Add(bn + "  s " + k.s.ToString("F0", ci) + "  (ikke fotograferet nu)"); continue; }

            // The travel direction across the junction, from 6 m before to 6 m after, orients the
            // overhead shot.
            Vector3 before = at(k.s - 6f), after = at(k.s + 6f);
            float heading = Mathf.Atan2(after.x - before.x, after.z - before.z) * Mathf.Rad2Deg;
            // 2 r + 22 clamped to 40-90: r 5 gives 40, r 20 gives 62.
            float top = Mathf.Clamp(2f * k.r + 22f, 40f, 90f);
            list.Add(new Shot { name = bn + "_top", x = k.c.x, z = k.c.y, h = top, yaw = heading, pitch = 90f, fov = 60f });

            var fromP = at(k.s - 30f);
            float d = new Vector2(k.c.x - fromP.x, k.c.y - fromP.z).magnitude;
            const float hFra = 16f;
            // Pitch looks down from 16 m onto the junction: d 30 gives atan(16/30), about 28
            // degrees; d is held at least 5 so near shots do not tip straight down.
            list.Add(new Shot { name = bn + "_skraa", x = fromP.x, z = fromP.z, h = hFra, yaw = seenYaw(fromP, k.c), pitch = Mathf.Atan2(hFra, Mathf.Max(5f, d)) * Mathf.Rad2Deg, fov = 60f });

            // indkørsel 35 m før og ud mod 35 m efter, lige på banen, i øjenhøjde
            Vector3 pre = at(k.s - 35f), after35 = at(k.s + 35f);
            list.Add(new Shot { name = bn + "_ind", x = pre.x, z = pre.z, h = 1.5f, yaw = seenYaw(pre, k.c), pitch = 4f, fov = 60f });
            list.Add(new Shot { name = bn + "_ud", x = after35.x, z = after35.z, h = 1.5f, yaw = seenYaw(after35, k.c), pitch = 4f, fov = 60f });
            // At most two side shots per junction, taken from the first approach points.
            for (int j = 0; j < k.approach.Count && j < 2; j++)
            {
                var ap = k.approach[j];
                list.Add(new Shot { name = bn + "_side" + (j + 1), x = ap.x, z = ap.z, h = 1.5f, yaw = seenYaw(ap, k.c), pitch = 4f, fov = 60f });
            }
            log.Add(bn + "  s " + k.s.ToString("F0", ci) + "  " + k.kind + "  x " + k.c.x.ToString("F1", ci) + " z " + k.c.y.ToString("F1", ci) + "  r " + k.r.ToString("F0", ci) + "  arme: " + string.Join(", ", k.names));
        }
        // RouteShots runs before Start creates the output folder, so it creates it here.
        Directory.CreateDirectory(OutDir);
        File.WriteAllLines(Path.Combine(OutDir, "rutekryds.txt"), log);
        return list;
    }
}
