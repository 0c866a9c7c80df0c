/*
 * The members of CourseBuilder that only the Copenhagen area (Frederiksberg, Valby, Hvidovre)
 * uses: its paving and street classes, the Hvidovre town-centre side roads, the motorway floor and
 * the reverse lane profiles. This edition has no Copenhagen data (the area is locked), so every
 * point is in none of those areas, there are no side roads, no motorway floor and no profiles.
 */
using UnityEngine;

public partial class CourseBuilder
{
    /// <summary>Hjørne og retning (x, z) for bymålets to sideveje, syd og nord.</summary>
    public Vector2 urbanCornerS, urbanCornerN, urbanDirS, urbanDirN;
    /// <summary>Holbækmotorvejens gulvhøjde pr. station; null uden motorvej.</summary>
    [System.NonSerialized] public float[] MotFloor;

    /// <summary>Ekstra belagte flader på Frederiksberg (pladser, sideveje).</summary>
    public bool FbgExtraPaved(float x, float z) { return false; }
    /// <summary>Frederiksbergs fladeklasse i (x, z); 1 = spærret, 0 = ingen.</summary>
    public int FbgClass(float x, float z) { return 0; }
    /// <summary>Hvidovres bygade, dens gangfelter og de sænkede felter.</summary>
    public bool HvBygade(float x, float z) { return false; }
    public bool HvWalkCell(float x, float z) { return false; }
    public bool HvLowerCell(float x, float z) { return false; }
    /// <summary>Valbys bymæssige område (fortovet sænkes).</summary>
    public bool ValbyUrban(float x, float z) { return false; }
    /// <summary>Jordhøjden ved bymålets sideveje.</summary>
    public float UrbanGroundY(float x, float z) { return 0f; }
    /// <summary>Vognbanen pr. punkt (+ = rytterens højre), når armen køres baglæns; null uden profil.</summary>
    public float[] ReverseLaneProfile(string arm) { return null; }
}
