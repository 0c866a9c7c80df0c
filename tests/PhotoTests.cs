/* Tests for the photo session, through the real start with -krydsfoto on the command line and a
 * request in Root/Tools/kryds: the full request (route 5, two shots, rutekryds) gives the PNGs, the log and the
 * route's junctions, deletes the request and quits by itself; a bad number keeps the shots before it; and
 * fly_foto.txt freezes the plane on the runway. */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PhotoTests
{
    // Runs a photo session for this request until the game quits; returns the output folder.
    static string Session(Harness h, string request)
    {
        Directory.CreateDirectory(h.In("Tools", "kryds"));
        File.WriteAllText(h.In("Tools", "kryds", "foto_bestil.txt"), request);
        h.Begin();
        Assert.False(h.Seconds(300), "the session did not quit");
        Assert.False(File.Exists(h.In("Tools", "kryds", "foto_bestil.txt")));
        Assert.Equal(0, h.Exceptions);
        return h.In("Tools", "kryds", "foto");
    }

    static (int w, int h) PngSize(string file)
    {
        var b = File.ReadAllBytes(file);
        return (b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
    }

    [Fact]
    public void Request_ShotsLogAndRouteJunctions()
    {
        using var h = new Harness(o => { o.Args = new[] { "-krydsfoto" }; o.Fps = 5; });
        string dir = Session(h, "rute 5\nbillede_a 3550 1100 20 0 90\nbillede_b 1451.7 266 30 45 30 50\nrutekryds\n");
        foreach (var name in new[] { "billede_a", "billede_b" }) Assert.Equal((1920, 1080), PngSize(Path.Combine(dir, name + ".png")));
        var log = File.ReadAllLines(Path.Combine(dir, "_log.txt"));
        Assert.Equal(new[] { "billede_a ok", "billede_b ok" }, log.Take(2));
        // route 5's junctions (GEO): Ostr end, Veks end, Hove, Lang end, Afst out, Lang jn; each with its roads
        var kryds = File.ReadAllLines(Path.Combine(dir, "rutekryds.txt")).Skip(1)
            .Select(l => Regex.Match(l, @"^(rk\d\d)  s (\d+) .*x (\S+) z (\S+) .*arme: (\S.*)$")).ToList();
        Assert.All(kryds, m => Assert.True(m.Success));
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        var s = kryds.Select(m => float.Parse(m.Groups[2].Value, ci)).ToList();
        Assert.Equal(s.OrderBy(v => v), s);
        foreach (var c in new[] { (3550f, 1100f), (8301.6f, 5225.1f), (4431f, 5652f), (457.4f, 1596.8f), (501.3f, 1515.9f), (1451.7f, 266f) })
        {
            var k = kryds.Single(m => new Vector2(float.Parse(m.Groups[3].Value, ci) - c.Item1, float.Parse(m.Groups[4].Value, ci) - c.Item2).magnitude < 15f);
            Assert.Contains(k.Groups[1].Value + "_top ok", log);
            Assert.True(File.Exists(Path.Combine(dir, k.Groups[1].Value + "_side1.png")));
        }
    }

    [Fact]
    public void Request_BadNumberKeepsEarlierShots()
    {
        using var h = new Harness(o => { o.Args = new[] { "-krydsfoto" }; o.Fps = 5; });
        string dir = Session(h, "rute 3\nen 808 -1123 30 0 90\nto 800 x 30 0 90\ntre 700 -1100 30 0 90\n");
        Assert.Equal(new[] { "en.png" }, Directory.GetFiles(dir, "*.png").Select(Path.GetFileName));
        Assert.Equal("en ok", File.ReadAllLines(Path.Combine(dir, "_log.txt"))[0]);
    }

    [Fact]
    public void FlyFoto_FreezesThePlane()
    {
        using var h = new Harness();
        Directory.CreateDirectory(h.In("Tools", "kryds"));
        File.WriteAllText(h.In("Tools", "kryds", "fly_foto.txt"), "start 300");
        h.Begin();
        // take-off pose 300 m from the threshold (-1604, -10260) towards the far end (-3145, -9496), on the runway
        Vector2 thr = new Vector2(-1604f, -10260f), u = (new Vector2(-3145f, -9496f) - thr).normalized, want = thr + u * 300f;
        for (int i = 0; i < 3; i++)
        {
            h.Frames(10);
            var plane = GameObject.Find("Propelfly");
            Assert.True(plane != null && plane.activeInHierarchy);
            Vector3 p = WorldOrigin.ToData(plane.transform.position);
            Assert.True(new Vector2(p.x - want.x, p.z - want.y).magnitude < 0.1f && Mathf.Abs(p.y - 40.1f) < 0.1f, p.ToString());
            Assert.True(Vector3.Dot(plane.transform.forward, new Vector3(-u.x, 0f, -u.y)) > 0.99f);
        }
    }
}
