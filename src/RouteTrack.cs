/*
 * The track of the rider's planned route (CourseFollower.PlanRoute) for the traffic: positions and
 * lanes by distance along it, wrapping at its length (the lanes by the course's rule, from the paved
 * half widths of the roads under its points), and the rider's distance and direction on it. The
 * rider is on the route within 25 m of it, as in CourseFollower.RemainingToFinish; the search
 * covers the stretch around the last match, or the whole route when there is none.
 */
using UnityEngine;

/// <summary>Sporet på vejen: bilernes eller cyklisternes.</summary>
public enum Lane { Bil, Cykel }

/// <summary>Den faste rutes spor, som trafikken kører langs.</summary>
public class RouteTrack
{
    CourseFollower rider;
    Vector3[] pts;
    float[] acc;
    float[] hl, hr;  // befæstede halvbredder venstre og højre for stigende s, pr. punkt
    int last = -1;   // rutepunktet rytteren sidst blev fundet ved; -1: søg hele ruten
    public float Length { get; private set; }
    /// <summary>Ruten er bare banen: alle punkter ligger på dens midterlinje.</summary>
    public bool IsCourse { get; private set; }

    public static RouteTrack For(CourseFollower f)
    {
        if (!f.PlanRoute(out Vector3[] p, out _)) return null;
        // A plan that ends near its start closes the loop there, so the track runs on across its seam.
        if (Flat(p[p.Length - 1] - p[0]) < 12f) { System.Array.Resize(ref p, p.Length + 1); p[p.Length - 1] = p[0]; }
        var t = new RouteTrack { rider = f, pts = p, acc = new float[p.Length], hl = new float[p.Length], hr = new float[p.Length], IsCourse = true };
        for (int i = 0; i < p.Length; i++)
        {
            if (i > 0) t.acc[i] = t.acc[i - 1] + Flat(p[i] - p[i - 1]);
            Vector3 d = p[Mathf.Min(i + 1, p.Length - 1)] - p[Mathf.Max(i - 1, 0)];
            f.course.HalfWidthsAt(p[i].x, p[i].z, d.x, d.z, out t.hl[i], out t.hr[i]);
            if (t.IsCourse && Flat(p[i] - f.course.GetPosition(f.course.NearestS(p[i].x, p[i].z))) > 2f) t.IsCourse = false;
        }
        t.Length = t.acc[p.Length - 1];
        return t;
    }

    public Vector3 Pos(float s)
    {
        int lo = Seg(s, out float f);
        return Vector3.Lerp(pts[lo], pts[lo + 1], f);
    }

    /// <summary>Som course.TrafficLateral med vejens befæstede halvbredde ved s: sporet til højre for kørselsretningen dir (+ til højre for stigende s).</summary>
    public float Lateral(float s, int dir, Lane lane)
    {
        int lo = Seg(s, out float f);
        float[] w = dir > 0 ? hr : hl;
        return CourseBuilder.TrafficLane(Mathf.Lerp(w[lo], w[lo + 1], f), dir, lane == Lane.Bil);
    }

    /// <summary>Stykket ved s (gentaget med længden) og brøkdelen f på det.</summary>
    int Seg(float s, out float f)
    {
        s = Mathf.Repeat(s, Length);
        int lo = 0, hi = pts.Length - 1;
        while (hi - lo > 1) { int m = (lo + hi) >> 1; if (acc[m] <= s) lo = m; else hi = m; }
        f = (s - acc[lo]) / Mathf.Max(0.0001f, acc[hi] - acc[lo]);
        return lo;
    }

    /// <summary>Rytterens afstand langs ruten; falsk når han er uden for den.</summary>
    public bool RiderS(out float s)
    {
        Vector3 p = rider.RoadPoint;
        int n = pts.Length - 1, b = -1;
        float best = 625f;
        s = 0f;
        for (int k = last < 0 ? 0 : last - 20, hi = last < 0 ? n - 1 : last + 40; k <= hi; k++)
        {
            int i = (k % n + n) % n;
            Vector3 d = pts[i + 1] - pts[i], q = p - pts[i];
            d.y = q.y = 0f;
            float f = Mathf.Clamp01(Vector3.Dot(q, d) / Mathf.Max(d.sqrMagnitude, 1e-6f)), h = (q - d * f).sqrMagnitude;
            if (h < best) { best = h; b = i; s = acc[i] + f * (acc[i + 1] - acc[i]); }
        }
        last = b;
        return b >= 0;
    }

    /// <summary>+1 når rytteren kører mod stigende s ved s, ellers -1.</summary>
    public int RiderDir(float s) => Vector3.Dot(Pos(s + 2f) - Pos(s - 2f), rider.transform.forward) >= 0f ? 1 : -1;

    static float Flat(Vector3 v) { v.y = 0f; return v.magnitude; }
}
