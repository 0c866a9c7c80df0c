/*
 * Maps a position and facing to a street name using a uniform grid of segment centres, then
 * steadies the result by distance travelled. Find builds the grid on first use and scores segments
 * in the 3x3 cells around the position. Current calls Find each frame and changes the shown name
 * only after enough travel. All debounce state is static and shared; Reset clears it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Street names for the on-screen "where am I" label. Each road segment has a centre position, a
/// heading and an index into the name table; a position is matched to the closest segment.
/// </summary>
public static partial class VejNavne
{
    private const float Cell = 50f;
    private static Dictionary<long, List<int>> grid;

    // debounce so the label doesn't flicker
    private static float candRun, noneRun;
    private static Vector3 last;
    private static bool haveLast;

    public static readonly string[] Navn;

    private static readonly short[] X;      // segment centre, game coordinates
    private static readonly short[] Z;
    private static readonly byte[] Ret;     // heading, degrees
    private static readonly short[] N;      // index into Navn
    private static int shown = -1, cand = -1;

    /// <summary>
    /// Packs two cell coordinates into one key; the cast to uint keeps a negative cz from
    /// sign-extending into the cx half.
    /// </summary>
    private static long Key(int cx, int cz) { return ((long)cx << 32) ^ (uint)cz; }

    private static void Build()
    {
        grid = new Dictionary<long, List<int>>();
        for (int i = 0; i < X.Length; i++)
        {
            long k = Key(Mathf.FloorToInt(X[i] / Cell), Mathf.FloorToInt(Z[i] / Cell));
            List<int> l;
            if (!grid.TryGetValue(k, out l)) grid[k] = l = new List<int>();
            l.Add(i);
        }
    }

    /// <summary>Best-matching name index for a position and heading, or -1. Cost: distance, minus a
    /// bonus for a heading matching the driving direction (along the road).</summary>
    public static int Find(Vector3 p, Vector3 dir)
    {
        if (grid == null) Build();
        int cx = Mathf.FloorToInt(p.x / Cell), cz = Mathf.FloorToInt(p.z / Cell);
        float dl = Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z);
        float best = 1e9f; int bi = -1;
        // The 25-unit radius is half the cell size, so every segment in range lies in the player's
        // cell or a neighbour.
        for (int dx = -1; dx <= 1; dx++)
            for (int dz = -1; dz <= 1; dz++)
            {
                List<int> l;
                if (!grid.TryGetValue(Key(cx + dx, cz + dz), out l)) continue;
                foreach (int i in l)
                {
                    float tx = X[i] - p.x, tz = Z[i] - p.z, d = Mathf.Sqrt(tx * tx + tz * tz);
                    if (d > 25f) continue;
                    float cost = d;
                    if (dl > 1e-3f)
                    {
                        float rr = Ret[i] * Mathf.Deg2Rad;
                        float fx = Mathf.Cos(rr), fz = Mathf.Sin(rr);
                        // Reversed headings score the same as matching ones.
                        float align = Mathf.Abs((fx * dir.x + fz * dir.z) / dl); // undirected
                        // Example: a parallel segment 15 away costs 15, while a perpendicular one
                        // 10 away costs 10+12=22, so the parallel one wins.
                        cost += 12f * (1f - align);
                    }
                    // Stores the name index, so segments of the same street compare equal in
                    // Current; on ties the first found is kept.
                    if (cost < best) { best = cost; bi = N[i]; }
                }
            }
        return bi;
    }

    /// <summary>Current name to show, or "" for none. Call every frame with the facing vector.</summary>
    public static string Current(Vector3 p, Vector3 dir)
    {
        // Travel per call is capped at 10 units, so a jump counts as a short step; the first call
        // after Reset counts nothing.
        float step = haveLast ? Mathf.Min(10f, Vector2.Distance(new Vector2(p.x, p.z), new Vector2(last.x, last.z))) : 0f;
        last = p; haveLast = true;
        int f = Find(p, dir);
        if (f < 0)
        {   // between streets, in a car park, off the map: clear after some distance
            noneRun += step;
            if (noneRun > 60f) shown = -1;
            cand = -1; candRun = 0f;
        }
        else
        {
            noneRun = 0f;
            if (shown < 0) shown = f;
            else if (f == shown) { cand = -1; candRun = 0f; }
            else
            {
                // A new candidate restarts its counter; moving 5 units per frame, it replaces the
                // shown name on the third frame. Standing still never switches.
                if (f != cand) { cand = f; candRun = 0f; }
                candRun += step;
                if (candRun >= 15f) { shown = f; cand = -1; candRun = 0f; }
            }
        }
        return shown >= 0 ? Navn[shown] : "";
    }

    public static void Reset()
    {
        shown = -1; cand = -1; candRun = 0f; noneRun = 0f; haveLast = false;
    }
}
