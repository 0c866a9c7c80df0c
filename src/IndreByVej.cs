/*
 * Inner-city roads: Cell grades a ground point (0 none, 255 road, 1..254 a blend toward the road)
 * and gives the road height there; Parts holds the road meshes, one flat colour each. This edition
 * has no Copenhagen data, so no point is on a road and there are no parts.
 */
using UnityEngine;

/// <summary>Indre bys veje (tomme i denne udgave).</summary>
public static class IndreByVej
{
    /// <summary>Vejdelene; null når der ingen er.</summary>
    public static Part[] Parts;

    /// <summary>0 = ikke vej, 255 = vej, 1..254 = overgang; vejH er vejens højde.</summary>
    public static int Cell(float x, float z, out float vejH) { vejH = 0f; return 0; }

    public class Part
    {
        public string Name;
        public Vector3[] V;
        public int[] T;
        public Color Col;
    }
}
