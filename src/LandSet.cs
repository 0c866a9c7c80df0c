/*
 * Each method overwrites the same set of static fields in one pass, so the method that ran last
 * decides what every reader sees, and nothing is merged between layers. UseHedebo builds its
 * tables from several sources and joins and filters the junctions, models and vegetation. UseKbh
 * takes its LD and LA fields from the Kbh sources and empties the rest, and UseNone empties
 * everything. Emptying always uses zero-length arrays, never null, so loops over these fields
 * simply run zero times. Two values, G and Px, are set only by UseHedebo.
 */
using System.Linq;

/// <summary>
/// Tier-lag-valg — fylder de delte datatabeller med det valgte lags data.
/// </summary>
public static class LandSet
{
    public static void UseHedebo()
    {
        // The finish point is the only setting given as literals; every other value comes from a
        // data class.
        LD.FinishX = 808f;                          // Hedebo: startanlæg 808/-1122
        LD.FinishZ = -1122.6f;
        LD.X  = TierenData.X;
        LD.Z  = TierenData.Z;
        LD.H  = TierenData.H;
        LD.EL = TierenData.EL;
        LD.ER = TierenData.ER;
        LD.PLA = TierenData.PLA;
        LD.PLB = TierenData.PLB;
        LD.PRA = TierenData.PRA;
        LD.PRB = TierenData.PRB;
        LD.CB = TierenData.CB;
        LD.KL = TierenData.KL;
        LD.MS = TierenData.MS;
        LD.NR = TierenData.NR;
        LD.NRO = TierenData.NRO;
        LD.PK = TierenData.PK;
        LD.ZB = TierenData.ZB;
        LD.BA = TierenData.BA;
        LD.MA = TierenData.MA;
        LD.HT = TierenData.HT;
        LA.Names = TierenArms.Names;
        LA.MidArm = TierenArms.MidArm;
        LA.Start = TierenArms.Start;
        LA.Count = TierenArms.Count;
        LA.Mid = TierenArms.Mid;
        LA.MidRuns = TierenArms.MidRuns;
        LA.X = TierenArms.X;
        LA.Z = TierenArms.Z;
        LA.L = TierenArms.L;
        LA.R = TierenArms.R;
        LA.Y = TierenArms.Y;
        // Only this method fills the arm extras, and it takes them from ArmExtras rather than a
        // Tieren-named source; UseKbh and UseNone empty them.
        LX.IslandArm = ArmExtras.IslandArm;
        LX.BumpArm = ArmExtras.BumpArm;
        LX.TmoArm = ArmExtras.TmoArm;
        LX.MedianArm = ArmExtras.MedianArm;
        LX.RailArm = ArmExtras.RailArm;
        LX.Island = ArmExtras.Island;
        LX.Bump = ArmExtras.Bump;
        LX.Tmo = ArmExtras.Tmo;
        LX.Median = ArmExtras.Median;
        LX.Rail = ArmExtras.Rail;
        LX.OneWay = ArmExtras.OneWay;
        // Builds the junction list in stages. Tieren junctions whose name appears in
        // HedeboPladser.All are dropped and the Hedebo entries appended, so a Hedebo entry
        // replaces a same-named Tieren one. Flyveren entries whose names do not start with
        // "P_Flyv", and all Ganløse entries, are then appended. Last, any entry named in
        // FjernKryds is removed, whatever its source. Example: Tieren {A, B}, Hedebo {B},
        // FjernKryds {A} gives only Hedebo's B. A name repeated between Flyveren or Ganløse and
        // the earlier sources is kept twice.
        LJ.All = TierenJunctions.All
                     .Where(j => !HedeboPladser.All.Any(h => h.Name == j.Name))
                     .Concat(HedeboPladser.All)
                     .Concat(FlyverenData.Pladser.Where(j => !j.Name.StartsWith("P_Flyv")))   // Flyveren
                     .Concat(GanloeseData.Pladser)                          // Ganløse
                     .Where(j => System.Array.IndexOf(HedeboPladser.FjernKryds, j.Name) < 0)
                     .ToArray();
        // G is set only here, so after UseKbh or UseNone it keeps whatever value it last had.
        LM.G = TierenModels.G;
        // Place and Data join the same four sources in the same order, so both arrays follow one
        // source order.
        LM.Place = TierenModels.Place
                       .Concat(HedelandModels.Place)    // Hedeland-stationen
                       .Concat(GanloeseModels.Place)    // Ganløse
                       .Concat(AbbetvedModels.Place)    // Abbetved
                       .ToArray();
        LM.Data = TierenModels.Data
                      .Concat(HedelandModels.Data)
                      .Concat(GanloeseModels.Data)
                      .Concat(AbbetvedModels.Data)
                      .ToArray();
        // T includes a fourth source, FlyverenVeg, that H does not, so the two arrays can differ
        // in length.
        LV.T = TierenVeg.T.Concat(HedelandVeg.T).Concat(NyeVeg.T).Concat(FlyverenVeg.T).ToArray();   // Flyveren: træer
        LV.H = TierenVeg.H.Concat(HedelandVeg.H).Concat(NyeVeg.H).ToArray();
        // Like G, Px is set only by this method and keeps its value after a switch to another
        // layer.
        LS.Px = TierenSigns.Px;
        LS.All = TierenSigns.All;
        // The traffic-control arrays come from HedeboKryds, not from a Tieren source.
        LK.Signals = HedeboKryds.Signals;
        LK.Marks = HedeboKryds.Marks;
        LK.Barriers = HedeboKryds.Barriers;
        LK.Marshals = HedeboKryds.Marshals;
        LK.Island = HedeboKryds.Island;
    }

    /// <summary>
    /// Every field this method does not take from a Kbh source is set to a zero-length array, so no
    /// data from a previous layer remains.
    /// </summary>
    public static void UseKbh()
    {
        // Derived from the base point in the comment plus the offset: 561 + 32.83 = 593.83 and -88
        // + 5.81 = -82.19.
        LD.FinishX = 593.83f;                        // startanlæg 561/-88 (1:100) +32.83/+5.81
        LD.FinishZ = -82.19f;
        LD.X = KbhData.X;  LD.Z = KbhData.Z;  LD.H = KbhData.H;
        LD.EL = KbhData.EL;  LD.ER = KbhData.ER;
        LD.PLA = KbhData.PLA;  LD.PLB = KbhData.PLB;  LD.PRA = KbhData.PRA;  LD.PRB = KbhData.PRB;
        LD.CB  = KbhData.CB;     LD.KL  = KbhData.KL;     LD.MS  = KbhData.MS;
        LD.NR  = KbhData.NR;     LD.NRO = KbhData.NRO;    LD.PK  = KbhData.PK;
        LD.ZB  = KbhData.ZB;     LD.BA  = KbhData.BA;     LD.MA  = KbhData.MA;
        LD.HT  = KbhData.HT;
        LA.Names = KbhArms.Names;  LA.MidArm = KbhArms.MidArm;  LA.Start = KbhArms.Start;  LA.Count = KbhArms.Count;
        LA.Mid = KbhArms.Mid;  LA.MidRuns = KbhArms.MidRuns;  LA.X = KbhArms.X;  LA.Z = KbhArms.Z;  LA.L = KbhArms.L;  LA.R = KbhArms.R;  LA.Y = KbhArms.Y;
        LX.IslandArm = new string[0];  LX.BumpArm = new string[0];  LX.TmoArm = new string[0];  LX.MedianArm = new string[0];  LX.RailArm = new string[0];
        LX.Island = new float[0];  LX.Bump = new float[0];  LX.Tmo = new float[0];  LX.Median = new float[0];  LX.Rail = new float[0];  LX.OneWay = new string[0];
        // The empty arrays use the element types nested in TierenJunctions, TierenModels and
        // TierenSigns, so every layer shares those types.
        LJ.All = new TierenJunctions.J[0];
        LM.Place = new TierenModels.P[0];  LM.Data = new string[0];
        LV.T = new float[0];  LV.H = new float[0];
        LS.All = new TierenSigns.S[0];
        LK.Signals = new float[0];  LK.Marks = new float[0];  LK.Barriers = new float[0];  LK.Marshals = new float[0];  LK.Island = new float[0];
    }

    /// <summary>
    /// Empties all LD and LA fields as well as everything UseKbh empties, and puts the finish point
    /// at the origin.
    /// </summary>
    public static void UseNone()                     // banen tom
    {
        LD.FinishX = 0f;  LD.FinishZ = 0f;
        LD.X  = new float[0];  LD.Z  = new float[0];  LD.H  = new float[0];
        LD.EL = new float[0];  LD.ER = new float[0];
        LD.PLA = new float[0];  LD.PLB = new float[0];  LD.PRA = new float[0];  LD.PRB = new float[0];
        LD.CB  = new float[0];  LD.KL  = new float[0];  LD.MS  = new float[0];
        LD.NR  = new float[0];  LD.NRO = new float[0];  LD.PK  = new float[0];
        LD.ZB  = new float[0];  LD.BA  = new float[0];  LD.MA  = new float[0];
        LD.HT  = new float[0];
        LA.Names = new string[0];  LA.MidArm = new string[0];  LA.Start = new int[0];  LA.Count = new int[0];
        LA.Mid = new int[0];  LA.MidRuns = new int[0];  LA.X = new float[0];  LA.Z = new float[0];  LA.L = new float[0];  LA.R = new float[0];  LA.Y = new float[0];
        LX.IslandArm = new string[0];  LX.BumpArm = new string[0];  LX.TmoArm = new string[0];  LX.MedianArm = new string[0];  LX.RailArm = new string[0];
        LX.Island = new float[0];  LX.Bump = new float[0];  LX.Tmo = new float[0];  LX.Median = new float[0];  LX.Rail = new float[0];  LX.OneWay = new string[0];
        LJ.All = new TierenJunctions.J[0];
        LM.Place = new TierenModels.P[0];  LM.Data = new string[0];
        LV.T = new float[0];  LV.H = new float[0];
        LS.All = new TierenSigns.S[0];
        LK.Signals = new float[0];  LK.Marks = new float[0];  LK.Barriers = new float[0];  LK.Marshals = new float[0];  LK.Island = new float[0];
    }
}
