/*
 * Junctions in the Ganløse part of the map, in TierenJunctions' record form, read by
 * LandSet.UseHedebo into LJ. Made up: where Gmag leaves Hvst and where Veks leaves Gmag.
 */

/// <summary>
/// Ganløse-krydsene.
/// </summary>
public static class GanloeseData
{
    public static readonly TierenJunctions.J[] Pladser = {
        new TierenJunctions.J("Gundsølillevej/Hejnstrup", -1301.1f, 2656.2f, 10f, "T-kryds", "Store Valbyvej (Store Valby)", "Gundsølillevej (Ågerup)", "Gundsølillevej (Hejnstrup)"),
        new TierenJunctions.J("Hovevej/Holmevej", 4202.2f, 7229f, 10f, "T-kryds", "Holmevej", "Hovevej (Hove)", "Hovevej (Veksø)"),
    };
}
