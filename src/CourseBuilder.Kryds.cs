/*
 * The junctions along a polyline, for the photo session (KrydsFoto.RouteShots). Every junction of
 * the land layer (LJ.All) whose centre the line passes within the given radius is listed where the
 * line comes closest, in order of arc length (a junction passed twice is listed twice), with its
 * radius, centre, kind and the roads that meet there from the junction data. The approach points
 * lie on the roads the line does not ride: where the main loop or a side road crosses the circle
 * of Anloeb metres round the centre, so a camera there looks along the arm into the junction.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class CourseBuilder
{
    /// <summary>Et kryds på ruten: buelængde s, radius r, centrum c (x, z), slags, vejnavne og anløbspunkter.</summary>
    public class K { public float s, r; public Vector2 c; public string kind; public IList<string> names; public IList<Vector3> approach; }

    const float Anloeb = 35f;      // anløbspunkterne ligger så langt ude ad armene

    public List<K> KrydsLangsRute(Vector3[] pts, float radius)
    {
        var list = new List<K>();
        foreach (TierenJunctions.J j in LJ.All)
        {
            var c = new Vector2(j.X, j.Z);
            float acc = 0f, best = float.MaxValue, bestS = 0f;
            for (int i = 0; i + 1 < pts.Length; i++)
            {
                float t, d = Naermest(pts[i], pts[i + 1], c, out t), len = Flad(pts[i], pts[i + 1]);
                if (d <= radius && d < best) { best = d; bestS = acc + t * len; }
                // ude af cirklen igen: krydset er passeret én gang
                if (d > radius && best <= radius) { list.Add(Kryds(j, c, bestS, pts, radius)); best = float.MaxValue; }
                acc += len;
            }
            if (best <= radius) list.Add(Kryds(j, c, bestS, pts, radius));
        }
        list.Sort((a, b) => a.s.CompareTo(b.s));
        return list;
    }

    K Kryds(TierenJunctions.J j, Vector2 c, float s, Vector3[] pts, float radius)
    {
        var ap = new List<Vector3>();
        // hovedsløjfen (lukket) og sidevejene, i banens rækkefølge
        foreach (Road r in roads)
        {
            int m = r.x.Length;
            var vej = new Vector3[m];
            for (int i = 0; i < m; i++) vej[i] = new Vector3(r.x[i], r.y[i], r.z[i]);
            float t;
            bool ind = false;
            for (int k = 0; k + 1 < m && !ind; k++) ind = Naermest(vej[k], vej[k + 1], c, out t) <= j.R;
            if (!ind) continue;
            // hvor vejen skærer cirklen med radius Anloeb, og ikke på ruten selv
            for (int k = 0; k + 1 < m; k++)
            {
                float dp = Flad(vej[k], c), dq = Flad(vej[k + 1], c);
                if ((dp < Anloeb) == (dq < Anloeb)) continue;
                Vector3 a = Vector3.Lerp(vej[k], vej[k + 1], (Anloeb - dp) / (dq - dp));
                bool paaRuten = false;
                for (int i = 0; i + 1 < pts.Length && !paaRuten; i++) paaRuten = Naermest(pts[i], pts[i + 1], new Vector2(a.x, a.z), out t) < radius;
                if (!paaRuten) ap.Add(a);
            }
        }
        return new K { s = s, r = j.R, c = c, kind = j.Kind, names = j.Arms, approach = ap };
    }

    static float Flad(Vector3 a, Vector3 b) { return new Vector2(b.x - a.x, b.z - a.z).magnitude; }
    static float Flad(Vector3 a, Vector2 c) { return new Vector2(a.x - c.x, a.z - c.y).magnitude; }

    /// <summary>Vandret afstand fra c til stykket a-b og brøkdelen t af det nærmeste punkt.</summary>
    static float Naermest(Vector3 a, Vector3 b, Vector2 c, out float t)
    {
        Vector2 a2 = new Vector2(a.x, a.z), ab = new Vector2(b.x - a.x, b.z - a.z);
        t = Mathf.Clamp01(Vector2.Dot(c - a2, ab) / Mathf.Max(1e-6f, ab.sqrMagnitude));
        return (a2 + ab * t - c).magnitude;
    }
}
