/*
 * The other riders on the fixed route. This edition creates none; whatever adds them puts their
 * objects in Riders, and the members compute from those: Active while there are any, SameDir the
 * data positions of those heading the rider's way (dots on the minimap), and PassShift the
 * sideways move to the left while the rider passes one of them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>De andre ryttere på den faste rute.</summary>
public static class RouteRiders
{
    /// <summary>De andre rytteres objekter; ingen i denne udgave.</summary>
    public static readonly List<Transform> Riders = new List<Transform>();

    static CourseFollower Rider => Object.FindFirstObjectByType<CourseFollower>();

    /// <summary>Sand når rytteren har en fast rute (en plan eller en startvej).</summary>
    public static bool Published() { var f = Rider; return f != null && f.PlanRoute(out _, out _); }

    public static bool Active => Riders.Count > 0;

    public static List<Vector3> SameDir
    {
        get
        {
            var l = new List<Vector3>();
            var f = Active ? Rider : null;
            if (f != null)
                foreach (var r in Riders) if (Vector3.Dot(r.forward, f.transform.forward) > 0f) l.Add(WorldOrigin.ToData(r.position));
            return l;
        }
    }

    /// <summary>Meter til venstre mens rytteren overhaler: 1 m fra 3 m bag en rytter i samme retning til 6 m forbi ham.</summary>
    public static float PassShift
    {
        get
        {
            var f = Active ? Rider : null;
            if (f != null)
                foreach (var q in SameDir)
                {
                    float ahead = Vector3.Dot(q - WorldOrigin.ToData(f.transform.position), f.transform.forward);
                    if (ahead > -6f && ahead < 3f) return 1f;
                }
            return 0f;
        }
    }
}
