/*
 * The height model's data: H and W for the full grid, filled by the static constructor from a made
 * up gentle relief (the survey heights of the original are not part of this edition). Relief is the
 * same formula CourseBuilder uses for the natural ground where the grid has no data, so the two
 * meet without a seam; west of x = -6000 the model adds low hills of its own. Heights are stored in
 * decimetres, weights in percent.
 */
using UnityEngine;

public static partial class DhmTerraen
{
    static DhmTerraen()
    {
        H = new short[NX * NZ];
        W = new byte[NX * NZ];
        for (int j = 0; j < NZ; j++)
            for (int i = 0; i < NX; i++)
            {
                float x = (i + IX0) * Cell, z = (j + IZ0) * Cell;
                float hills = Mathf.Clamp01((-6000f - x) / 4000f) * (6f + 6f * Mathf.Sin(z * 0.0011f + x * 0.0004f));
                H[j * NX + i] = (short)Mathf.RoundToInt((Relief(x, z) + hills) * 10f);
                W[j * NX + i] = 100;
            }
    }

    /// <summary>Det opdigtede terræn (m): bløde bakker, fladt ved flyvepladsen og faldende mod nord ved motorvejens underføring.</summary>
    public static float Relief(float x, float z)
    {
        float h = 30f + 5f * Mathf.Sin(x * 0.0021f + 0.7f) * Mathf.Cos(z * 0.0017f - 0.3f) + 3f * Mathf.Sin((x + 2f * z) * 0.0009f);
        // flyvepladsen: 40 m inden for 400 m af banen og punktet Over, glidende ud til 900 m
        h = Mathf.Lerp(h, 40f, Mathf.Clamp01((900f - SegDist(x, z, -1020f, -10547f, -3145f, -9496f)) / 500f));
        // motorvejen: terrænet følger underføringens bund (25,7 nord for vejen, 27,5 syd for den)
        float t = 26.6f - 0.0225f * Mathf.Clamp(z - 4743f, -100f, 100f);
        return Mathf.Lerp(h, t, Mathf.Clamp01((800f - SegDist(x, z, 8422f, 4753f, 9147f, 4635f)) / 500f));
    }

    static float SegDist(float x, float z, float ax, float az, float bx, float bz)
    {
        float dx = bx - ax, dz = bz - az;
        float t = Mathf.Clamp01(((x - ax) * dx + (z - az) * dz) / (dx * dx + dz * dz));
        return new Vector2(x - ax - dx * t, z - az - dz * t).magnitude;
    }
}
