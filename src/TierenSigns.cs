/*
 * Defines one scale constant on a static partial class.
 */
using UnityEngine;

public static partial class TierenSigns
{
    /// <summary>
    /// World units per pixel; 40 pixels give exactly 1 unit.
    /// </summary>
    public const float Px = 0.025f;
}
