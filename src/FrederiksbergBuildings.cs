/*
 * Frederiksberg's footprint houses as "kind floors wall roof shop:dx,dz dx,dz ..." strings, read by
 * VoxelWorld's BuildFbgBlocks. This edition has no Copenhagen data, so the list is empty.
 */

/// <summary>Frederiksbergs husblokke (tom i denne udgave).</summary>
public static class FrederiksbergBuildings { public static string[] Blocks = new string[0]; }
