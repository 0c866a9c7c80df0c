/*
 * Traffic control at Hedebo's junctions, read by LandSet.UseHedebo into LK. Barriers: standing
 * barriers, four floats each (the end points x1, z1, x2, z2); Marshals: four floats each (x, z and
 * the direction he faces). Both stand where the closed Hedeland road (Hdld) leaves the main loop,
 * 24 m into it, so the follower's closing step finds them and adds none of its own. Signals, marks
 * and islands have no records: nothing in this edition reads them.
 */

/// <summary>
/// Bomme og vagter ved de lukkede afkørsler til Hedeland.
/// </summary>
public static class HedeboKryds
{
    public static readonly float[] Barriers = { 540.15f, -1516.77f, 547.48f, -1514.76f, -255.78f, -1329.59f, -248.18f, -1329.32f };
    public static readonly float[] Marshals = { 541.75f, -1514.05f, -0.265f, 0.964f, 544.71f, -1513.23f, -0.265f, 0.964f, -253.6f, -1327.31f, -0.035f, 0.999f, -250.52f, -1327.2f, -0.035f, 0.999f };
    public static readonly float[] Signals = { }, Marks = { }, Island = { };
}
