/*
 * The S-train line at Friheden: the two track polylines N and S, four floats per point (x, y, z and
 * the point's chainage value; STog stops with the train's middle at the point whose value is
 * nearest 80, and reads S backwards), which points are on a paved deck (NB, SB), free columns (x, z,
 * top y, dir x, dir z), the slab's four x,z corners (Helle), platform rows (x1, z1, x2, z2, y,
 * chainage) and catenary masts (x, z, height, arm dir x, arm dir z). This edition has no Copenhagen
 * data, so the tables are empty, but for N and S: STog.Awake reads them even when the train runs
 * past Veksø, so each holds a few made-up points (two separate tracks, 5 m apart).
 */

/// <summary>S-banen ved Friheden: spor, broflag, søjler, helle, perron og master (sporene er opdigtede, resten tomt i denne udgave).</summary>
public static class FrihedenBane
{
    public static readonly float[] N = { -2320f, 12f, -3180f, 0f, -2254f, 12f, -3134f, 80f, -2188f, 12f, -3088f, 160f };
    public static readonly float[] S = { -2317f, 12f, -3184f, 0f, -2251f, 12f, -3138f, 80f, -2185f, 12f, -3092f, 160f };
    public static float[] NB = new float[0], SB = new float[0], Soejler = new float[0], Helle = new float[0], Perron = new float[0], Master = new float[0];
}
