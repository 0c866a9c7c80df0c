/*
 * Holds named junction setups as static read-only fields, and Frederiksberg gathers nine of them
 * into one array the first time it is read.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class KrydsListe
{
    #region StaticKrydsData

    public static readonly KrydsData Dalgas;
    public static readonly KrydsData Alhambra;
    /// <summary>
    /// Cache behind Frederiksberg; it stays null until the property is first read.
    /// </summary>
    private static KrydsData[] fbg;
    public static readonly KrydsData Falkoner;
    public static readonly KrydsData Fasanvej;
    public static readonly KrydsData FrbAlle;
    public static readonly KrydsData PeterBangs; 
    public static readonly KrydsData Roskildevej ;
    public static readonly KrydsData RoskildevejFasanvej;
    public static readonly KrydsData Runddel;

    public static KrydsData[] Frederiksberg
    {
        get
        {
            // Later reads return this same array instance, so any element a caller replaces is
            // seen by every caller.
            if (fbg == null)
                fbg = new KrydsData[] { Roskildevej, RoskildevejFasanvej, Dalgas, PeterBangs, Fasanvej, Falkoner, Alhambra, FrbAlle, Runddel };
            return fbg;
        }
    }
    #endregion
}
