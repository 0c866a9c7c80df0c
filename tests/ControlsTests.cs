/* Tests for the rider's controls through the real start (route 3) and the player's loop: the arrow
 * keys at a junction take the rider onto the chosen road, among the arrows shown only; a connected stand-in
 * bike sets speed and cadence and its buttons change the view and turn the rider; the traffic follows the
 * route track, the oncoming cars against the rider's way and the cyclists in their lane's direction, a car slowing
 * for a cyclist ahead of it across the track's seam; the track wraps, finds the rider on the route only and
 * keeps the course's lanes; F8 and M cycle the model once per press. */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ControlsTests
{
    // Route 3 (a fresh store) at 10 frames a second.
    static Harness Start(Action<UnityPlayer.Options> setup = null)
    {
        var h = Harness.Start(o => { o.Fps = 10; setup?.Invoke(o); });
        h.Frames(2);
        return h;
    }
    static CourseFollower Rider(float kmh)
    {
        var f = UnityEngine.Object.FindFirstObjectByType<CourseFollower>();
        f.simulatePower = false;
        f.speedKmh = kmh;
        return f;
    }
    static void Until(Harness h, Func<bool> done, int frames)
    {
        for (int i = 0; i < frames && !done(); i++) h.Frames(1);
        Assert.True(done());
    }
    static float Flat(Vector3 a, Vector3 b) => new Vector2(a.x - b.x, a.z - b.z).magnitude;

    [Fact]
    public void ArrowKeys_TakeTheChosenRoad_AmongTheArrowsShown()
    {
        using var h = Start();
        var f = Rider(60f);
        Assert.True(f.JumpTo(0, 2440f, 1));         // 109 m before the Hvst junction's gate; route 3 goes straight on
        h.Frames(2);
        Assert.Contains("← Himmelev", h.Gui);
        Assert.Contains("↑ Soderup", h.Gui);
        Assert.Equal(0, JunctionArrows.Choice);
        h.Press("rightArrow"); h.Frames(2);
        Assert.Equal(0, JunctionArrows.Choice);     // no right arrow here
        h.Press("leftArrow"); h.Frames(2);
        h.Press("leftArrow"); h.Frames(2);
        Assert.Equal(-1, JunctionArrows.Choice);
        Until(h, () => f.PathIndex == 4, 100);      // onto Hvst
        Assert.False(JunctionArrows.Showing);
    }

    [Fact]
    public void Bike_SetsSpeedAndCadence_ShortPressChangesView_LongPressTurns()
    {
        using var h = Start(o => { o.Bike = new[] { 36f, 60f }; o.Presses.Add((40, "hoejre_forreste")); o.Presses.Add((60, "hoejre_forreste_lang")); });
        var f = Rider(20f);
        h.Frames(30);
        Assert.True(f.Live);
        Assert.InRange(f.SpeedMs, 9.9f, 10.1f);
        var ring = f.GetComponentsInChildren<Transform>().First(t => t.name == "Kaedeblad");
        var r0 = ring.localRotation;
        h.Frames(1);
        Assert.InRange(2.0 * Math.Acos(Math.Abs(Quaternion.Dot(r0, ring.localRotation))) * 180.0 / Math.PI, 35.5, 36.5);   // 60 rpm: 36° in a 0.1 s frame
        var cam = Camera.main.transform;
        Assert.InRange(Vector3.Dot(cam.position - f.transform.position, f.transform.right), -0.5f, 0.5f);   // behind
        h.Frames(17);                               // frame 50
        Assert.True(Vector3.Dot(cam.position - f.transform.position, f.transform.right) > 2f);   // from the side
        Assert.Equal(1, f.Direction);
        h.Frames(11);
        Assert.True(f.Turning);
        h.Seconds(4f);
        Assert.Equal(-1, f.Direction);
    }

    [Fact]
    public void Traffic_FollowsTheRouteTrack_WhichWrapsFindsTheRiderAndKeepsTheCourseLanes()
    {
        using var h = Start();
        var f = Rider(40f);
        var c = f.course;
        Assert.True(f.JumpTo(1, 100f, 1));          // the Afst core: route 3, off the main loop
        h.Seconds(90f);
        Assert.StartsWith("fast rute s", OncomingTraffic.Status);
        var tr = RouteTrack.For(f);
        Assert.False(tr.IsCourse);
        var along = Enumerable.Range(0, (int)tr.Length).Select(s => tr.Pos(s)).ToArray();
        var agents = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
            .Where(t => t.name == "ModkoerendeBil" || t.name == "TrafikCyklist").ToList();
        var traffic = agents.Select(t => WorldOrigin.ToData(t.position)).ToArray();
        Assert.NotEmpty(traffic);
        foreach (var p in traffic) Assert.True(along.Min(q => Flat(p, q)) < 4f);
        Assert.Contains(traffic, p => Flat(p, c.GetPosition(c.NearestS(p.x, p.z))) > 30f);
        // the rider rides the track forward: in a frame the oncoming cars move back along it, the cyclists
        // forward in its right lane (same direction, one at least) and back in its left (oncoming)
        h.Frames(1);
        Assert.Contains(agents, t => t.name == "ModkoerendeBil");
        int with = 0;
        for (int i = 0; i < agents.Count; i++)
        {
            Vector3 p = WorldOrigin.ToData(agents[i].position);
            int k = Enumerable.Range(0, along.Length - 1).OrderBy(j => Flat(p, along[j])).First();
            Vector3 t = along[k + 1] - along[k];
            float way = Vector3.Dot(p - traffic[i], t), side = Vector3.Dot(p - along[k], new Vector3(t.z, 0f, -t.x));
            Assert.True(agents[i].name == "ModkoerendeBil" ? way < -0.2f : way * side > 0f, agents[i].name + " " + way + " " + side);
            Vector3 o = N(t) * (side > 0f ? 0.3f : -0.3f);    // its lane keeps 0.3 m of asphalt outside it
            Assert.True(c.RidePaved(p.x + o.x, p.z + o.z), agents[i].name + " " + p);
            if (way > 0f) with++;
        }
        Assert.True(with > 0, "ingen cyklist i rytterens retning");
        // a car 15 m behind a slower cyclist going its way across the track's seam slows for it
        var ot = UnityEngine.Object.FindFirstObjectByType<OncomingTraffic>();
        var list = ((System.Collections.IList)typeof(OncomingTraffic).GetField("agents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ot)).Cast<object>().ToList();
        object Get(object a, string n) => a.GetType().GetField(n).GetValue(a);
        void Put(object a, string n, object v) => a.GetType().GetField(n).SetValue(a, v);
        object car = list.First(a => (bool)Get(a, "car")), cyc = list.First(a => !(bool)Get(a, "car"));
        int dir = (int)Get(car, "dir");
        float s0 = dir > 0 ? tr.Length - 5f : 5f;
        Put(car, "s", s0); Put(cyc, "dir", dir); Put(cyc, "s", Mathf.Repeat(s0 + dir * 15f, tr.Length)); Put(cyc, "v", 5f);
        h.Frames(1);
        float moved = Mathf.Repeat(((float)Get(car, "s") - s0) * dir + tr.Length * 0.5f, tr.Length) - tr.Length * 0.5f;
        Assert.True(moved < (float)Get(car, "v") * Time.deltaTime * 0.9f, "moved " + moved);

        // the track wraps, with no jump at its seam; its lanes lie where the course puts them on the main loop
        // (route 3 rides it forward)
        Assert.True(Flat(tr.Pos(50f), tr.Pos(50f + tr.Length)) < 0.01f && Flat(tr.Pos(-50f), tr.Pos(tr.Length - 50f)) < 0.01f);
        Assert.True(Flat(tr.Pos(-0.5f), tr.Pos(0.5f)) < 1.01f);
        float m = 0f;
        while (Flat(tr.Pos(m), c.GetPosition(c.NearestS(tr.Pos(m).x, tr.Pos(m).z))) > 0.1f) m += 10f;
        float cs = c.NearestS(tr.Pos(m).x, tr.Pos(m).z);
        Vector3 N(Vector3 t) => new Vector3(t.z, 0f, -t.x).normalized;
        foreach (int d in new[] { 1, -1 })
            foreach (var lane in new[] { Lane.Bil, Lane.Cykel })
                Assert.True(Flat(tr.Pos(m) + N(tr.Pos(m + 2f) - tr.Pos(m - 2f)) * tr.Lateral(m, d, lane),
                    c.GetPosition(cs) + N(c.GetPosition(cs + 2f) - c.GetPosition(cs - 2f)) * c.TrafficLateral(cs, d, lane == Lane.Bil)) < 0.5f);

        // the rider on the route, riding it either way, off it, and back on it
        Assert.True(tr.RiderS(out float rs));
        Assert.True(Flat(tr.Pos(rs), f.RoadPoint) < 1f);
        Assert.Equal(1, tr.RiderDir(rs));
        Assert.True(f.JumpTo(1, 900f, -1)); h.Frames(1);
        Assert.True(tr.RiderS(out rs));
        Assert.Equal(-1, tr.RiderDir(rs));
        Assert.True(f.JumpTo(4, 3000f, 1)); h.Frames(1);          // Hvst: not on route 3
        Assert.False(tr.RiderS(out _));
        Assert.True(f.JumpTo(1, 500f, 1)); h.Frames(1);
        Assert.True(tr.RiderS(out rs) && Flat(tr.Pos(rs), f.RoadPoint) < 1f);
    }

    [Fact]
    public void F8AndM_CycleTheRidersModel_OncePerPress()
    {
        using var h = Start(o => o.Keys.Add((5, "f8")));
        bool Gpt() => GameObject.Find("ChatGPTRytter") != null;
        Assert.False(Gpt());                                       // Python
        h.Frames(5);
        Assert.True(Gpt());                                        // ChatGPT
        h.Press("m"); h.Frames(2);
        Assert.False(Gpt());                                       // Klods
        h.Press("f8"); h.Frames(2);
        Assert.False(Gpt());                                       // Python
        h.Press("f8"); h.Frames(2);
        Assert.True(Gpt());
    }
}
