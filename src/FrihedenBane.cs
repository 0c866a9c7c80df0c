/*
 * The S-train line at Friheden, beside the two track polylines N and S (in another part): which
 * points are on a paved deck (NB, SB), free columns (x, z, top y, dir x, dir z), the slab's four
 * x,z corners (Helle), platform rows (x1, z1, x2, z2, y, chainage) and catenary masts (x, z,
 * height, arm dir x, arm dir z). This edition has no Copenhagen data, so these tables are empty.
 */

/// <summary>S-banen ved Friheden: broflag, søjler, helle, perron og master (tomme i denne udgave).</summary>
public static partial class FrihedenBane
{
    public static float[] NB = new float[0], SB = new float[0], Soejler = new float[0], Helle = new float[0], Perron = new float[0], Master = new float[0];
}
