/*
 * Holbækmotorvejen through Hvidovre, one entry per station: centre X/Z, the unit normal NX/NZ, the
 * lateral offsets of the edges (EN, ES) and of the central barrier (BN, BS), the cutting Depth and
 * whether each side has a terrain wall. At gives a point between stations, offset along the
 * normal. This edition has no Copenhagen data, so every table is empty.
 */
using UnityEngine;

/// <summary>Holbækmotorvejens stationer (tomme i denne udgave).</summary>
public static class HolbaekMotorvej
{
    public static float[] X = new float[0], Z = new float[0], NX = new float[0], NZ = new float[0];
    public static float[] EN = new float[0], ES = new float[0], BN = new float[0], BS = new float[0], Depth = new float[0];
    public static bool[] WallN = new bool[0], WallS = new bool[0];

    /// <summary>Punktet en brøkdel t fra station k mod k+1, flyttet u langs stationens normal.</summary>
    public static Vector2 At(int k, float t, float u)
    {
        // With t = 0 only station k is read, so the last station can be asked for too.
        Vector2 p = new Vector2(X[k], Z[k]);
        if (t != 0f) p = Vector2.Lerp(p, new Vector2(X[k + 1], Z[k + 1]), t);
        return p + new Vector2(NX[k], NZ[k]) * u;
    }
}
