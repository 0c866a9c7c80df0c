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
    public static readonly TierenModels.P[] Place;

    public static readonly string[] Data;

    // Builds a string from a prefix and Base64-encoded bytes.
    private static string D(string h, byte[] b)
    {
        return h + System.Convert.ToBase64String(b);
    }
}
