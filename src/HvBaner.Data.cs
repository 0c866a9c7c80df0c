/*
 * The segments Skjul tests, five floats each: start x, z, end x, z, radius. This edition has no
 * Copenhagen data, so there are none and no point is hidden.
 */

public static partial class HvBaner {
    static readonly float[] Zoner = new float[0];
}
