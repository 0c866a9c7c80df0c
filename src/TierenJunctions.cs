/*
 * Hedebo's junctions on the main loop and the Afst core, read by LandSet.UseHedebo into LJ (joined
 * there with HedeboPladser, FlyverenData and GanloeseData) and by CourseBuilder.KrydsLangsRute for
 * the photo session. J is the record the land layers share: the name, the centre (x, z: where the
 * side road meets the road it leaves), the radius in metres, the kind ("T-kryds", "kryds",
 * "rundkørsel", or "vejskifte" where one road simply goes on as another) and the names of the
 * roads that meet, as the follower's junction legs call them. Made up, at GEO's junctions.
 */

/// <summary>
/// Krydsene på 10'eren og afstikkeren.
/// </summary>
public static class TierenJunctions
{
    public class J
    {
        public string Name; public float X, Z, R; public string Kind; public string[] Arms;
        public J(string name, float x, float z, float r, string kind, params string[] arms) { Name = name; X = x; Z = z; R = r; Kind = kind; Arms = arms; }
    }
    public static readonly J[] All = {
        new J("Slæggerupvej/Krogager", -302.4f, 1079.8f, 10f, "T-kryds", "Slæggerupvej", "Slæggerupvej (Marbjerg)", "Krogager"),
        new J("Soderupvej/Ågerupvej", 501.3f, 1515.9f, 10f, "T-kryds", "Soderupvej", "Slæggerupvej", "Ågerupvej"),
        new J("Krogager/Ågerupvej", -21f, 1872f, 9f, "T-kryds", "Krogager", "Ågerupvej (møllen)", "Ågerupvej (Ågerup)"),
        new J("Ågerupvej/Gundsølillevej", -346f, 1932f, 8f, "vejskifte", "Ågerupvej (Ågerup)", "Gundsølillevej"),
        new J("Ågerupvej/Hvedstrupvej", 457.4f, 1596.8f, 10f, "T-kryds", "Ågerupvej (Krogager)", "Ågerupvej (K6)", "Hvedstrupvej"),
        new J("Slæggerupvej/Hvedstrupvej", -1441.9f, -826.7f, 10f, "T-kryds", "Slæggerupvej (Krogager)", "Marbjergholmsvej", "Slæggerupvej (Himmelev)"),
        new J("Soderupvej/Vadsbyvej", 1451.7f, 266f, 10f, "T-kryds", "Soderupvej", "Marbjerg", "Vadsbyvej"),
        new J("Marbjergholmsvej/Hedeland A", 537.4f, -1492.6f, 10f, "T-kryds", "Marbjergholmsvej", "Hedelandsvej"),
        new J("Marbjergholmsvej/Hedeland B", -252.8f, -1305.5f, 10f, "T-kryds", "Marbjergholmsvej", "Hedelandsvej"),
    };
}
