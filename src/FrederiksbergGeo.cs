/*
 * Converts metres to degrees with a flat linear approximation around the reference point,
 * shrinking longitude degrees by the cosine of its latitude.
 */
using UnityEngine;

/// <summary>
/// Omregner lokale x/z-koordinater (meter) til bredde- og længdegrad.
/// </summary>
public static class FrederiksbergGeo
{
    // Referencepunkt (55.6752027N 12.5257444E)
    const double Lat0 = 55.6752027, Lon0 = 12.5257444;
    const double K = 111195.080234;               // metre pr. grad bredde
    const double CosLat = 0.563890666;            // cos(55.6752027°)
    // meter pr. grad længde
    const double T = K * CosLat;

    public static void ToLatLon(float x, float z, out double lat, out double lon)
    {
        // For z = 111.195, lat rises by 0.001 degrees.
        lat = Lat0 + z / K;
        lon = Lon0 + x / T;
    }
}
