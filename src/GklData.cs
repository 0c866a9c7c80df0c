/*
 * Friheden bus terminal by Gammel Køge Landevej: hall roofs ([n, baseY, n x,z pairs] records),
 * terminal cells ([z, x0, x1, tier] records), shelters (four x,z corners each), trees (x, z,
 * scale), and the Frederiksberg model houses to hide there (Skjul). This edition has no Copenhagen
 * data, so every table is empty.
 */

/// <summary>Frihedens busterminal (tomme tabeller i denne udgave).</summary>
public static class GklData
{
    public static string[] Skjul = new string[0];
    public static float[] Heller = new float[0], Terminal = new float[0], Skure = new float[0], Traeer = new float[0];
}
