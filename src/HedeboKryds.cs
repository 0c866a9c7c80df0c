/*
 * Traffic control at Hedebo's junctions, read by LandSet.UseHedebo into LK. Barriers: standing
 * barriers, four floats each (the end points x1, z1, x2, z2); Marshals: four floats each (x, z and
 * the direction he faces). One barrier with its two marshals stands inside the closed Hedeland road
 * (Hdld), 644 m along it; its exits from the main loop get theirs from the follower's closing step.
 * Signals, marks and islands have no records: nothing in this edition reads them.
 */

/// <summary>
/// Bom og vagter inde på den lukkede Hedeland-vej.
/// </summary>
public static class HedeboKryds
{
    public static readonly float[] Barriers = { 437.98f, -2095.67f, 444.54f, -2099.49f };
    public static readonly float[] Marshals = { 441.07f, -2094.93f, 0.503f, 0.864f, 443.67f, -2096.43f, 0.503f, 0.864f };
    public static readonly float[] Signals = { }, Marks = { }, Island = { };
}
