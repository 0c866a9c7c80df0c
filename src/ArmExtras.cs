/*
 * Extras along Hedebo's side roads, read by LandSet.UseHedebo into LX and by CourseBuilder's arm
 * queries. Each *Arm array names the arm of the record with the same index in its float array:
 * Island holds four floats per traffic island (s0, s1, c, w: from arc length s0 to s1 on the arm,
 * centred c metres right of the direction of increasing arc length, half width w), Tmo two per
 * "2 minus 1" stretch (s0, s1: one shared car lane with cycle lanes on both sides). Bumps, medians,
 * rails and one-way arms have no records in this made-up edition.
 */

/// <summary>
/// Helleøer og 2-minus-1-strækninger på sidevejene.
/// </summary>
public static class ArmExtras
{
    public static readonly string[] IslandArm = { "Lang" };
    public static readonly float[] Island = { 1200f, 1240f, 0f, 1f };
    public static readonly string[] TmoArm = { "Lang" };
    public static readonly float[] Tmo = { 2400f, 4400f };
    public static readonly string[] BumpArm = { }, MedianArm = { }, RailArm = { }, OneWay = { };
    public static readonly float[] Bump = { }, Median = { }, Rail = { };
}
