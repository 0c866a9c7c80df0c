/*
 * The signs along Hedebo's roads, read by LandSet.UseHedebo into LS. One made-up town sign on
 * route 3 past the Hvst junction, 5.5 m right of the road, facing the rider; its faces are plain
 * text (nothing in this edition draws signs) and its bottom edge is 1.2 m over the road.
 */

public static partial class TierenSigns
{
    public static readonly S[] All = {
        new S("Byskilt Marbjerg", -1554.2f, -758.9f, 0.484f, -0.875f, 30.19f, "Marbjerg", ""),
    };
}
