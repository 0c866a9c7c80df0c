/* Tests resting on the made-up Hedebo data: LandSet.UseHedebo drops the junctions closed in this
 * edition; job 9 on its routes (the K9 bus and the LilleSyd level crossing on route 3, motorway
 * cars on route 5, the plane on route 9, the S-train past Veksø on route 8; the bus and the train
 * hidden while far); job 7's street name on route 3. Each run starts the game through the player
 * on the stored route, puts the rider near the feature with CourseFollower.JumpTo and steps
 * simulated time at 5 frames a second. */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DataTests
{
    // Starts the game on the route stored in Brugere/brugere.json.
    static Harness Ride(int route)
    {
        var h = new Harness(o => o.Fps = 5);
        Directory.CreateDirectory(h.In("Brugere"));
        File.WriteAllText(h.In("Brugere", "brugere.json"), "{\"route\": " + route + "}");
        h.Begin();
        h.Frames(2);
        return h;
    }

    static CourseFollower Rider => Object.FindFirstObjectByType<CourseFollower>();
    static Vector3 Cam => WorldOrigin.ToData(Camera.main.transform.position);

    static float Dist(Transform t, Vector3 data)
    {
        Vector3 p = WorldOrigin.ToData(t.position);
        return new Vector2(p.x - data.x, p.z - data.z).magnitude;
    }

    static Transform[] Named(string root, string name) =>
        GameObject.Find(root).GetComponentsInChildren<Transform>(true).Where(t => t.name == name).ToArray();

    // Steps frames until the condition holds; false if it never did within the simulated seconds.
    static bool Until(Harness h, float seconds, Func<bool> ok)
    {
        for (int i = 0; i < seconds * h.Options.Fps; i++)
        {
            h.Frames(1);
            if (ok()) return true;
        }
        return false;
    }

    [Fact]
    public void UseHedeboDropsTheClosedJunctions()
    {
        LandSet.UseHedebo();
        Assert.Contains(TierenJunctions.All, j => HedeboPladser.FjernKryds.Contains(j.Name));
        Assert.NotEmpty(LJ.All);
        Assert.DoesNotContain(LJ.All, j => HedeboPladser.FjernKryds.Contains(j.Name));
    }

    [Fact]
    public void Route3StreetNameOnHud()
    {
        using var h = Ride(3);
        Assert.Contains("Marbjergholmsvej", h.Gui);
        Assert.True(Rider.JumpTo(0, 3000f, 1));
        h.Seconds(4);
        Assert.Contains("Slæggerupvej", h.Gui);
        Assert.True(Rider.JumpTo(1, 500f, 1));          // the Afst core
        h.Seconds(4);
        Assert.Contains("Krogager", h.Gui);
        Assert.Equal(0, h.Exceptions);
    }

    [Fact]
    public void Route3K9BusAndLilleSydCrossing()
    {
        using var h = Ride(3);
        // Hidden while the camera is far; past main s 1800 the rider wakes the K9 bus, which meets
        // him head on in the other lane, drawn.
        Transform bus = Named("BusK9", "Bus")[0];
        h.Seconds(2);
        Assert.False(bus.gameObject.activeSelf);
        Assert.True(Rider.JumpTo(0, 1800f, 1));
        Assert.True(Until(h, 60f, () => bus.gameObject.activeSelf && Dist(bus, Cam) < 30f));
        Assert.True(bus.GetComponent<MeshRenderer>().enabled);
        // Before the level crossing at main s 3584 the LilleSyd train comes, its barriers close
        // and it passes the crossing.
        Assert.True(Rider.JumpTo(0, 3450f, 1));
        Transform[] arms = Named("LilleSyd", "Led"), cars = Named("LilleSyd", "LilleSydVogn");
        Assert.True(Until(h, 60f, () => arms.Any(a => Mathf.Abs(Mathf.DeltaAngle(a.localEulerAngles.x, 0f)) < 1f)));
        var crossing = new Vector3(-1134f, 0f, 0f);
        Assert.True(Until(h, 60f, () => cars.Any(c => c.gameObject.activeSelf && Dist(c, crossing) < 25f)));
        Assert.Equal(0, h.Exceptions);
    }

    [Fact]
    public void Route5MotorwayCarsPass()
    {
        using var h = Ride(5);
        Assert.True(Rider.JumpTo(Rider.PathIndex, 8800f, 1));       // Lang, 150 m before the underpass
        Transform[] cars = Named("Motorvej", "MotorvejBil");
        Assert.True(Until(h, 40f, () => cars.Any(c => Dist(c, Cam) < 15f)));
        Assert.Equal(0, h.Exceptions);
    }

    [Fact]
    public void Route9PlanePassesTheRider()
    {
        using var h = Ride(9);
        Assert.True(Rider.JumpTo(Rider.PathIndex, 13500f, 1));      // Ostr, 690 m before Over
        Transform plane = Named("Lufthavn", "Propelfly")[0];
        Assert.True(Until(h, 130f, () => plane.gameObject.activeSelf && Dist(plane, Cam) < 100f));
        Assert.Equal(0, h.Exceptions);
    }

    [Fact]
    public void Route8STrainPastVeksoe()
    {
        using var h = Ride(8);
        Transform[] cars = GameObject.Find("SToget").GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("STogVogn")).ToArray();
        h.Seconds(2);
        Assert.DoesNotContain(cars, c => c.gameObject.activeSelf);      // the camera far: no train
        Assert.True(Rider.JumpTo(Rider.PathIndex, 2150f, 1));       // Veks beside the tracks
        Assert.True(Until(h, 60f, () => cars.Any(c => c.gameObject.activeSelf && Dist(c, Cam) < 60f)));
        Assert.Equal(0, h.Exceptions);
    }
}
