/* Tests for the jobs without a test elsewhere (U-turn, camera views, screenshot, HUD, finish crowd,
 * distance hiding, rider's look, rider profiles, startup timing, geo conversion, terrain), for a U-turn
 * at a junction gate and for a photo run without a route. One start of route 3, with a rider profile in
 * Brugere/brugere.json, serves the tests of JobTests but the gate U-turn's, which starts its own; the keys
 * go in through the player's loop.
 * Two legs in one turn class have no test: no junction of this edition's data has two legs in one turn
 * class, so the test would pass either way. */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Route 3 at 10 frames a second, the stored rider "test" with a red bike (3) and a purple jersey (7).
public sealed class RiderRun : IDisposable
{
    public readonly Harness H;
    public RiderRun()
    {
        H = new Harness(o => o.Fps = 10);
        Directory.CreateDirectory(H.In("Brugere"));
        File.WriteAllText(H.In("Brugere", "brugere.json"),
            "{\"route\": 3, \"last\": \"test\", \"users\": [{\"id\": \"test\", \"name\": \"Test\", \"lookBike\": 3, \"lookJersey\": 7}]}");
        H.Begin();
        H.Frames(3);
    }
    public void Dispose() => H.Dispose();
}

public class JobTests : IClassFixture<RiderRun>
{
    readonly Harness h;
    public JobTests(RiderRun run) { h = run.H; }

    static CourseBuilder Course => Object.FindFirstObjectByType<CourseBuilder>();
    static CourseFollower Rider => Object.FindObjectsByType<CourseFollower>(FindObjectsSortMode.None).First(f => f.name == "Rytter");
    static float Flat(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;
    static Vector3 Data(Transform t) => WorldOrigin.ToData(t.position);
    static Vector3 Level(Vector3 v) => new Vector3(v.x, 0f, v.z).normalized;

    // Puts the rider on a path at s riding d at a constant speed; waits out a running U-turn or bend first.
    CourseFollower Ride(int path, float s, int d, float kmh) => Ride(h, path, s, d, kmh);
    static CourseFollower Ride(Harness h, int path, float s, int d, float kmh)
    {
        var f = Rider;
        f.simulatePower = false;
        f.speedKmh = kmh;
        int i = 0;
        while (!f.JumpTo(path, s, d) && i++ < 100) h.Frames(1);
        Assert.True(i <= 100, "JumpTo refused");
        h.Frames(1);
        return f;
    }

    [Fact]
    public void UTurn_UKeyTurnsTheRiderRoundInAbout3Seconds()
    {
        var f = Ride(0, 3000f, 1, 36f);
        h.Frames(5);
        Vector3 fwd = Level(f.transform.forward), right = new Vector3(fwd.z, 0f, -fwd.x);
        Assert.True(Vector3.Dot(Data(f.transform) - f.RoadPoint, right) > 0.5f);     // in the right lane
        h.Press("u");
        h.Frames(30);
        Assert.True(f.Turning && f.Direction == 1);
        h.Frames(4);                                                                  // 3.4 s after the press
        Assert.False(f.Turning);
        Assert.Equal(-1, f.Direction);
        float s = f.distanceMeters;
        h.Frames(10);
        Assert.InRange(s - f.distanceMeters, 9f, 11f);                                // rides back at 10 m/s
        Assert.True(Vector3.Dot(Level(f.transform.forward), fwd) < -0.95f);
        Assert.True(Vector3.Dot(Data(f.transform) - f.RoadPoint, right) < -0.5f);     // in the other lane
    }

    // A U-turn whose first half crosses a junction gate (route 3 turns onto Krogager there) or
    // the Gren branch's entry (riding backwards) builds no bend: the rider turns on the road and rides back.
    // A start of its own: a rider left on a bend is out of JumpTo's reach.
    public class UTurnAtGate
    {
        [Fact]
        public void UTurn_JustBeforeAGateOrTheBranch_RidesBackOnTheRoad()
        {
            using var h = Harness.Start(o => o.Fps = 10);
            h.Frames(3);
            var c = Course;
            Assert.True(c.LandArmPath("Afst", out Vector3[] afst, out _));
            float gate = c.NearestS(afst[0].x, afst[0].z) - 14f;                          // CourseFollower.Gate
            var m = h.Log.Select(l => Regex.Match(l, @"^Gren klar: \d+ m, fra s (\d+) til \d+")).First(x => x.Success);
            float grenIn = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            foreach (var (s, d) in new[] { (gate, 1), (grenIn, -1) })
            {
                var f = Ride(h, 0, s - d * 30.5f, d, 36f);
                h.Frames(26);                                                             // 3.5 m before it
                h.Press("u");
                h.Seconds(4f);
                Assert.False(f.Turning);
                Assert.Equal(0, f.PathIndex);
                Assert.Equal(-d, f.Direction);
                float before = f.distanceMeters;
                h.Frames(5);
                Assert.InRange((before - f.distanceMeters) * d, 4.5f, 5.5f);
                Assert.True(d * (s - f.distanceMeters) > 5f, "s " + f.distanceMeters);
                Assert.True(Flat(f.RoadPoint, c.GetPosition(f.distanceMeters)) < 0.5f);
                Assert.True(Flat(Data(f.transform), f.RoadPoint) < 3f);
            }
            Assert.Equal(0, h.Exceptions);
        }
    }

    [Fact]
    public void CameraViews_CKeyCyclesSevenViewsRoundTheRider()
    {
        var f = Ride(0, 3000f, 1, 0f);
        // the eye relative to the rider (x right, y up, z ahead) and the camera's view direction likewise
        var eye = new List<Vector3>();
        var look = new List<Vector3>();
        for (int v = 0; v <= 7; v++)
        {
            if (v > 0) h.Press("c");
            h.Frames(12);
            Vector3 fwd = Level(f.transform.forward), right = new Vector3(fwd.z, 0f, -fwd.x);
            Transform cam = Camera.main.transform;
            Vector3 o = cam.position - f.transform.position, l = cam.forward;
            eye.Add(new Vector3(Vector3.Dot(o, right), o.y, Vector3.Dot(o, fwd)));
            look.Add(new Vector3(Vector3.Dot(l, right), l.y, Vector3.Dot(l, fwd)));
        }
        for (int v = 1; v < 7; v++)
            for (int u = 0; u < v; u++)
                Assert.True((eye[v] - eye[u]).magnitude > 0.5f, "view " + v + " = view " + u);
        Assert.True((eye[7] - eye[0]).magnitude < 0.05f && (look[7] - look[0]).magnitude < 0.01f);   // round again
        Assert.True(eye[0].z < -3f && eye[0].y > 1f && look[0].z > 0.8f);             // behind
        Assert.True(eye[1].x > 2f);                                                   // from the side
        Assert.True(eye[2].z > 3f && look[2].z < -0.8f);                              // from the front
        Assert.True(eye[5].magnitude < 1.2f && look[5].z > 0.95f);                    // the rider's eyes
        Assert.True(eye[6].y > 3f && eye[6].z < -5f);                                 // drone
    }

    [Fact]
    public void Screenshot_KKeySavesAPngAndALine_GemtOnScreen()
    {
        var f = Ride(0, 3000f, 1, 0f);
        var view = typeof(CourseFollower).GetField("camMode", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int i = 0; i < 7 && (int)view.GetValue(f) != 0; i++) { h.Press("c"); h.Frames(1); }    // back to the first view, from behind
        string dir = h.In("persistent", "screenshots");
        h.Press("k");
        h.Frames(1);
        string png = Directory.GetFiles(dir, "*.png").Single();
        var line = File.ReadAllLines(Path.Combine(dir, "_skud.txt")).Single();
        var m = Regex.Match(line, @"^(tester_\d{6}_\d\d) x=(\S+) z=(\S+) y=\S+ retning=(\d+) kamera=Bagfra s=(\d+) km=\S+ \d{4}-\d\d-\d\d \d\d:\d\d:\d\d$");
        Assert.True(m.Success, line);
        Assert.Equal(m.Groups[1].Value + ".png", Path.GetFileName(png));
        var ci = CultureInfo.InvariantCulture;
        Vector3 p = Data(f.transform), fwd = Level(f.transform.forward);
        Assert.True(Flat(p, new Vector3(float.Parse(m.Groups[2].Value, ci), 0f, float.Parse(m.Groups[3].Value, ci))) < 0.2f);
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(float.Parse(m.Groups[4].Value, ci), Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg)), 0f, 1f);
        Assert.Equal(3000f, float.Parse(m.Groups[5].Value, ci), 0);
        Assert.Contains("Gemt: " + m.Groups[1].Value, h.Gui);
        h.Seconds(2.5f);
        Assert.DoesNotContain("Gemt", h.Gui);
        // a second shot gets the next number; a file where the folder should be: the failure is shown
        h.Press("k");
        h.Frames(1);
        Assert.Equal(2, Directory.GetFiles(dir, "*.png").Length);
        Assert.Contains("_01 x=", File.ReadAllLines(Path.Combine(dir, "_skud.txt"))[1]);
        Directory.Delete(dir, true);
        File.WriteAllText(dir, "");
        h.Press("k");
        h.Frames(1);
        File.Delete(dir);
        Assert.Contains(h.Gui.Split('\n'), l => l.StartsWith("Screenshot fejlede: "));
    }

    [Fact]
    public void Hud_MinimapTurnsWithTheRider_ProfileAndDistanceToFinish()
    {
        var c = Course;
        var hud = Object.FindFirstObjectByType<CourseHud>();
        var heading = typeof(CourseHud).GetField("heading", BindingFlags.NonPublic | BindingFlags.Instance);
        // the map's turn: -90 - atan2(-fwd.z, fwd.x), i.e. minus the compass heading of the ride
        float Aim(CourseFollower r) { Vector3 v = Level(r.transform.forward); return -90f - Mathf.Atan2(-v.z, v.x) * Mathf.Rad2Deg; }
        string Line(string start) => h.Gui.Split('\n').Single(l => l.StartsWith(start));
        var da = CultureInfo.GetCultureInfo("da-DK");

        // on route 3, 3 km into it: the distance left of the planned route, the next 5 km's profile
        var f = Ride(0, 3000f, 1, 36f);
        h.Frames(30);
        Assert.True(f.PlanRoute(out _, out float len));
        var left = Regex.Match(Line("Tilbage til mål"), @"^Tilbage til mål   (\d+,\d) km$");
        Assert.True(left.Success, Line("Tilbage til mål"));
        Assert.InRange(float.Parse(left.Groups[1].Value, da) - (len - f.distanceMeters) / 1000f, -0.07f, 0.07f);
        var prof = Regex.Match(Line("Næste 5 km"), @"^Næste 5 km   (-?\d+) – (-?\d+) m$");
        Assert.True(prof.Success);
        Assert.InRange(f.RoadPoint.y, float.Parse(prof.Groups[1].Value), float.Parse(prof.Groups[2].Value));
        float h0 = (float)heading.GetValue(hud);
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(h0, Aim(f))), 0f, 5f);

        // riding the other way: the map turns round
        f = Ride(0, 3000f, -1, 36f);
        h.Frames(30);
        float h1 = (float)heading.GetValue(hud);
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(h1, Aim(f))), 0f, 5f);
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(h1, h0)), 170f, 180f);
        // off the route (Hvst): the way back is counted, the profile runs to the next junction (Gmag's start)
        f = Ride(4, 3000f, 1, 36f);
        h.Frames(30);
        Assert.EndsWith("km   (uden for ruten)", Line("Tilbage til mål"));
        var next = Regex.Match(Line("Til næste kryds"), @"^Til næste kryds   (\d+[.,]\d) km");
        Assert.True(next.Success, Line("Til næste kryds"));
        Assert.True(f.AheadToJunction(out Vector3[] ahead, out float toNext, out _));
        Assert.True(Flat(ahead[ahead.Length - 1], new Vector3(-1301.1f, 0f, 2656.2f)) < 1f);
        Assert.InRange(float.Parse(next.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture) - toNext / 1000f, -0.07f, 0.07f);
        Assert.Contains("N", h.Gui.Split('\n'));
    }

    [Fact]
    public void FinishCrowd_WavesOnBothSidesOfTheFinish()
    {
        var c = Course;
        var crowd = c.GetComponentsInChildren<FinishCrowd>().Single(fc => fc.name == "Tilskuere");
        var people = crowd.transform.Cast<Transform>().ToList();
        Assert.True(people.Count >= 20, "tilskuere " + people.Count);
        var sides = new HashSet<int>();
        foreach (var t in people)
        {
            Vector3 p = Data(t);
            float s = c.NearestS(p.x, p.z), along = Mathf.Repeat(s - c.FinishS + c.TotalLength * 0.5f, c.TotalLength) - c.TotalLength * 0.5f;
            Assert.InRange(along, -c.FinishBefore - 1f, 13f);
            Vector3 q = c.GetPosition(s), tg = c.GetPosition(s + 1f) - c.GetPosition(s - 1f);
            float side = (p.x - q.x) * tg.normalized.z - (p.z - q.z) * tg.normalized.x;
            Assert.InRange(Mathf.Abs(side), 4.5f, 6f);                                // beside the road
            Assert.InRange(p.y - c.RoadSurfaceY(p.x, p.z), -0.05f, 0.05f);            // on the ground
            sides.Add(Math.Sign(side));
        }
        Assert.Equal(2, sides.Count);
        // every face of the body and arm meshes faces out of the figure: the face normals of a closed
        // surface sum to nothing, and it encloses a positive volume
        foreach (var m in crowd.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).Distinct())
        {
            Vector3[] v = m.vertices; int[] t = m.triangles;
            Vector3 sum = Vector3.zero; float area = 0f, vol = 0f;
            for (int i = 0; i < t.Length; i += 3)
            {
                Vector3 n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                sum += n; area += n.magnitude; vol += Vector3.Dot(v[t[i]], n);
            }
            Assert.True(sum.magnitude < 1e-3f * area && vol > 0f, m.name);
        }
        // the arms wave: the right arm raised (150° ± 25°) and moving
        var arms = crowd.GetComponentsInChildren<Transform>().Where(t => t.name == "ArmH").ToList();
        Assert.Equal(people.Count, arms.Count);
        var before = arms.Select(a => a.localRotation).ToList();
        h.Frames(1);
        for (int i = 0; i < arms.Count; i++)
        {
            Assert.InRange(arms[i].localEulerAngles.z, 124f, 176f);
            Assert.True(Angle(before[i], arms[i].localRotation) > 0.5f, "arm " + i + " still");
        }
    }

    [Fact]
    public void DistanceHiding_FarOffNearOn_AlwaysOnDuringAPhotoRun()
    {
        // AfstandSkjul keeps its "recording?" answer a second in statics; a fresh player starts without one
        typeof(AfstandSkjul).GetField("optT", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1f);
        var c = Course;
        var hidden = c.GetComponentsInChildren<AfstandSkjul>(true).Select(a => a.GetComponent<Renderer>()).ToList();
        Assert.NotEmpty(hidden);
        float Dist(Renderer r)
        {
            Vector3 cam = Camera.main.transform.position;
            return Mathf.Sqrt(r.bounds.SqrDistance(new Vector3(cam.x, r.bounds.center.y, cam.z)));
        }
        // at the closed road's two ends (Hdld A, B, 800 m apart) in turn: the near end shows, the far end not
        foreach (float s in new[] { 469f, 1281f, 469f })
        {
            Ride(0, s, 1, 0f);
            h.Frames(5);
            var near = hidden.Where(r => Dist(r) < 470f).ToList();
            var far = hidden.Where(r => Dist(r) > 550f).ToList();
            Assert.NotEmpty(near);
            Assert.NotEmpty(far);
            Assert.All(near, r => Assert.True(r.enabled));
            Assert.All(far, r => Assert.False(r.enabled));
        }
        var foto = new GameObject("KrydsFoto");
        h.Frames(13);
        Assert.All(hidden, r => Assert.True(r.enabled));
        Object.Destroy(foto);
        h.Frames(13);
        Assert.Contains(hidden, r => !r.enabled);
    }

    [Fact]
    public void RiderLook_ProfileColoursOnTheBuiltModel_WheelsCrankAndLegsMove()
    {
        var f = Ride(0, 3000f, 1, 18f);
        var br = f.GetComponentInChildren<BikeRider>();
        Color frame = UserStore.BikeColors[3].c, jersey = UserStore.JerseyColors[7].c;
        Assert.Equal(frame, br.frameColor);
        Assert.Equal(jersey, br.jerseyColor);
        // Python without the baked model (no Resources/Rytter in this edition): the runtime build, in those colours
        Assert.Null(GameObject.Find("ChatGPTRytter"));
        var body = br.GetComponentsInChildren<MeshFilter>().Single(m => m.name == "Krop").sharedMesh;
        Assert.Equal("KropOgStel", body.name);
        bool Has(Color want) => body.colors.Any(k => Mathf.Abs(k.r - want.r) < 0.05f && Mathf.Abs(k.g - want.g) < 0.05f && Mathf.Abs(k.b - want.b) < 0.05f);
        Assert.True(Has(frame) && Has(jersey));
        // at 5 m/s: wheels, crank and legs move every frame, the wheels and crank turn the same way
        var parts = new[] { "Baghjul", "Forhjul", "Kaedeblad", "Laar", "Underben" }
            .Select(n => br.GetComponentsInChildren<Transform>().First(t => t.name == n)).ToList();
        var r0 = parts.Select(p => p.localRotation).ToList();
        h.Frames(1);
        for (int i = 0; i < parts.Count; i++)
            Assert.True(Angle(r0[i], parts[i].localRotation) > 1f, parts[i].name + " still");
        Assert.True(Vector3.Dot(Rot(r0[0], parts[0]), Rot(r0[2], parts[2])) > 0f);
        // indices out of the tables (a hand-edited file) clamp to their ends
        var odd = new UserStore.User { lookBike = 99, lookJersey = -1, lookRider = 1 };
        UserStore.ApplyLook(odd, br);
        Assert.Equal(UserStore.BikeColors[UserStore.BikeColors.Length - 1].c, br.frameColor);
        Assert.Equal(UserStore.JerseyColors[0].c, br.jerseyColor);
        Assert.True(br.female);
    }

    // Degrees between two rotations; the turn from a to b's rotation as its axis times sin(angle / 2)
    static float Angle(Quaternion a, Quaternion b) => 2f * Mathf.Acos(Mathf.Min(1f, Mathf.Abs(Quaternion.Dot(a, b)))) * Mathf.Rad2Deg;
    static Vector3 Rot(Quaternion a, Transform b)
    {
        Quaternion q = Quaternion.Inverse(a) * b.localRotation;
        return new Vector3(q.x, q.y, q.z) * (q.w < 0f ? -1f : 1f);
    }

    [Fact]
    public void Profiles_SeededAddRemoveLast_ZonesWorkouts_HandEditedFile()
    {
        string file = h.In("Brugere", "brugere.json");
        // no file: two seeded riders, each with the example workout, written to the file
        File.Delete(file);
        Harness.ForgetStore();
        Assert.Equal(new[] { "jaldelix", "soen" }, UserStore.Users.Select(u => u.id));
        Assert.Contains("\"soen\"", File.ReadAllText(file));
        var segs = UserStore.Segments(UserStore.SelectedWorkout(UserStore.Users[0]) ?? UserStore.Users[0].workouts.Single());
        Assert.Equal(20, segs.Count);                                             // warm-up, 6 x 3 steps, cool-down
        Assert.Equal(1920f, UserStore.TotalSec(segs));
        Assert.Equal(("32:00", "1:02:05", "1:00", "0:00"), (UserStore.Clock(1920f), UserStore.Clock(3725f), UserStore.Clock(59.2f), UserStore.Clock(-3f)));
        // a workout: a repeat with no reps runs once, a step of no seconds is skipped
        var wo = new UserStore.Workout();
        wo.blocks.Add(new UserStore.WBlock { kind = UserStore.Steady, sec = 300, w = 200, w2 = 999 });
        var rep = new UserStore.WBlock { kind = UserStore.Repeat, reps = 0 };
        rep.steps.Add(new UserStore.WStep { sec = 60, w = 300 });
        rep.steps.Add(new UserStore.WStep { sec = 0, w = 100 });
        wo.blocks.Add(rep);
        wo.blocks.Add(new UserStore.WBlock { kind = UserStore.CoolDown, sec = 120, w = 150, w2 = 100 });
        segs = UserStore.Segments(wo);
        Assert.Equal(new[] { (0f, 200, 200), (300f, 300, 300), (360f, 150, 100) }, segs.Select(g => (g.t0, g.w0, g.w1)));
        Assert.Equal(480f, UserStore.TotalSec(segs));

        // add (ids from the name, numbered on), a blank name adds nobody; the last rider is kept by id
        var look = new UserStore.User { lookBike = 4, lookHair = 2 };
        Assert.Equal("soen2", UserStore.Add("Søn").id);
        Assert.Equal("soen3", UserStore.Add(" Søn ", look).id);
        Assert.Null(UserStore.Add("   "));
        UserStore.SetLast(UserStore.Users.Last());
        Harness.ForgetStore();                                                // read back from the file
        var last = UserStore.CurrentOrLast();
        Assert.Equal(("soen3", "Søn", 4, 2, 1), (last.id, last.name, last.lookBike, last.lookHair, last.workouts.Count));
        UserStore.Remove(last);
        Assert.Equal(3, UserStore.Users.Count);
        Assert.Equal("jaldelix", UserStore.CurrentOrLast().id);

        // zones: power from the FTP, pulse from the maximum
        var u = UserStore.Users[0];
        Assert.Equal(0, UserStore.PowerZone(u, 190f));
        u.ftp = 200;
        Assert.Equal((1, 4, 7), (UserStore.PowerZone(u, 100f), UserStore.PowerZone(u, 190f), UserStore.PowerZone(u, 400f)));
        Assert.Equal(0, UserStore.HrZone(u, 140f));
        u.maxHr = 190;
        UserStore.DefaultHrZones(u);
        Assert.Equal((1, 3, 5), (UserStore.HrZone(u, 114f), UserStore.HrZone(u, 140f), UserStore.HrZone(u, 200f)));

        // a hand-edited file without the users list: seeded riders; a Copenhagen route is locked
        File.WriteAllText(file, "{\"last\": \"ingen\"}");
        Harness.ForgetStore();
        Assert.Equal(2, UserStore.Users.Count);
        Assert.Equal("jaldelix", UserStore.CurrentOrLast().id);
        UserStore.Route = 1;                                                      // Copenhagen: locked
        Assert.Equal(3, UserStore.Route);
        // a broken file (partly written): started over, and the file is kept as it is
        File.WriteAllText(file, "{\"route\": 5, \"users\": [");
        Harness.ForgetStore();
        Assert.Equal(2, UserStore.Users.Count);
        Assert.Equal(3, UserStore.Route);
        UserStore.Add("Ny");
        Assert.Equal("{\"route\": 5, \"users\": [", File.ReadAllText(file));
    }

    [Fact]
    public void StartupTiming_StarttidHasEachStep()
    {
        string file = h.In("persistent", "starttid.txt");
        string last = "første område omkring kameraet bygget (lidt ad gangen)";
        for (int i = 0; i < 300 && !File.ReadAllText(file).Contains(last); i++) h.Frames(1);
        var lines = File.ReadAllLines(file);
        Assert.Matches(@"^Opstart \d\d-\d\d-\d{4} \d\d:\d\d:\d\d$", lines[0]);
        var steps = lines.Skip(1).Select(l => Regex.Match(l, @"^(.+): \d+[.,]\d s \(i alt \d+[.,]\d s\)$")).ToList();
        Assert.All(steps, m => Assert.True(m.Success, m.Value));
        Assert.Equal(new[] { "VoxelWorld forberedt", "VoxelWorld afstandsnet", "VoxelWorld jord", "VoxelWorld huse", "VoxelWorld træer og hække", last },
            steps.Select(m => m.Groups[1].Value));
        Assert.Equal(6, h.Log.Count(l => l.StartsWith("Starttid - ")));
    }

    [Fact]
    public void Geo_MetresToLatitudeLongitudeAndBack()
    {
        // 1 km along each axis is 1 km on the sphere (R 6371008.8 m) at the edition's latitude
        static double Metres(double lat0, double lon0, double lat1, double lon1)
        {
            double r = Math.PI / 180.0, a = Math.Pow(Math.Sin((lat1 - lat0) * r / 2), 2) + Math.Cos(lat0 * r) * Math.Cos(lat1 * r) * Math.Pow(Math.Sin((lon1 - lon0) * r / 2), 2);
            return 2 * 6371008.8 * Math.Asin(Math.Sqrt(a));
        }
        foreach (var (x, z) in new[] { (808f, -1122.6f), (-5400f, -7800f) })
        {
            TierenGeo.ToLatLon(x, z, out double lat, out double lon);
            Assert.InRange(lat, 55.5, 55.8);
            Assert.InRange(lon, 11.9, 12.4);
            TierenGeo.FromLatLon(lat, lon, out float bx, out float bz);
            Assert.InRange(Math.Abs(bx - x) + Math.Abs(bz - z), 0.0, 0.01);
            TierenGeo.ToLatLon(x + 1000f, z, out double late, out double lone);
            TierenGeo.ToLatLon(x, z + 1000f, out double latn, out double lonn);
            Assert.InRange(Metres(lat, lon, late, lone), 995.0, 1005.0);
            Assert.InRange(Metres(lat, lon, latn, lonn), 999.0, 1001.0);
            Assert.True(late == lat && lone > lon && latn > lat && lonn == lon);
        }
        FrederiksbergGeo.ToLatLon(0f, 0f, out double fl, out double fo);
        FrederiksbergGeo.ToLatLon(1000f, 1000f, out double fl1, out double fo1);
        Assert.InRange(Metres(fl, fo, fl1, fo1), 1410.0, 1418.0);
        Assert.True(fl1 > fl && fo1 > fo);
    }

    [Fact]
    public void Terrain_FarGroundFromTheHeightModel_GroundShapedAtTheMotorway()
    {
        var c = Course;
        // inside the terrain square the made-up relief; far west (x < -4800) the height model with its own hills
        Assert.Equal(DhmTerraen.Relief(0f, 0f), c.GroundNoCut(0f, 0f));
        Assert.True(DhmTerraen.Get(-9000f, -5000f, c.terrainCX, c.terrainCZ, c.terrainHalfSize, out float dh, out float dw));
        Assert.Equal(1f, dw);
        Assert.Equal(dh, c.GroundNoCut(-9000f, -5000f), 2);
        Assert.True(c.GroundNoCut(-9000f, -5000f) - DhmTerraen.Relief(-9000f, -5000f) > 1f);
        Assert.False(DhmTerraen.Get(-2000f, -2000f, c.terrainCX, c.terrainCZ, c.terrainHalfSize, out _, out _));
        // the motorway (west end, heading east, its north side positive): the ground under it 0.35 m below
        // the road, sloping 1:2 away from the verge and untouched 40 m out (the underpass: CourseTests)
        float x = HedeboMotorvej.X[7], z = HedeboMotorvej.Z[7], road = HedeboMotorvej.Y[7] - HedeboMotorvej.Drop;
        float edge = HedeboMotorvej.WL + HedeboMotorvej.Verge;
        Assert.True(road - DhmTerraen.Relief(x, z) > 2f);
        Assert.Equal(road, c.GroundNoCut(x, z), 2);
        Assert.Equal(road, c.GroundNoCut(x, z + edge - 0.1f), 2);
        Assert.Equal(road - 2f, c.GroundNoCut(x, z + edge + 4f), 1);
        Assert.Equal(DhmTerraen.Relief(x, z + edge + 41f), c.GroundNoCut(x, z + edge + 41f));
    }
}

// A photo run asking for the route's junctions when no route can be planned (the rider is
// switched off before the shots) still writes rutekryds.txt and _log.txt, deletes the request and quits.
public class PhotoNoRouteTests
{
    [Fact]
    public void Rutekryds_WithoutAPlannedRoute_StillLogsDeletesTheRequestAndQuits()
    {
        using var h = new Harness(o => { o.Args = new[] { "-krydsfoto" }; o.Fps = 5; });
        Directory.CreateDirectory(h.In("Tools", "kryds"));
        File.WriteAllText(h.In("Tools", "kryds", "foto_bestil.txt"), "rute 3\nrutekryds\n");
        h.Begin();
        h.Frames(5);
        GameObject.Find("Rytter").SetActive(false);
        Assert.False(h.Seconds(60), "the session did not quit");
        string dir = h.In("Tools", "kryds", "foto");
        Assert.Equal(new[] { "ingen fast rute" }, File.ReadAllLines(Path.Combine(dir, "rutekryds.txt")));
        Assert.StartsWith("nulpunkt ", File.ReadAllLines(Path.Combine(dir, "_log.txt"))[0]);
        Assert.Empty(Directory.GetFiles(dir, "*.png"));
        Assert.False(File.Exists(h.In("Tools", "kryds", "foto_bestil.txt")));
        Assert.Equal(0, h.Exceptions);
    }
}
