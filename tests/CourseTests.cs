/* Tests for the course and the road data it rests on, through the real start and the
 * player's loop: route 3's world comes up and is ridden; each released route starts where its definition
 * says and its plan closes a loop past its feature, and the plan steers the turn; the stored route picks
 * the route and an unreleased one falls back to 3; then the rules the rest of the game relies on: the main
 * track wraps and projects, the paved surfaces and heights, the arm extras and the floating origin.
 * One start is shared by the tests of RouteThree (each start builds the whole world). */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Route 3, started once for the tests of CourseTests.
public sealed class RouteThree : System.IDisposable
{
    public readonly Harness H;
    public CourseBuilder Course => Object.FindFirstObjectByType<CourseBuilder>();
    public CourseFollower Rider => Object.FindObjectsByType<CourseFollower>(FindObjectsSortMode.None).First(f => f.name == "Rytter");
    public RouteThree() { H = CourseTests.StartRoute(3); H.Frames(3); }
    public void Dispose() => H.Dispose();
}

public class CourseTests : IClassFixture<RouteThree>
{
    readonly RouteThree w;
    public CourseTests(RouteThree w) { this.w = w; }

    // A start with this route stored in Brugere/brugere.json.
    public static Harness StartRoute(int route)
    {
        var h = new Harness();
        Directory.CreateDirectory(h.In("Brugere"));
        File.WriteAllText(h.In("Brugere", "brugere.json"), "{\"route\": " + route + "}");
        h.Begin();
        return h;
    }

    static float Flat(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;
    static float MinDist(Vector3[] pts, Vector3 p) => pts.Min(q => Flat(q, p));

    [Fact]
    public void World_ComesUpForRoute3()
    {
        var c = w.Course;
        Assert.Equal(3, c.route);
        Assert.Equal(3, c.Plan);
        Assert.True(c.Land && !c.Kbh);
        Assert.InRange(c.TotalLength, 9000f, 9500f);
        Assert.True(Flat(c.GetPosition(c.FinishS), new Vector3(808f, 0f, -1122.6f)) < 1f);
        Assert.Contains(w.H.Log, l => l.StartsWith("Vejnet klar"));
        Assert.Contains(w.H.Log, l => l.StartsWith("Voxel-verden"));
        Assert.Contains(w.H.Log, l => l.StartsWith("Gren klar"));
        Assert.Contains("Tilbage til mål", w.H.Gui);
        Assert.NotNull(Camera.main);
        // clouds, sun and fog as the voxel world sets them up
        var vw = Object.FindFirstObjectByType<VoxelWorld>();
        Assert.NotNull(vw.transform.Find("Skyer"));
        Assert.NotNull(RenderSettings.sun);
        Assert.True(RenderSettings.fog);
        Assert.Equal((vw.fogStart, vw.fogEnd), (RenderSettings.fogStartDistance, RenderSettings.fogEndDistance));
        Assert.NotNull(RenderSettings.skybox);
        Assert.Equal(CameraClearFlags.Skybox, Camera.main.clearFlags);
        // the terrain child lies where the ground is: its height is the natural ground's
        var t = c.GetComponentInChildren<Terrain>();
        foreach (var p in new[] { new Vector3(808f, 0f, -1122.6f), new Vector3(-2000f, 0f, 2100f), new Vector3(2400f, 0f, -2500f) })
            Assert.InRange(t.SampleHeight(WorldOrigin.ToUnity(p)) + t.transform.position.y - c.GroundNoCut(p.x, p.z), -0.2f, 0.2f);
        // the closed road (Hdld) has barriers and marshals at both its ends, hidden by distance
        Assert.True(c.LandArmPath("Hdld", out Vector3[] hd, out _));
        var bars = c.GetComponentsInChildren<AfstandSkjul>().Where(a => a.transform.parent.parent.GetComponent<FinishCrowd>() == null).ToList();
        foreach (var end in new[] { hd[0], hd[hd.Length - 1] })
            Assert.Contains(bars, a => Flat(WorldOrigin.ToData(a.transform.position), end) < 40f);
        var marshals = c.GetComponentsInChildren<FinishCrowd>().Where(fc => fc.name != "Tilskuere").Sum(fc => fc.transform.childCount);
        Assert.True(marshals >= 4, "vagter " + marshals);
        Assert.Equal(0, w.H.Exceptions);
    }

    [Fact]
    public void Riding_DistanceSpeedAndPositionAdvance()
    {
        var f = w.Rider;
        for (int i = 0; i < 20; i++)
        {
            float s = f.distanceMeters;
            Vector3 p = WorldOrigin.ToData(f.transform.position);
            w.H.Frames(1);
            Assert.True(f.SpeedMs > 1f, "fart " + f.SpeedMs);
            Assert.True(f.distanceMeters > s || f.OnDetour, "s " + s + " -> " + f.distanceMeters);
            float step = Flat(WorldOrigin.ToData(f.transform.position), p);
            Assert.InRange(step, 0.5f * f.SpeedMs / w.H.Options.Fps, 2f * f.SpeedMs / w.H.Options.Fps + 0.3f);
        }
        // the bike sits on the road, 0.88 m over the centre line point, within the paved width
        Vector3 q = WorldOrigin.ToData(f.transform.position);
        Assert.InRange(q.y - f.RoadPoint.y, 0.8f, 0.95f);
        Assert.True(Flat(q, f.RoadPoint) < 3.3f);
        // the grade counts: from 25 km/h, 5 s of simulated power end slower on the loop's steepest 60 m than on its steepest descent
        var c = w.Course;
        var at = Enumerable.Range(0, (int)(c.TotalLength / 10f)).Select(k => k * 10f).OrderBy(s => Enumerable.Range(0, 7).Sum(k => c.GetGradePercent(s + 10f * k))).ToList();
        float After5s(float s)
        {
            f.simulatePower = false;
            f.speedKmh = 25f;
            for (int i = 0; i < 200 && !f.JumpTo(0, s, 1); i++) w.H.Frames(1);
            w.H.Frames(1);
            f.simulatePower = true;
            w.H.Seconds(5f);
            return f.SpeedMs;
        }
        float up = After5s(at[at.Count - 1]), down = After5s(at[0]);
        Assert.True(up < down - 0.5f, "op " + up + ", ned " + down);
    }

    [Fact]
    public void Routes_StartWhereDefinedAndCloseALoopPastTheirFeature()
    {
        var c = w.Course;
        Vector3 over = new Vector3(-1020f, 0f, -10547f), under = new Vector3(8564f, 0f, 4743f), veksoe = (c.VeksoeTracks()[0][0] + c.VeksoeTracks()[0][6]) * 0.5f;
        foreach (int r in AreaChoice.Udgivet)
        {
            var go = new GameObject("Prøverytter");
            var f = go.AddComponent<CourseFollower>();
            f.course = c;
            RouteChoice.Apply(r, f, c);
            Assert.True(f.PlanRoute(out Vector3[] pts, out float len), "rute " + r);
            Assert.InRange(len, 5000f, 40000f);
            Assert.True(Flat(pts[0], pts[pts.Length - 1]) < 15f, "rute " + r + " lukker ikke");
            w.H.Frames(1);
            // the rider starts at the route's start: on the main loop at the finish for route 3, else on a side road
            Assert.True(Flat(f.RoadPoint, pts[0]) < 2f, "rute " + r + " start " + f.RoadPoint + " plan " + pts[0]);
            Assert.Equal(r == 3, f.PathIndex == 0);
            if (r == 3) Assert.True(MinDist(pts, c.GetPosition(c.FinishS)) < 5f);
            if (r == 5) Assert.True(MinDist(pts, under) < 10f, "rute 5 under motorvejen");
            if (r == 9) Assert.True(MinDist(pts, over) < 10f && pts.Any(p => p.x < -4900f), "rute 9 over flyvepladsen og DHM");
            if (r == 8) Assert.True(MinDist(pts, veksoe) < 200f, "rute 8 forbi Veksø");
            Object.Destroy(go);
        }
        w.H.Frames(1);
        Assert.Equal(0, w.H.Exceptions);
    }

    [Fact]
    public void Plan_SteersTheTurnOntoKrogager()
    {
        // route 3's plan turns off the main loop onto the Afst core (path 1) at Slæggerupvej; straight on is the default
        var c = w.Course;
        var f = w.Rider;
        Assert.True(c.LandArmPath("Afst", out Vector3[] afst, out _));
        float sIn = c.NearestS(afst[0].x, afst[0].z);
        f.simulatePower = false;
        f.speedKmh = 100f;
        for (int i = 0; i < 200 && !f.JumpTo(0, sIn - 80f, 1); i++) w.H.Frames(1);
        int frames = 0;
        while (f.PathIndex != 1 && frames++ < 300) w.H.Frames(1);
        Assert.Equal(1, f.PathIndex);
        Assert.Equal(1, f.Direction);
        f.simulatePower = true;
    }

    [Fact]
    public void MainTrack_WrapsAnyArcLengthAndProjectsBack()
    {
        var c = w.Course;
        float L = c.TotalLength;
        foreach (float s in new[] { -L - 3f, -7f, 0f, 5f, L * 0.5f, L - 1f, L + 7f, 3f * L + 123f })
        {
            float r = Mathf.Repeat(s, L);
            Assert.True((c.GetPosition(s) - c.GetPosition(r)).magnitude < 0.01f, "s " + s);
            Assert.Equal(c.GetGradePercent(r), c.GetGradePercent(s), 2);
            Assert.Equal(c.RideLateral(r, 1, 1.5f), c.RideLateral(s, 1, 1.5f), 3);
            Assert.Equal(c.PavedExtent(r, -1), c.PavedExtent(s, -1), 3);
            // NearestS gives the arc length back, in [0, L), also 2 m beside the centre line
            Vector3 p = c.GetPosition(s), t = c.GetPosition(s + 1f) - c.GetPosition(s - 1f);
            foreach (float side in new[] { 0f, 2f, -2f })
            {
                float n = c.NearestS(p.x + t.normalized.z * side, p.z - t.normalized.x * side);
                Assert.InRange(n, 0f, L);
                float d = Mathf.Abs(n - r);
                Assert.True(Mathf.Min(d, L - d) < 0.5f, "s " + s + " side " + side + ": " + n);
            }
        }
        // the loop is closed: the last metre joins the first, and the lanes lie right of the riding direction
        Assert.InRange(Flat(c.GetPosition(L - 0.5f), c.GetPosition(0.5f)), 0.9f, 1.1f);
        Assert.True(c.RideLateral(100f, 1, 1.5f) > 0f && c.RideLateral(100f, -1, 1.5f) < 0f);
    }

    [Fact]
    public void Surfaces_PavedWidthsHeightsJunctionsAndTunnel()
    {
        var c = w.Course;
        // main loop at s 3500 (no junction near): paved to 3.25 m each side, not an arm
        Vector3 p = c.GetPosition(3500f), t = (c.GetPosition(3501f) - c.GetPosition(3499f)).normalized;
        System.Func<Vector3, Vector3, float, Vector3> side = (q, d, o) => new Vector3(q.x + d.z * o, 0f, q.z - d.x * o);
        Assert.True(c.RidePaved(p.x, p.z) && !c.LandArmPaved(p.x, p.z));
        Assert.True(c.RidePaved(side(p, t, 3f).x, side(p, t, 3f).z) && c.RidePaved(side(p, t, -3f).x, side(p, t, -3f).z));
        Assert.False(c.RidePaved(side(p, t, 3.6f).x, side(p, t, 3.6f).z));
        Assert.Equal(p.y, c.RoadSurfaceY(p.x, p.z), 2);
        // an arm (Lang, half width 3.0) away from its junctions
        Assert.True(c.LandArmPath("Lang", out Vector3[] lang, out float width));
        Assert.InRange(width, 5.9f, 6.5f);
        Vector3 a = lang[lang.Length / 3], d = (lang[lang.Length / 3 + 1] - lang[lang.Length / 3 - 1]).normalized;
        Vector3 in2 = side(a, d, 2.8f), out2 = side(a, d, 3.4f);
        Assert.True(c.LandArmPaved(a.x, a.z) && c.RidePaved(a.x, a.z) && c.LandArmPaved(in2.x, in2.z));
        Assert.False(c.LandArmPaved(out2.x, out2.z) || c.RidePaved(out2.x, out2.z));
        Assert.True(c.LandArmPaved(out2.x, out2.z, 1f));
        Assert.False(c.LandArmPavedStrict(in2.x, in2.z));
        Assert.True(c.LandArmSurface(a.x, a.z, out float ay));
        Assert.Equal(a.y, ay, 2);
        Assert.Equal(a.y, c.RoadSurfaceY(in2.x, in2.z), 1);
        // off every road the surface is the natural ground
        Vector3 far = side(a, d, 60f);
        Assert.False(c.LandArmSurface(far.x, far.z, out _));
        Assert.Equal(c.GroundNoCut(far.x, far.z), c.RoadSurfaceY(far.x, far.z), 3);
        // the mouth of a junction is paved between the roads, open land is not
        Assert.True(c.LandArmPath("Hvst", out Vector3[] hv, out _));
        Vector3 mouth = side(hv[0], (hv[2] - hv[0]).normalized, 5f) + (hv[2] - hv[0]).normalized * 4.5f;
        Assert.True(c.LandJunctionPaved(mouth.x, mouth.z) && c.RidePaved(mouth.x, mouth.z));
        Assert.False(c.LandJunctionPaved(far.x, far.z));
        // the underpass below the motorway: inside with its floor height, not beside it; the natural ground is
        // cut just below its floor, beside it the embankment stands
        Assert.True(c.InTunnel(8564f, 4743f, out float fy));
        Assert.InRange(fy, 25.7f, 27.5f);
        Assert.False(c.InTunnel(8600f, 4743f, out _));
        Assert.InRange(c.RoadSurfaceY(8564f, 4743f) - fy, -0.05f, 0.05f);
        Assert.InRange(fy - c.GroundNoCut(8564f, 4743f), 0.1f, 0.5f);
        Assert.True(c.GroundNoCut(8600f, 4741f) > fy + 2f);
    }

    [Fact]
    public void ArmExtras_IslandAndTwoMinusOneOnLang()
    {
        var c = w.Course;
        Assert.True(c.ArmHalfWidths("Lang", 1220f, out float l, out float r));
        Assert.Equal(4f, r, 2);
        // riding forward (side -1) round the island (half width 1): midway between its edge and the road edge
        Assert.True(c.ArmIslandLane("Lang", 1220f, -1, out float lane, out float wgt));
        Assert.Equal(2.5f, lane, 2);
        Assert.Equal(1f, wgt, 2);
        Assert.True(c.ArmIslandClear("Lang", 1220f, 1, out float min, out _));
        Assert.Equal(1.6f, min, 2);
        Assert.True(c.ArmIslandLane("Lang", 1192.5f, -1, out _, out wgt));
        Assert.Equal(0.5f, wgt, 2);
        Assert.False(c.ArmIslandLane("Lang", 1300f, -1, out _, out _) || c.ArmIslandLane("Hvst", 1220f, -1, out _, out _));
        Assert.True(c.ArmTwoMinusOne("Lang", 3000f));
        Assert.False(c.ArmTwoMinusOne("Lang", 1000f) || c.ArmTwoMinusOne("Hvst", 3000f));
        Assert.False(c.ArmHalfWidths("Ingen", 0f, out _, out _) || c.LandArmPath("Ingen", out _, out _));
    }

    [Fact]
    public void WorldOrigin_KeepsPlacedThingsWhereTheyAre()
    {
        var go = new GameObject("Pæl");
        var p = new Vector3(100f, 30f, 200f);
        go.transform.position = WorldOrigin.ToUnity(p);
        Vector3 before = WorldOrigin.Offset;
        WorldOrigin.MoveTo(new Vector3(5000f, 0f, -3000f));
        Assert.Equal(new Vector3(5000f, 0f, -3000f), WorldOrigin.Offset);
        Assert.True((WorldOrigin.ToData(go.transform.position) - p).magnitude < 0.01f);
        // Follow recentres only once the rider is more than 1 km from the origin
        WorldOrigin.Follow(new Vector3(5900f, 0f, -3000f));
        Assert.Equal(new Vector3(5000f, 0f, -3000f), WorldOrigin.Offset);
        WorldOrigin.Follow(new Vector3(6100f, 0f, -3000f));
        Assert.Equal(new Vector3(6100f, 0f, -3000f), WorldOrigin.Offset);
        Assert.True((WorldOrigin.ToData(go.transform.position) - p).magnitude < 0.01f);
        WorldOrigin.MoveTo(before);
        Object.Destroy(go);
    }
}

// Starts of their own: the stored route decides the route ridden.
public class CourseStartTests
{
    static float Flat(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;

    [Fact]
    public void StoredRoute_UnreleasedFallsBackTo3_SceneLoadStartsTheStoredRoute()
    {
        using (var h = CourseTests.StartRoute(10))
        {
            h.Frames(2);
            var c = Object.FindFirstObjectByType<CourseBuilder>();
            var f = Object.FindFirstObjectByType<CourseFollower>();
            Assert.Equal(3, c.Plan);
            Assert.Equal(0, f.PathIndex);
            Assert.True(Flat(f.RoadPoint, c.GetPosition(c.FinishS)) < 2f);
            Assert.True(f.PlanRoute(out _, out float len));
            Assert.InRange(len, 9500f, 10500f);
            // a new stored route and a scene load (as the photo session does): the new course rides route 9 from Ostr
            UserStore.Route = 9;
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            h.Frames(3);
            c = Object.FindObjectsByType<CourseBuilder>(FindObjectsSortMode.None).Single();
            f = Object.FindObjectsByType<CourseFollower>(FindObjectsSortMode.None).Single();
            Assert.Equal(9, c.Plan);
            Assert.Equal(3, c.route);
            Assert.True(f.PathIndex >= 10, "på Ostr: sti " + f.PathIndex);
            Assert.Contains(h.Log, l => l.StartsWith("Start på Ostr"));
            Assert.Equal(0, h.Exceptions);
        }
    }
}
