/*
 * The Hvidovrevej junction by Holbækmotorvejen: the traffic island as paired edge points (HelleV,
 * HelleO) with their heights, the parking area's polygon and the hedge's polyline, read by
 * VoxelWorld's BuildHolbaekPynt. This edition has no Copenhagen data, so every table is empty.
 */
using UnityEngine;

/// <summary>Hvidovrevejs helle, P-plads og hæk (tomme i denne udgave).</summary>
public static class HolbaekKryds
{
    public static Vector2[] HelleV = new Vector2[0], HelleO = new Vector2[0], PPlads = new Vector2[0], Haek = new Vector2[0];
    public static float[] HelleYV = new float[0], HelleYO = new float[0];
}
