/*
 * Trees by the airfield on Ostr (route 9), on both sides of the road but clear of the runway and
 * the approach past Over; read by LandSet.UseHedebo into LV.T: x, z, kind (0-4), scale per tree.
 * Made up.
 */

/// <summary>
/// Træer ved flyvepladsen.
/// </summary>
public static class FlyverenVeg
{
    public static readonly float[] T = {
        -1716.5f, -11108.7f, 1, 0.95f, -1679.3f, -11166.5f, 2, 1.08f, -1604.5f, -11024.3f, 2, 1.11f, -1557.2f, -11077.5f, 4, 1f,
        -1511.6f, -10948f, 1, 1.17f, -1475.1f, -10989.1f, 2, 0.91f, -1399.6f, -10841.3f, 3, 1.06f, -1359.4f, -10886.5f, 3, 1.23f,
        -1296.6f, -10749.1f, 2, 1.05f, -1250.2f, -10801.3f, 2, 1.15f, -1185.3f, -10657.6f, 2, 1.1f, -1150.2f, -10697f, 2, 1.06f,
        -942.5f, -10429.5f, 1, 1.17f, -893.1f, -10485f, 4, 1f, -843.2f, -10352.4f, 2, 0.94f, -801.9f, -10398.8f, 4, 1f,
        -747.1f, -10263.1f, 3, 1.17f, -703.9f, -10311.7f, 4, 1f, -641.1f, -10167.2f, 1, 1.08f, -595.3f, -10218.7f, 4, 1f,
        -512.1f, -10048.2f, 2, 1.11f, -464f, -10102.3f, 3, 1.28f, -422.3f, -9966.8f, 2, 1.01f, -380.6f, -10013.7f, 2, 1.21f };
}
