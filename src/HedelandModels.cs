/*
 * Keeps Hedeland's places and data strings in static read-only fields, with a helper that appends
 * the Base64 encoding of bytes to a prefix.
 */
using System;

/// <summary>
/// Holds the places and model data strings for Hedeland.
/// </summary>
public static class HedelandModels
{
    public static readonly TierenModels.P[] Place = { new TierenModels.P("HedelandStation", -1179f, 12f, 0f) };

    public static readonly string[] Data = {
        D("HedelandStation|8,11,5|215,180,90,10;120,40,35,8;60,70,60,0;200,205,210,0|", new byte[] { 0, 160, 1, 3, 3, 2, 1, 36, 4, 1, 1, 1, 3, 2, 1, 1, 4, 1, 1, 26, 4, 1, 1, 4, 4, 1, 1, 2, 4, 1, 1, 1, 3, 2, 1, 1, 4, 1, 1, 26, 4, 1, 1, 4, 4, 1, 1, 41, 2, 40, 0, 8, 2, 24, 0, 24, 2, 8 }),
    };

    // Builds a string from a prefix and Base64-encoded bytes.
    private static string D(string h, byte[] b)
    {
        return h + System.Convert.ToBase64String(b);
    }
}
