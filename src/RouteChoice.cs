/*
 * The routes: their names, the world each one is ridden in, and each released route's definition
 * over the Hedebo road network: where the rider starts (a side road, the arc length on it and the
 * direction, or the main loop at the finish) and the turn plan, as pairs of leg names (arriving leg,
 * leaving leg) that CourseFollower follows at the junctions. Every plan closes a loop back to its
 * start, which is also the route's finish. The Copenhagen routes (1, 2, 6, 7) and the unreleased
 * Hedebo routes have no definition in this edition; Apply falls back to route 3 for them.
 */
using System.Collections.Generic;

/// <summary>
/// Rutevalg: navne, verden og de udgivne ruters start og plan.
/// </summary>
public static class RouteChoice
{
    /// <summary>Rutenavne efter rutenummer (tom for ruter, der ikke er med i denne udgave).</summary>
    public static readonly string[] Names =
    {
        "", "", "", "Hedebo-runden", "Gundsømagle-ruten", "Den lange rute", "", "", "Veksø-ruten",
        "Sydruten over flyvepladsen", "", "", "", "Hvedstrup-ruten", "Runden baglæns", "",
    };

    /// <summary>Verdenen ruten køres i: byruterne har hver sin, alle Hedebo-ruter deler rute 3's.</summary>
    public static int World(int route)
    {
        return route == 1 || route == 2 || route == 6 || route == 7 ? route : 3;
    }

    /// <summary>Start (sidevej eller null for hovedsløjfen ved målet), buelængde, retning og plan.</summary>
    class Def
    {
        public string arm; public float s; public int dir; public string[] plan;
        public Def(string arm, float s, int dir, params string[] plan) { this.arm = arm; this.s = s; this.dir = dir; this.plan = plan; }
    }

    static readonly Dictionary<int, Def> Defs = new Dictionary<int, Def>
    {
        // 10'eren med afstikkeren over Krogager og Ågerupvej
        { 3, new Def(null, 0f, 1, "Slæggerupvej (Marbjerg)", "Krogager", "Ågerupvej", "Soderupvej") },
        // Vadsbyvej ud til motorvejen, Hove og Kirkerup, hjem ad Ågerupvej
        { 5, new Def("Lang", 30f, 1, "Hvedstrupvej", "Ågerupvej (K6)", "Ågerupvej", "Soderupvej", "Marbjerg", "Vadsbyvej") },
        // Hvedstrup, Ågerup og Krogager, tilbage ad 10'eren
        { 13, new Def("Hvst", 30f, 1, "Ågerupvej (Ågerup)", "Krogager", "Krogager", "Slæggerupvej (Marbjerg)",
            "Slæggerupvej (Krogager)", "Slæggerupvej (Himmelev)") },
        // syd om over flyvepladsen, hjem over Vadsbyvej, målet og Hvedstrup
        { 9, new Def("Ostr", 30f, 1, "Store Valbyvej (Kirkerup)", "Overdrevsvej", "Vadsbyvej", "Soderupvej",
            "Marbjergholmsvej", "Slæggerupvej (Himmelev)", "Store Valbyvej (Store Valby)", "Store Valbyvej (Østrup)") },
        // Gundsømagle til Hove, Kirkerup og Ågerup, hjem ad Hvedstrup
        { 4, new Def("Gmag", 30f, 1, "Hove Bygade", "Ledøjevej (Nybølle)", "Hvedstrupvej", "Ågerupvej (Krogager)",
            "Ågerupvej (møllen)", "Ågerupvej (Ågerup)", "Gundsølillevej (Ågerup)", "Gundsølillevej (Hejnstrup)") },
        // forbi Veksø station, Hove og tilbage ad Hovevej
        { 8, new Def("Veks", 30f, 1, "Ledøje Bygade", "Hove Møllevej", "Ledøjevej (Risby)", "Hove Bygade",
            "Hovevej (Hove)", "Hovevej (Veksø)") },
        // 10'eren baglæns med grenen ved målet
        { 14, new Def("Afst", 1595f, -1, "Krogager", "Slæggerupvej (Marbjerg)", "Soderupvej", "Ågerupvej") },
    };

    /// <summary>Sætter rytterens start og plan for ruten; kaldes før rytterens første Update.</summary>
    public static void Apply(int route, CourseFollower f, CourseBuilder c)
    {
        Def d;
        if (!Defs.TryGetValue(route, out d))
            d = Defs[3];
        if (d.arm != null)
            f.StartOnArm(d.arm, d.s, d.dir);
        else
            f.distanceMeters = c.FinishS + d.s;
        f.SetPlanTurns(d.plan);
    }
}
