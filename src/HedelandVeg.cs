/*
 * Trees and a hedge beside the closed Hedeland road (Hdld), seen from the main loop at its two
 * ends; read by LandSet.UseHedebo into LV. T: x, z, kind (0-4), scale per tree; H: hedge records
 * (n, height, n x,z pairs). Made up.
 */

/// <summary>
/// Træer og en hæk ved Hedeland-vejen.
/// </summary>
public static class HedelandVeg
{
    public static readonly float[] T = {
        573.3f, -1545f, 2, 0.98f, 558.9f, -1636.1f, 0, 1.08f, 610.7f, -1723.8f, 2, 1.25f, 534.1f, -1821.4f, 0, 0.95f,
        530.4f, -1940.6f, 4, 1f, 447.3f, -2043.4f, 0, 1.29f, 412.3f, -2156.8f, 0, 1.29f, 301.4f, -2168.4f, 1, 0.86f,
        201.7f, -2238.4f, 0, 1.19f, 108.4f, -2224.2f, 1, 0.94f, -26.5f, -2240.7f, 0, 0.93f, -104.6f, -2102.5f, 0, 1.1f,
        -201.4f, -2011f, 2, 1.17f, -218.6f, -1875.2f, 0, 1.07f, -250.7f, -1770.9f, 1, 1.03f, -228.2f, -1632.4f, 1, 0.82f,
        -261.9f, -1516.7f, 3, 1.24f, -231.5f, -1430.5f, 3, 1.01f };
    public static readonly float[] H = {
        10, 1.6f,
        561.1f, -1548.4f, 577f, -1606.2f, 592.9f, -1664.1f, 603.8f, -1726.3f, 582f, -1783.7f, 558.8f, -1839.1f, 535.7f, -1894.4f, 512.5f, -1949.8f,
        489.3f, -2005.1f, 466.2f, -2060.5f };
}
