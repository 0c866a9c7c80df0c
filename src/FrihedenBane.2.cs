/*
 * The two S-train tracks at Friheden, four floats per point: x, y, z and the point's chainage
 * value; STog stops with the train's middle at the point whose value is nearest 80, and reads S
 * backwards. This edition has no Copenhagen, but STog.Awake reads these even when the train runs
 * past Veksø, so each holds a few made-up points (two separate arrays, 5 m apart).
 */

public static partial class FrihedenBane
{
    public static readonly float[] N = { -2320f, 12f, -3180f, 0f, -2254f, 12f, -3134f, 80f, -2188f, 12f, -3088f, 160f };
    public static readonly float[] S = { -2317f, 12f, -3184f, 0f, -2251f, 12f, -3138f, 80f, -2185f, 12f, -3092f, 160f };
}
