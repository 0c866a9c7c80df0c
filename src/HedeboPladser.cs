/*
 * Hedebo's places beside the Tieren data. All: junctions that replace a same-named Tieren one or
 * add to them (here the junctions along Lang, in TierenJunctions' record form); FjernKryds: names
 * LandSet.UseHedebo drops whatever their source (the closed Hedeland exits). ModsatArm/ModsatS/
 * ModsatPts: recorded lines for riding a side road backwards, per arm the arc-length span s0, s1
 * and the line's x,z points, evenly spaced (route 8 rides Gmag backwards over this straight, in
 * its own lane 2 m left of the centre line). Rundkoersler: roundabouts (x, z, radius); the made-up
 * roads have none. Never null.
 */

/// <summary>
/// Hedebo-pladser: ekstra og fjernede kryds, optagne spor mod vejens retning og rundkørsler.
/// </summary>
public static class HedeboPladser
{
    public static readonly TierenJunctions.J[] All = {
        new TierenJunctions.J("Soderupvej/Vadsbyvej", 1451.7f, 266f, 12f, "T-kryds", "Soderupvej", "Marbjerg", "Vadsbyvej"),
        new TierenJunctions.J("Overdrevsvej/Store Valbyvej", 3550f, 1100f, 10f, "T-kryds", "Overdrevsvej", "Hove Møllevej", "Store Valbyvej (Kirkerup)"),
        new TierenJunctions.J("Overdrevsvej/Ledøje Bygade", 8301.6f, 5225.1f, 10f, "T-kryds", "Overdrevsvej", "Hove Møllevej", "Ledøje Bygade"),
        new TierenJunctions.J("Ledøjevej/Hove Bygade", 4431f, 5652f, 10f, "T-kryds", "Ledøjevej (Risby)", "Ledøjevej (Nybølle)", "Hove Bygade"),
    };
    public static readonly string[] FjernKryds = { "Marbjergholmsvej/Hedeland A", "Marbjergholmsvej/Hedeland B" };
    public static readonly string[] ModsatArm = { "Gmag" };
    public static readonly float[] ModsatS = { 7500f, 7800f };
    public static readonly float[][] ModsatPts = {
        new float[] { 4263.1f, 6933.6f, 4277.8f, 6834.7f, 4292.5f, 6735.8f, 4307.3f, 6636.9f },
    };
    public static readonly float[] Rundkoersler = { };
}
