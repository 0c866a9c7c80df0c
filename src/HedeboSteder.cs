/*
 * Places along Hedebo's roads that the voxel world's builders read. BusK9 is the K9 bus's path
 * (x,z pairs; the bus takes its height from the road surface): along the main loop from s 2400
 * back to s 1400, in the lane against route 3's direction, so the rider meets the bus head on.
 * BusK9Ved is the point (x, z, at main s 1850) the camera must come within 150 m of before a run
 * starts. Made up, like the roads.
 */

/// <summary>
/// Steder langs vejene: K9-bussens rute og punktet, der sætter den i gang.
/// </summary>
public static class HedeboSteder
{
    public static readonly float[] BusK9 = {
        -1291.3f, -889.2f, -1254.2f, -904.1f, -1217.1f, -919.1f, -1180f, -934f, -1142.9f, -949f, -1105.8f, -964f, -1068.7f, -978.9f, -1031.6f, -993.9f,
        -994.5f, -1008.8f, -957.4f, -1023.8f, -920.3f, -1038.7f, -883.2f, -1053.7f, -846.1f, -1068.6f, -809f, -1083.6f, -771.9f, -1098.5f, -734.8f, -1113.5f,
        -697.7f, -1128.5f, -660.6f, -1143.4f, -623.5f, -1158.4f, -586.4f, -1173.3f, -549.3f, -1188.3f, -512.2f, -1203.2f, -475.1f, -1218.2f, -438f, -1233.1f,
        -400.9f, -1248.1f, -363.8f, -1263.1f };
    public static readonly float[] BusK9Ved = { -781f, -1093f };
}
