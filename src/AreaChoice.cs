/*
 * Holds per-area tables that share one index: names, tab labels, descriptions, readiness and route
 * lists. The static constructor runs once, before any member is first used. When Offentlig is set,
 * it trims each area's routes to the released set, locks areas left empty and rewrites their
 * texts. Tilladt and Of then work on these trimmed tables.
 */
using System;

/// <summary>Områdevalg.</summary>
public static class AreaChoice
{
    /// <summary>
    /// The position is the area number, so Names, Tab, Info, Ready and Routes must keep the same
    /// length and order.
    /// </summary>
    public static readonly string[] Names = { "København", "Hedeboegnen", "Skovboegnen", "Nordsjælland" };
    public static readonly string[] Tab = { "København", "Hedebo", "Skovbo", "Nordsjælland" };
    public static readonly string[] Info =
    {
        "Byruter: Frederiksberg (PostNord Danmark Rundt-finalen), Hvidovre gadeløb og den lange runde Frederiksberg–Valby–Hvidovre.",
        "Landevejene mellem Roskilde, Taastrup og Ølstykke: ca. 163 km vejnet over Fløng, Marbjerg, Hvedstrup, Sengeløse, Risby, Ledøje, Hove, Veksø, Ganløse og Måløv. Ruten har sit eget start/mål; pilene ved krydsene viser vejen, men du kan altid vælge en anden.",
        "Det bakkede og skovrige land syd for Køge Å. Kommer senere.",
        "Kommer senere.",
    };
    /// <summary>Er området klar til at blive valgt?</summary>
    public static readonly bool[] Ready = { true, true, false, false };

    /// <summary>Ruter pr. område.</summary>
    public static readonly int[][] Routes = { new[] { 2, 1, 6, 7 }, new[] { 3, 5, 13, 9, 4, 8, 14, 10, 11, 15, 12 }, Array.Empty<int>(), Array.Empty<int>() };

    /// <summary>Første rute i rækken.</summary>
    public const int FoersteRute = 3;

    /// <summary>De udgivne ruter. Er Offentlig sat, fjernes alle andre ruter fra områderne.</summary>
    public static readonly int[] Udgivet = { 3, 5, 13, 9, 4, 8, 14 };
    public static readonly bool Offentlig = true;

    static AreaChoice()
    {
        if (!Offentlig) return;
        for (int a = 0; a < Routes.Length; a++)
        {
            // Keeps the route order. Area 0's {2, 1, 6, 7} has no released route, so it ends up
            // empty.
            Routes[a] = Array.FindAll(Routes[a], r => Array.IndexOf(Udgivet, r) >= 0);
            // This locks area 0 as well; areas 2 and 3 were empty from the start.
            if (Routes[a].Length == 0) { Ready[a] = false; Info[a] = "Kommer senere."; }
        }
        // This runs only in a public build, because the early return skips it otherwise.
        Info[1] = "Landevejene mellem Roskilde, Ølstykke og Måløv: ca. 98 km sammenhængende veje over Fløng, Himmelev, Gundsømagle, Hove, Ganløse, Måløv, Ledøje, Risby og Soderup. Hver rute har sit eget start/mål; pilene ved krydsene viser ruten, men du kan altid vælge en anden vej.";
    }

    /// <summary>Må denne rute rides i denne version?</summary>
    public static bool Tilladt(int route)
    {
        // Without Offentlig every route number is allowed, even one that is in no area.
        if (!Offentlig) return true;
        return Array.IndexOf(Udgivet, route) >= 0;
    }

    /// <summary>Hvilket område ligger denne rute i? (-1 hvis ingen)</summary>
    public static int Of(int route)
    {
        // Searches the trimmed lists, so in a public build a removed route such as 10 gives -1.
        for (int a = 0; a < Routes.Length; a++)
            for (int b = 0; b < Routes[a].Length; b++)
                if (Routes[a][b] == route) return a;
        return -1;
    }
}
