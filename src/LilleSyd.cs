/*
 * The LilleSyd railway as static arrays, read by LilleSydTog.Setup. T0 holds the track's x,z
 * points; Y[0] one rail height per point (the ground, and the road's height at a crossing); Kryds
 * the level crossings, seven floats each: centre x, z, the road's direction x, z, the road's half
 * width, the rail height there and an on flag (>= 0.5). The track is made up: it runs straight
 * west to east through Hedebo's main loop and crosses it twice (main s ~3584 and ~8010), so route 3
 * meets both crossings.
 */

/// <summary>
/// LilleSyd-banen: sporets punkter, højder og overkørsler.
/// </summary>
public static class LilleSyd
{
    public static readonly float[] T0 = {
        -2500f, 0f, -2400f, 0f, -2300f, 0f, -2200f, 0f, -2100f, 0f, -2000f, 0f, -1900f, 0f, -1800f, 0f,
        -1700f, 0f, -1600f, 0f, -1500f, 0f, -1400f, 0f, -1300f, 0f, -1200f, 0f, -1134f, 0f, -1000f, 0f,
        -900f, 0f, -800f, 0f, -700f, 0f, -600f, 0f, -500f, 0f, -400f, 0f, -300f, 0f, -200f, 0f,
        -100f, 0f, 0f, 0f, 100f, 0f, 200f, 0f, 300f, 0f, 400f, 0f, 500f, 0f, 600f, 0f,
        700f, 0f, 800f, 0f, 900f, 0f, 1000f, 0f, 1100f, 0f, 1200f, 0f, 1328.6f, 0f, 1400f, 0f,
        1500f, 0f, 1600f, 0f, 1700f, 0f, 1800f, 0f, 1900f, 0f, 2000f, 0f, 2100f, 0f, 2200f, 0f,
        2300f, 0f, 2400f, 0f, 2500f, 0f };
    public static readonly float[][] Y = {
        new float[] {
            32.38f, 31.96f, 31.36f, 30.6f, 29.72f, 28.75f, 27.74f, 26.71f, 25.72f, 24.81f, 24.03f, 23.4f, 22.96f, 22.73f, 22.7f, 22.94f,
            23.39f, 24.05f, 24.91f, 25.92f, 27.06f, 28.28f, 29.53f, 30.78f, 31.98f, 33.08f, 34.04f, 34.84f, 35.44f, 35.83f, 36.01f, 35.96f,
            35.71f, 35.27f, 34.68f, 33.95f, 33.13f, 32.27f, 31.16f, 30.57f, 29.82f, 29.18f, 28.68f, 28.35f, 28.2f, 28.23f, 28.44f, 28.83f,
            29.37f, 30.03f, 30.77f },
    };
    public static readonly float[] Kryds = {
        -1134f, 0f, 0.521f, 0.853f, 3.25f, 22.7f, 1f,
        1328.6f, 0f, -0.42f, -0.908f, 3.25f, 31.16f, 1f,
    };
}
