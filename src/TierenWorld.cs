/*
 * Converts between scene metres and latitude and longitude using a flat-grid model around one
 * origin, and holds static tables of placed models and encoded mesh strings.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static class TierenGeo
{
    /// <summary>
    /// K is metres per degree of latitude; a degree of longitude spans K times CosLat metres.
    /// </summary>
    const double Lat0 = 55.6753421, Lon0 = 12.1659958, K = 111195.080234, CosLat = 0.563881518;
    public static void ToLatLon(float x, float z, out double lat, out double lon)
    { lat = Lat0 + z / K; lon = Lon0 + x / (K * CosLat); }
    public static void FromLatLon(double lat, double lon, out float x, out float z)
    { x = (float)((lon - Lon0) * K * CosLat); z = (float)((lat - Lat0) * K); }
}

public static class TierenModels
{
    public const int G = 4;
    public class P
    {
        public string Name; public float X, Z, Yaw;
        /// <summary>
        /// The fourth argument sets Yaw, not a coordinate.
        /// </summary>
        public P(string n, float x, float z, float y) { Name = n; X = x; Z = z; Yaw = y; }
    }
    public static readonly P[] Place = new P[] { new P("TierenGaard", 907.2f, -1005.9f, 114.8f) };

    /// <summary>
    /// Puts h unchanged before the Base64 text of b.
    /// </summary>
    static string D(string h, byte[] b) { return h + Convert.ToBase64String(b); }
    public static readonly string[] Data = new string[] {
        D("TierenGaard|10,11,6|150,45,35,12;70,62,58,8;90,60,35,0;200,205,210,0|", new byte[] { 0, 240, 1, 4, 3, 2, 1, 55, 4, 1, 1, 2, 3, 2, 1, 2, 4, 1, 1, 42, 4, 1, 1, 6, 4, 1, 1, 2, 4, 1, 1, 2, 3, 2, 1, 2, 4, 1, 1, 42, 4, 1, 1, 6, 4, 1, 1, 61, 2, 60, 0, 10, 2, 40, 0, 30, 2, 20 }),
    };
}
