/*
 * Checks a ground point against segments read from Zoner as five floats each: start x, z, end x,
 * z, radius.
 */
using UnityEngine;

/// <summary>Segmenter hvor formnodene ikke skal vises i bylayout.</summary>
public static partial class HvBaner {
    public static bool Skjul(float x, float z) {
        for (int i = 0; i + 4 < Zoner.Length; i += 5) {
            Vector2 p = new Vector2(x, z);
            Vector2 a = new Vector2(Zoner[i], Zoner[i + 1]);
            Vector2 ab = new Vector2(Zoner[i + 2], Zoner[i + 3]) - a;
            // Clamped projection finds the nearest point on the segment; the floor keeps
            // zero-length segments from dividing by zero.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(ab.sqrMagnitude, 0.0001f));
            if ((a + ab * t - p).sqrMagnitude < Zoner[i + 4] * Zoner[i + 4]) return true;
        }
        return false;
    }
}
