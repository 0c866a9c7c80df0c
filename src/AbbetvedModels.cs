/*
 * Placed voxel models in the Abbetved part of the map, read by LandSet.UseHedebo into LM, in the
 * same formats as GanloeseModels (Place: name, x, z, yaw; Data: DecodeModel records built from a
 * header and the run bytes). Made up: a black-tarred barn at Kirkerup, north of Lang.
 */
using System;

/// <summary>
/// Huse i Abbetved-delen.
/// </summary>
public static class AbbetvedModels
{
    public static readonly TierenModels.P[] Place = { new TierenModels.P("AbbetvedLade", 3181.4f, 5758f, -176.4f) };

    static string D(string h, byte[] b) { return h + Convert.ToBase64String(b); }
    public static readonly string[] Data = {
        D("AbbetvedLade|8,12,6|40,38,36,10;140,60,40,10;120,90,50,0;90,90,90,0|", new byte[] { 0, 192, 1, 3, 3, 2, 1, 44, 4, 1, 1, 1, 3, 2, 1, 1, 4, 1, 1, 34, 4, 1, 1, 4, 4, 1, 1, 2, 4, 1, 1, 1, 3, 2, 1, 1, 4, 1, 1, 34, 4, 1, 1, 4, 4, 1, 1, 97, 2, 48, 0, 8, 2, 32, 0, 24, 2, 16 }),
    };
}
