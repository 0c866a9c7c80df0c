/*
 * The railway line by Hvidovre ("Ne Bane"): track runs (x,y,z points Spor, split into runs by
 * SporStart/SporCount), the bridge (x, z, width left, width right per point), the bridge pillars'
 * cross offsets (Soejler), and queries in the line's own frame: Local turns a point into (along,
 * across), World turns it back, and the floor, end blend and bed edges are functions of the along
 * coordinate. This edition has no Copenhagen data, so the tables are empty, the frame is the
 * plain x,z frame and no point lies near or in the bed.
 */
using UnityEngine;

/// <summary>Ne Bane: spor, bro og banens eget koordinatsystem (tom i denne udgave).</summary>
public static class NeBane
{
    public static float[] Spor = new float[0], Bro = new float[0], Soejler = new float[0];
    public static int[] SporStart = new int[0], SporCount = new int[0];

    /// <summary>(langs, på tværs) af banen for punktet (x, z).</summary>
    public static Vector2 Local(float x, float z) { return new Vector2(x, z); }
    /// <summary>Punktet (x, z) for (langs u, på tværs v); det modsatte af Local.</summary>
    public static Vector2 World(float u, float v) { return new Vector2(u, v); }
    /// <summary>Banens gulvhøjde ved u.</summary>
    public static float FloorAtU(float u) { return 0f; }
    /// <summary>0 på banen, 1 hvor terrænet er uændret (ved og efter enderne).</summary>
    public static float EndW(float u) { return 1f; }
    /// <summary>Sporbeddets nordlige og sydlige kant (på tværs) ved u.</summary>
    public static float BedNAt(float u) { return 0f; }
    public static float BedSAt(float u) { return 0f; }
    /// <summary>Ligger (x, z) i sporbeddet.</summary>
    public static bool InBed(float x, float z) { return false; }
    /// <summary>Ligger (x, z) nær banen.</summary>
    public static bool Near(float x, float z) { return false; }
}
