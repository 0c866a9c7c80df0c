/*
 * The railway by Toftegårds Plads ("Tg"): its track as x,y,z points (Spor), built by VoxelWorld's
 * BuildTgBane, and the point tests the ground and the houses use. This edition has no Copenhagen
 * data, so the track is empty and no point lies near it or in its bed.
 */

/// <summary>Banen ved Toftegårds Plads (tom i denne udgave).</summary>
public static class TgBane
{
    public static float[] Spor = new float[0];

    /// <summary>Ligger (x, z) i sporbeddet.</summary>
    public static bool InBed(float x, float z) { return false; }
    /// <summary>Ligger (x, z) nær banen.</summary>
    public static bool Near(float x, float z) { return false; }
}
