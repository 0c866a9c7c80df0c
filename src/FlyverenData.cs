/*
 * Places on the way to the airfield (Flyveren), in TierenJunctions' record form, read by
 * LandSet.UseHedebo into LJ; names starting "P_Flyv" (the airfield's own car parks) are left out
 * there. Made up: where Ostr leaves Hvst, and a car park by the runway.
 */

/// <summary>
/// Flyvepladsens kryds og pladser.
/// </summary>
public static class FlyverenData
{
    public static readonly TierenJunctions.J[] Pladser = {
        new TierenJunctions.J("Gundsølillevej/Store Valbyvej", -2268.7f, -1194.3f, 10f, "T-kryds", "Store Valbyvej (Store Valby)", "Gundsølillevej (Ågerup)", "Store Valbyvej (Østrup)"),
        new TierenJunctions.J("P_Flyv_Nord", -1520f, -10140f, 15f, "plads"),
    };
}
