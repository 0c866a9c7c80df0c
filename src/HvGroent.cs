/*
 * Hvidovre's green dressing by the town hall: fences (point counts HegnN, x,z pairs Hegn), trees
 * (x, z, scale), ground arrows as triangles (PTri) and stripe quads (PStriber), poplars (x, z) and
 * hedges ([n, height, n x,z pairs] records), read by VoxelWorld's BuildHvidovreGroent and
 * BuildHvHaekke. This edition has no Copenhagen data, so every table is empty.
 */

/// <summary>Hvidovres hegn, træer, pile og hække (tomme i denne udgave).</summary>
public static class HvGroent
{
    public static int[] HegnN = new int[0];
    public static float[] Hegn = new float[0], Traeer = new float[0], PTri = new float[0], PStriber = new float[0], Popler = new float[0], Haek = new float[0];
}
