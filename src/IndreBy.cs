/*
 * Copenhagen's inner city (Slotsholmen) as a sandbox: placed voxel houses (P records, models by
 * name), paving plates ([x0, z0, x1, z1, y] each), the Sandbox switch that turns the area on, and
 * VisSpaerring, set by the photo session when the barrier is to be shown. This edition has no
 * Copenhagen data: the sandbox is off and every table is empty.
 */

/// <summary>Indre by: huse, flisepladser og sandkasse-kontakten (slået fra i denne udgave).</summary>
public static class IndreBy
{
    /// <summary>Sandkassen med Christiansborg og indre bys veje.</summary>
    public static bool Sandbox = false;
    /// <summary>Vis spærringen (sat af fotosessionen).</summary>
    public static bool VisSpaerring;

    public static P[] Place = new P[0];
    public static float[][] Plates = new float[0][];

    /// <summary>Model-linjen for et hus, eller null hvis den ikke findes.</summary>
    public static string Model(string name) { return null; }

    public class P
    {
        public string Name;
        public float X, Y, Z, Yaw;
        public int Scale;
        public int G;
    }
}
