/*
 * Frederiksberg's serialized voxel models as "name|X,Y,Z|palette|base64 runs" records, looked up
 * by name through VoxelWorld's FbgModel. This edition has no Copenhagen data, so the list is empty.
 */

/// <summary>Frederiksbergs voxelmodeller (tom i denne udgave).</summary>
public static class FrederiksbergModels { public static string[] Data = new string[0]; }
