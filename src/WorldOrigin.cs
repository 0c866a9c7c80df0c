/*
 * Floating origin: the scene is drawn relative to Offset, so Unity coordinates stay small however
 * far the rider gets from the data origin. ToUnity and ToData convert between the two frames.
 * Follow recentres on the rider once he is more than Range metres from the origin, and MoveTo
 * re-bases the origin on a given point; both shift every root object by the change, so what is
 * already placed stays where it is in data coordinates.
 */
using UnityEngine;

/// <summary>
/// Flydende nulpunkt: Unity-koordinat = datakoordinat - Offset.
/// </summary>
public static class WorldOrigin
{
    public static Vector3 Offset;
    const float Range = 1000f;

    public static Vector3 ToUnity(Vector3 data) { return data - Offset; }
    public static Vector3 ToData(Vector3 unity) { return unity + Offset; }

    /// <summary>Flytter nulpunktet til rytteren, når han er mere end Range fra det (vandret).</summary>
    public static void Follow(Vector3 data)
    {
        if (new Vector2(data.x - Offset.x, data.z - Offset.z).magnitude > Range)
            MoveTo(new Vector3(data.x, 0f, data.z));
    }

    /// <summary>Sætter nulpunktet til p og flytter alle rodobjekter tilsvarende.</summary>
    public static void MoveTo(Vector3 p)
    {
        Vector3 d = p - Offset;
        Offset = p;
        foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            if (t.parent == null)
                t.position -= d;
    }
}
