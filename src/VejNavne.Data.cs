/*
 * The street-name tables for route 3, built once by the static constructor from the roads route 3
 * rides: the main loop (TierenData, closed, s = 0 at the finish) and the Afst core (TierenArms).
 * Each road piece is cut into segments of at most 40 m; a segment gets its centre (whole metres),
 * its heading (degrees from +x toward +z, 0-179) and the name that holds at its arc length: the
 * name changes at the arc lengths in the road's list. The names are made up like the roads.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class VejNavne
{
    static VejNavne()
    {
        Navn = new[] { "Marbjergholmsvej", "Slæggerupvej", "Soderupvej", "Krogager", "Ågerupvej" };
        var x = new List<short>(); var z = new List<short>(); var ret = new List<byte>(); var n = new List<short>();
        // Én vej: punkterne px/pz fra i0 (antal c, lukket eller ej), navnet navn[q] fra buelængden skift[q-1]
        void Vej(float[] px, float[] pz, int i0, int c, bool lukket, float[] skift, short[] navn)
        {
            float s = 0f;
            for (int i = 0; i < (lukket ? c : c - 1); i++)
            {
                float ax = px[i0 + i], az = pz[i0 + i], bx = px[i0 + (i + 1) % c], bz = pz[i0 + (i + 1) % c];
                float len = Mathf.Sqrt((bx - ax) * (bx - ax) + (bz - az) * (bz - az));
                int k = Mathf.CeilToInt(len / 40f);
                byte r = (byte)((Mathf.RoundToInt(Mathf.Atan2(bz - az, bx - ax) * Mathf.Rad2Deg) + 360) % 180);
                for (int j = 0; j < k; j++)
                {
                    float t = (j + 0.5f) / k;
                    int q = 0;
                    while (q < skift.Length && s + t * len >= skift[q]) q++;
                    x.Add((short)Mathf.RoundToInt(ax + (bx - ax) * t)); z.Add((short)Mathf.RoundToInt(az + (bz - az) * t));
                    ret.Add(r); n.Add(navn[q]);
                }
                s += len;
            }
        }
        Vej(TierenData.X, TierenData.Z, 0, TierenData.X.Length, true, new[] { 2563f, 5891f }, new short[] { 0, 1, 2 });
        int a = System.Array.IndexOf(TierenArms.Names, "Afst");
        Vej(TierenArms.X, TierenArms.Z, TierenArms.Start[a], TierenArms.Count[a], false, new[] { 990f }, new short[] { 3, 4 });
        X = x.ToArray(); Z = z.ToArray(); Ret = ret.ToArray(); N = n.ToArray();
    }
}
