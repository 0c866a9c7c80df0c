/*
 * Placed voxel models in the Ganløse part of the map, read by LandSet.UseHedebo into LM. Place
 * names a model, its x, z and yaw; Data holds the records VoxelWorld.DecodeModel reads:
 * "name|sx,sy,sz|r,g,b,noise;...|" followed by the Base64 of (palette index, run length) byte
 * pairs, x fastest, then z, then y (height), index 0 air; the lowest LM.G layers sink into the
 * ground and are left empty. Made up: a white farm house at Hove, south of Lang.
 */
using System;

/// <summary>
/// Huse i Ganløse-delen.
/// </summary>
public static class GanloeseModels
{
    public static readonly TierenModels.P[] Place = { new TierenModels.P("GanloeseGaard", 4309.4f, 5629.5f, -176.4f) };

    static string D(string h, byte[] b) { return h + Convert.ToBase64String(b); }
    public static readonly string[] Data = {
        D("GanloeseGaard|10,12,6|228,224,212,8;50,52,58,8;110,70,40,0;150,170,185,0|", new byte[] { 0, 240, 1, 4, 3, 2, 1, 55, 4, 1, 1, 2, 3, 2, 1, 2, 4, 1, 1, 42, 4, 1, 1, 6, 4, 1, 1, 2, 4, 1, 1, 2, 3, 2, 1, 2, 4, 1, 1, 42, 4, 1, 1, 6, 4, 1, 1, 121, 2, 60, 0, 10, 2, 40, 0, 30, 2, 20 }),
    };
}
