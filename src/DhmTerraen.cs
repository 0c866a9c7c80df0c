/*
 * Bilinearly interpolates height and weight from a row-major grid for points outside a square
 * around (cx, cz); corners whose height is short.MinValue are skipped and the rest renormalized.
 */
using UnityEngine;

public static partial class DhmTerraen
{
    public const int IX0 = -377, IZ0 = -191, NX = 282, NZ = 190;
    public const float Cell = 50f;
    const float Fade = 200f;

    static readonly short[] H;
    static readonly byte[] W;

    public static bool Get(float x, float z, float cx, float cz, float half, out float h, out float w)
    {
        h = 0f; w = 0f;
        // Chebyshev distance past the square's edge; zero or less means inside.
        float d = Mathf.Max(Mathf.Abs(x - cx), Mathf.Abs(z - cz)) - half;
        if (d <= 0f) return false;
        float fx = x / Cell - IX0, fz = z / Cell - IZ0;
        int i = Mathf.FloorToInt(fx), j = Mathf.FloorToInt(fz);
        // The upper bound NX - 1 keeps the i + 1 and j + 1 corners inside the arrays.
        if (i < 0 || j < 0 || i >= NX - 1 || j >= NZ - 1) return false;
        float tx = fx - i, tz = fz - j;
        float s = 0f, m = 0f, f = 0f;
        for (int a = 0; a < 2; a++) for (int b = 0; b < 2; b++)
        {
            int k = (j + a) * NX + i + b;
            float wt = (b == 0 ? 1f - tx : tx) * (a == 0 ? 1f - tz : tz);
            f += wt * W[k] * 0.01f;
            if (H[k] != short.MinValue) { s += wt * H[k] * 0.1f; m += wt; }
        }
        if (m < 0.01f || f <= 0f) return false;
        h = s / m;
        // The weight ramps with d, so d = 100 gives 0.5 times f.
        w = Mathf.Clamp01(d / Fade) * f;
        return true;
    }
}
