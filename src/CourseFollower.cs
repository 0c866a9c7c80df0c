/*
 * Moves the rider each frame by arc length, either along the main track (course positions,
 * distanceMeters) or along one of several polyline paths (detS), and switches between them at
 * junctions. PrepareDetour builds the junction network once, on first use, from road polylines the
 * course supplies; each junction's legs say which path, at which arc length, leads away in which
 * direction. Update computes grade, speed and a smoothed lane offset and advances the position.
 * UpdateDetour then detects gate crossings and shows turn arrows, and Pass picks a leaving leg and
 * builds a temporary bend path (index 2) that hands over to that leg when it ends. PlanRoute,
 * PrepareRemaining and RemainingToFinish reuse the same junction data to trace the planned loop
 * and estimate the distance left, while LateUpdate places the camera after Update has placed the
 * bike and takes queued screenshots. StartOnArm and SetPlanTurns must be called before the first
 * Update for the spawn and the route to use them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Drives the rider along the loaded course and its side roads, choosing turns at junctions, and places the
/// camera in one of several views (C or the bike's front right button cycles them). Speed comes from the
/// connected bike sensor, from simulated power (rider power + gravity + drag) or from a constant km/h.
/// </summary>
public class CourseFollower : MonoBehaviour
{
    /// <summary>
    /// Required: Update does nothing while it is null. It supplies the main track's positions,
    /// grades, lap length and lane offsets, the side road polylines and the paved-surface tests
    /// used throughout.
    /// </summary>
    public CourseBuilder course;

    /// <summary>
    /// simulatePower only matters when no bike sensor is connected, because the sensor speed always
    /// wins; with simulation off too, the speed is fixed at speedKmh.
    /// </summary>
    [Header("Fart")]
    [Tooltip("Til: fart udregnes af effekt og stigning (som i virkeligheden). Fra: fast fart.")]
    public bool simulatePower = true;
    /// <summary>
    /// Constant rider power for the simulation; Update turns it into a forward force by dividing by
    /// the speed, which is held to at least 1 m/s for that division.
    /// </summary>
    public float powerWatts = 180f;
    /// <summary>
    /// Used twice in the simulation: in the gravity and rolling terms, and as the mass that the net
    /// force accelerates.
    /// </summary>
    public float massKg = 85f;          // rider + bike
    /// <summary>
    /// Drag area, multiplied by half the air density of 1.225 kg/m³ and by the square of the speed.
    /// </summary>
    public float cda = 0.35f;
    /// <summary>
    /// Rolling resistance coefficient, applied to the weight component normal to the slope.
    /// </summary>
    public float crr = 0.005f;
    /// <summary>
    /// Fixed speed when simulation is off, and the starting speed that Start sets in every mode.
    /// </summary>
    public float speedKmh = 25f;

    /// <summary>
    /// distanceMeters below is written by the code, not just shown. It is never wrapped, so it
    /// keeps growing over laps, and lap positions come from Mathf.Repeat with course.TotalLength.
    /// While on a side path it keeps its last value; when a bend starts from the main track it is
    /// parked at lapBase plus the arrival gate.
    /// </summary>
    [Header("Status (kun visning)")]
    [Tooltip("Position langs banen (meter). Går baglæns, når man vender om.")]
    public float distanceMeters;
    /// <summary>
    /// +1 rides toward increasing arc length and -1 toward decreasing. On a bend it is always +1,
    /// and the real direction comes back from bendTo when the bend ends.
    /// </summary>
    public int Direction { get { return dir; } }
    /// <summary>
    /// True for the whole U-turn started by StartTurn, until turnT reaches 1.
    /// </summary>
    public bool Turning { get { return turning; } }
    public float SpeedMs { get; private set; }   // current speed along the track, m/s
    /// <summary>
    /// Counts from the speed alone, so it keeps counting at full speed during a U-turn even though
    /// the position step is scaled by speedScale.
    /// </summary>
    public float Odometer { get; private set; }  // metres ridden
    /// <summary>
    /// Signed by dir, so positive means climbing in the riding direction; on side paths it is
    /// estimated from heights 5 m on either side.
    /// </summary>
    public float GradePercent { get; private set; }
    /// <summary>
    /// Stays zero until the first Update; RemainingToFinish falls back to the transform position in
    /// that case.
    /// </summary>
    public Vector3 RoadPoint { get; private set; }
    /// <summary>
    /// True on every path except the main track, including a bend.
    /// </summary>
    public bool OnDetour { get { return onDet; } }

    /// <summary>
    /// laneOffset is handed to course.RideLateral for the main track lane; side paths use their own
    /// widths instead.
    /// </summary>
    [Tooltip("Afstand fra vejens midte til cyklistens spor (meter). Sporet er til højre for kørselsretningen.")]
    public float laneOffset = 1.5f;
    /// <summary>
    /// Duration of a U-turn in seconds; Update treats anything below 0.5 as 0.5.
    /// </summary>
    public float turnSeconds = 3.2f;

    private int dir = 1;
    private bool turning;
    /// <summary>
    /// turnT runs from 0 to 1 over the U-turn, and the lateral offset is eased from turnFromLat to
    /// turnToLat by the same smoothed fraction.
    /// </summary>
    private float turnT, turnFromLat, turnToLat;
    /// <summary>
    /// The code tests this sentinel as lateral &lt; -900; Update then snaps straight to the wanted
    /// lane instead of easing into it.
    /// </summary>
    private float lateral = -999f;   // offset from the road centre line (m); -999 = not yet set

    private const float Gate = 14f;       // distance from a junction centre to its legs' gates
    private const float ArrowDist = 150f; // turn arrows are shown within this distance of a junction
    /// <summary>
    /// A junction: its centre point and the legs that meet there.
    /// </summary>
    private class Junc { public Vector3 c; public Leg[] legs; }
    /// <summary>
    /// One way into or out of a junction. Because Leg is a struct, every read copies it, so
    /// changing a local copy (as the Plan 8 pruning does when renaming) leaves the junction's own
    /// array untouched.
    /// </summary>
    private struct Leg
    {
        /// <summary>
        /// Path index: 0 main track, 1, 3, 4 and 5 fixed side roads, 10 + i extra roads.
        /// </summary>
        public int path;
        /// <summary>
        /// Arc length on that path at the junction centre; Turn measures 40 m out from here.
        /// </summary>
        public float s;
        /// <summary>
        /// Arc length where the rider crosses into or out of the junction, usually Gate metres from
        /// the centre. Arrival is detected here and a bend starts here.
        /// </summary>
        public float gate;
        /// <summary>
        /// Direction of travel when leaving along this leg. A rider arrives on the leg while riding
        /// -outDir, which is how every search matches legs against the current dir.
        /// </summary>
        public int outDir;
        /// <summary>
        /// Matched by the turn plan and by ArrowText; the same name may appear at several
        /// junctions.
        /// </summary>
        public string name;
    }
    // Paths: 0 = main course, 1 = side road core, 2 = generated bend, 3..5 = named side roads, 10+ = extra roads (xPts)
    private Junc[] juncs;
    /// <summary>
    /// Guards the one-time network build. It is set before building, so a failed build is not
    /// retried every frame.
    /// </summary>
    private bool detTried;
    private bool onDet;
    private bool det => juncs != null;
    /// <summary>
    /// Pending spawn arm. It stays non-null until ApplyStart runs in the first Update, and while it
    /// is set JumpReady and RemainingToFinish report not ready.
    /// </summary>
    private string startArm;
    private float startS;
    private int startDir;
    /// <summary>
    /// Flat list of name pairs that PlanLeg reads two at a time; an odd last entry is ignored.
    /// </summary>
    private string[] planTurns;
    /// <summary>
    /// Copy of the spawn arm that outlives startArm, so PlanRoute can still begin the route there
    /// after ApplyStart.
    /// </summary>
    private string planArm;

    /// <summary>
    /// Index of the path being ridden, numbered as Leg.path, with 2 for a bend.
    /// </summary>
    private int cur;
    /// <summary>
    /// Polylines per path: core is path 1, bend the temporary path 2, aag 3, hv 4, ln 5. Each has
    /// matching cumulative horizontal arc lengths and a total length.
    /// </summary>
    private Vector3[] core, bend, aag, hv, ln;
    private float[] coreAcc, bendAcc, aagAcc, hvAcc, lnAcc;
    private float coreLen, bendLen, aagLen, hvLen, lnLen;
    private float detEnterS;
    /// <summary>
    /// Leg that a bend hands the rider to when detS reaches bendLen; its gate and outDir become the
    /// new position and direction.
    /// </summary>
    private Leg bendTo;
    /// <summary>
    /// Number of filled slots in the extra-road arrays; extra road i is path 10 + i.
    /// </summary>
    private int xCount;
    /// <summary>
    /// Default turn (-1 left, 0 straight, 1 right) chosen with the arrows. Pass uses it when the
    /// arrows are no longer showing at the gate.
    /// </summary>
    private int pendingDef;

    /// <summary>Spawn starts on the named side road at arc length s, facing direction d. Call before the first Update.</summary>
    public void StartOnArm(string arm, float s, int d)
    {
        // A negative s cancels the arm start, so ApplyStart never runs. Otherwise startDir is
        // normalised to +1 or -1, with 0 counting as forward.
        startArm = s >= 0f ? arm : null;
        startS = s;
        startDir = d >= 0 ? 1 : -1;
        planArm = startArm;
    }

    /// <summary>Turn plan as pairs of leg names: arriving leg, leaving leg.</summary>
    public void SetPlanTurns(string[] pairs)
    {
        // The array is kept as given, not copied, and is read at each junction pass.
        planTurns = pairs;
    }

    public int PathIndex { get { return cur; } }
    /// <summary>
    /// Arc length on the current path: detS on side paths and bends, otherwise the unwrapped main
    /// track distance.
    /// </summary>
    public float PathS { get { return onDet ? detS : distanceMeters; } }
    /// <summary>
    /// False until the pending arm start has been applied.
    /// </summary>
    public bool JumpReady { get { return startArm == null && course != null; } }

    /// <summary>Places the rider on a path at arc length s, facing direction d.</summary>
    public bool JumpTo(int path, float s, int d)
    {
        // Path 2 is a bend built by Pass with its own points and handover leg, so jumping onto one
        // and leaving one part way are both refused. A U-turn in progress is also left to finish.
        if (course == null || turning || path == 2 || cur == 2)
            return false;
        if (path != 0)
        {
            // Side roads exist only after PrepareDetour, so it must run before PathLen can report
            // a length for them; an unknown or empty path fails the jump.
            if (!detTried)
                PrepareDetour();
            if (PathLen(path) <= 0f)
                return false;
        }
        // Hiding the arrows and setting arrowJ = -1 keeps Pass from using a choice made at a
        // junction on the old path.
        if (arrowJ >= 0)
        {
            JunctionArrows.Hide();
            arrowJ = -1;
        }
        SetPath(path);
        // Main track positions live in distanceMeters and all other paths in detS; the other
        // variable keeps its old value.
        if (path == 0)
            distanceMeters = s;
        else
            detS = s;
        dir = d >= 0 ? 1 : -1;
        // Forces Update to snap to the new lane rather than slide across from the old position.
        lateral = -999f;
        return true;
    }

    /// <summary>Route from the start along the turn plan until it closes a loop or ends.</summary>
    public bool PlanRoute(out Vector3[] pts, out float len)
    {
        // Traces the route junction by junction on the same data the rider uses. It finds the next
        // arriving gate ahead, samples the path to it every 10 m, picks the leaving leg as Pass
        // would without a rider choice, and continues. The result is a horizontal-distance
        // polyline for PrepareRemaining.
        pts = null; len = 0f;
        // Without a plan or a start arm there is no route to trace.
        if (course == null || (planTurns == null && planArm == null))
            return false;
        if (!detTried)
            PrepareDetour();
        // The network can fail to build, for example when the Afst road is missing.
        if (juncs == null)
            return false;

        int p = 0, d = 1;
        float s = distanceMeters;        // main track is the default start
        if (planArm != null)
        {
            p = ArmPath(planArm);
            if (p < 0 || PathLen(p) <= 0f)
                return false;
            s = startS;
            d = startDir;
        }

        // Lap length, used to wrap distances on the main track only.
        float lap = course.TotalLength;
        const float spacing = 10f;
        Vector3 start = OnPath(p, s);
        var l = new System.Collections.Generic.List<Vector3> { start };
        float tot = 0f;
        // Caps of 400 junctions and 120 km stop a plan that never returns to the start.
        for (int iter = 0; iter < 400 && tot < 120000f; iter++)
        {
            // The next junction along the current direction
            int bj = -1, bl = -1;
            float bestg = 1e9f;
            for (int j = 0; j < juncs.Length; j++)
                for (int k = 0; k < juncs[j].legs.Length; k++)
                {
                    Leg f = juncs[j].legs[k];
                    // Only legs that are arrived at while riding in d count; their outDir is the
                    // opposite of d.
                    if (f.path != p || f.outDir != -d)
                        continue;
                    // Distance ahead to the gate. On the main track it wraps, so a gate just past
                    // the lap seam counts as ahead: with a 10000 m lap, s = 9900, gate = 100 and d
                    // = 1 give Repeat(-9800, 10000) = 200. On open paths a negative value means
                    // behind.
                    float g = p == 0 ? Mathf.Repeat((f.gate - s) * d, lap) : (f.gate - s) * d;
                    // The 0.05 m margin skips the gate the route is standing on after the previous
                    // junction.
                    if (g > 0.05f && g < bestg) { bestg = g; bj = j; bl = k; }
                }
            // No junction ahead: the main track stops the trace, and an open path is followed to
            // its end.
            if (bj < 0)
            {
                // No junction ahead: follow to the end of an open path (the main track wraps with the lap)
                if (p == 0)
                    break;
                // Distance to the end of the open path in the riding direction, never negative.
                bestg = Mathf.Max(0f, d > 0 ? PathLen(p) - s : s);
            }
            // Points up to the junction gate
            bool closed = false;
            // Samples every 10 m and always ends exactly at the gate: for bestg = 25 the steps are
            // 10, 20 and 25.
            for (float o = spacing; o < bestg + spacing; o += spacing)
            {
                float step = Mathf.Min(o, bestg);
                Vector3 q = OnPath(p, s + d * step);
                l.Add(q);
                // After more than 1 km, a point within 12 m of the start counts as having closed
                // the loop.
                if (tot + step > 1000f && Flat(q - start) < 12f)
                {
                    tot += step;   // back at the start: the loop is closed
                    closed = true;
                    break;
                }
                if (step >= bestg)
                    break;
            }
            if (closed)
                break;
            // The full gap is counted even though the last sample step is capped to it.
            tot += bestg;
            s += d * bestg;
            // An open path that ended without a junction ends the route.
            if (bj < 0)
                break;
            Junc cr = juncs[bj];
            Leg cl = cr.legs[bl];
            // Turn: the plan's leg if present among the junction's legs, else straight ahead
            int ti = PlanLeg(cr, bl);
            int ni = -1, oi = -1, wi = -1;
            // Same defaults as Pass: straight through on the same path, else the first leg onto
            // the main track forwards, else the first other leg.
            for (int x = 0; x < cr.legs.Length; x++)
            {
                if (x == bl)
                    continue;
                Leg o = cr.legs[x];
                if (o.path == cl.path && o.outDir == -cl.outDir)
                    ni = x;                   // straight through
                if (o.path == 0 && o.outDir == 1 && oi < 0)
                    oi = x;                   // onto the main track
                if (wi < 0)
                    wi = x;
            }
            if (ti < 0)
                ti = ni >= 0 ? ni : oi >= 0 ? oi : wi;
            if (ti < 0)
                break;
            Leg nl = cr.legs[ti];
            // A straight-through leg needs no extra points, because s already sits at the arrival
            // gate on the same path. Any other leg adds the junction centre and the new gate, and
            // the trace continues from there on the new path.
            if (nl.path != cl.path || nl.outDir != -cl.outDir)
            {
                // Turning: via the junction centre, at the mean height of both gates
                Vector3 a = OnPath(cl.path, cl.gate), b = OnPath(nl.path, nl.gate);
                Vector3 mid = cr.c;
                // The centre's height is taken as the mean of the two gate heights.
                mid.y = 0.5f * (a.y + b.y);
                l.Add(mid);
                l.Add(b);
                // Adds the horizontal lengths of both straight pieces through the centre.
                tot += Flat(mid - a) + Flat(b - mid);
                p = nl.path;
                s = nl.gate;
                d = nl.outDir;
            }
        }
        // With 10 m sampling, fewer than 20 points means a route under roughly 200 m, which is
        // rejected.
        if (l.Count < 20)
            return false;
        pts = l.ToArray();
        len = tot;
        return true;
    }

    /// <summary>Planned route, the route distance at each junction and the junction graph for the remaining-distance estimate.</summary>
    private void PrepareRemaining()
    {
        // Builds three things once: the planned route polyline with cumulative distances, each
        // junction's distance along that route (rtJ), and a weighted junction graph (adjTo, adjW)
        // for finding the way back when off route. rtTried is set first, so a failed build is not
        // repeated.
        rtTried = true;
        if (course == null)
            return;
        if (!detTried)
            PrepareDetour();

        Vector3[] pts;
        float tot;
        if (PlanRoute(out pts, out tot))
        {
            // rtAcc is recomputed with Flat, so it can differ slightly from the length PlanRoute
            // counted; everything below uses rtAcc.
            rtPts = pts;
            rtAcc = new float[pts.Length];
            for (int i = 1; i < pts.Length; i++)
                rtAcc[i] = rtAcc[i - 1] + Flat(pts[i] - pts[i - 1]);
            rtLen = rtAcc[pts.Length - 1];
        }
        else
            rtLen = course.TotalLength;

        // Without a route the finish is one lap of the main track. Either way the method stops
        // here if no junctions exist, leaving rtJ and adjTo null.
        if (juncs == null)
            return;
        int n = juncs.Length;
        rtJ = new float[n][];
        for (int j = 0; j < n; j++)
        {
            var v = new System.Collections.Generic.List<float>();
            if (rtPts != null)
            {
                // Records the route distance at points within 12 m of the junction. A new entry
                // only starts 60 m after the previous one, so a single pass gives one value, while
                // a junction passed twice on the route gets two.
                for (int i = 0; i < rtPts.Length; i++)
                    if (Flat(rtPts[i] - juncs[j].c) < 12f && (v.Count == 0 || rtAcc[i] - v[v.Count - 1] > 60f))
                        v.Add(rtAcc[i]);
            }
            else
            {
                // No route: the junction's main track position is the mean of its main track
                // gates, which sit Gate either side of the centre. Gates at 486 and 514 give 500,
                // wrapped into the lap.
                float sm = 0f;
                int nm = 0;
                foreach (Leg l in juncs[j].legs)
                    if (l.path == 0) { sm += l.gate; nm++; }
                if (nm > 0)
                    v.Add(Mathf.Repeat(sm / nm, rtLen));
            }
            // Null marks a junction that touches no part of the route.
            rtJ[j] = v.Count > 0 ? v.ToArray() : null;
        }

        // Junction-to-junction links: distance along the path between them, plus a fixed turning cost
        float lap = course.TotalLength;
        // For each leaving leg, the edge goes to the nearest other junction with an arriving gate
        // ahead on the same path. Its weight is the path distance between the gates plus 28 m for
        // turning.
        adjTo = new int[n][];
        adjW = new float[n][];
        for (int j = 0; j < n; j++)
        {
            var tv = new System.Collections.Generic.List<int>();
            var wv = new System.Collections.Generic.List<float>();
            foreach (Leg o in juncs[j].legs)
            {
                int bi = -1;
                float bw = 1e9f;
                for (int i = 0; i < n; i++)
                {
                    if (i == j)
                        continue;
                    foreach (Leg l in juncs[i].legs)
                    {
                        if (l.path != o.path || l.outDir != -o.outDir)
                            continue;
                        // Same wrap rule as PlanRoute: only the main track wraps around the lap.
                        float g = o.path == 0 ? Mathf.Repeat((l.gate - o.gate) * o.outDir, lap) : (l.gate - o.gate) * o.outDir;
                        if (g > 0.05f && g < bw)
                        {
                            bw = g;
                            bi = i;
                        }
                    }
                }
                // A leg with no junction ahead, such as a dead end, adds no edge.
                if (bi >= 0)
                {
                    tv.Add(bi);
                    wv.Add(bw + 28f);
                }
            }
            adjTo[j] = tv.ToArray();
            adjW[j] = wv.ToArray();
        }
    }

    /// <summary>
    /// Index of the route point last matched to the rider; -1 until the first match. It centres the
    /// next search window.
    /// </summary>
    private int rtIdx = -1;
    /// <summary>
    /// True when the last estimate found the rider off the planned route.
    /// </summary>
    private bool rtOff;
    /// <summary>Ride line from the rider to the next junction ahead (or up to 3 km / the path end).</summary>
    public bool AheadToJunction(out Vector3[] pts, out float len, out int key)
    {
        // Builds the line the rider will follow to the next junction on the current path. On a
        // bend the search starts from the gate the bend hands over to.
        pts = null; len = 0f; key = 0;
        if (course == null || juncs == null)
            return false;
        // Position along the current path (main track: s within the lap)
        int path = cur == 2 ? bendTo.path : cur;
        int d = cur == 2 ? bendTo.outDir : dir;
        // Position in path terms: the bend's target gate, the main track distance within the lap,
        // or detS.
        float s = cur == 2 ? bendTo.gate : cur == 0 ? Mathf.Repeat(distanceMeters, course.TotalLength) : detS;
        float lap = course.TotalLength;

        // Nearest junction ahead on the current path
        int bj = -1;
        float bestg = 1e9f;
        for (int j = 0; j < juncs.Length; j++)
            for (int k = 0; k < juncs[j].legs.Length; k++)
            {
                Leg f = juncs[j].legs[k];
                if (f.path != path || f.outDir != -d)
                    continue;
                // Same gap rule as PlanRoute; only legs arrived at in the riding direction count.
                float g = path == 0 ? Mathf.Repeat((f.gate - s) * d, lap) : (f.gate - s) * d;
                if (g > 0.05f && g < bestg)
                {
                    bestg = g;
                    bj = j;
                }
            }
        // Without a junction ahead the line runs at most 3 km (or one lap) on the main track,
        // otherwise to the end of the open path.
        if (bj < 0)
            bestg = path == 0 ? Mathf.Min(3000f, lap) : Mathf.Max(0f, d > 0 ? PathLen(path) - s : s);
        // Adds Gate so the line reaches past the gate to the junction centre.
        bestg += bj >= 0 ? Gate : 0f;
        // Lines shorter than 20 m are not returned.
        if (bestg < 20f)
            return false;

        var l = new System.Collections.Generic.List<Vector3>();
        float pathLen = PathLen(path);
        // Points every 5 m, the last exactly at bestg. Open paths are clamped, so a line running
        // past the end repeats the end point.
        for (float o = 0f; ; o += 5f)
        {
            float go = Mathf.Min(o, bestg);
            float sg = s + d * go;
            if (path != 0)
                sg = Mathf.Clamp(sg, 0f, pathLen);   // open path: stop at its end
            l.Add(OnPath(path, sg));
            if (go >= bestg)
                break;
        }
        pts = l.ToArray();
        len = bestg;
        // Changes whenever the path, junction or direction changes. Path 4, junction 2, riding
        // backwards gives 400012 + 14 + 2 = 400028; without a junction bj is -1 and adds -7.
        key = path * 100003 + bj * 7 + (d > 0 ? 1 : 2);   // path + junction + direction
        // Needs at least three points; a 20 m line at 5 m spacing already has five.
        return pts.Length > 2;
    }

    /// <summary>Metres left to the finish along the planned route; when off the route, the shortest way back to it.</summary>
    public bool RemainingToFinish(out float meters, out bool off)
    {
        // Outputs start as the cached result, so a call between recomputations returns the last
        // estimate.
        meters = rtLeft; off = rtOff;
        // Nothing is estimated until the arm start has been applied.
        if (course == null || startArm != null)
            return false;
        // The first call builds the route data; rtLen stays 0 if the route data had to be built
        // without a course.
        if (!rtTried)
            PrepareRemaining();
        if (rtLen <= 0f)
            return false;
        if (Time.unscaledTime < rtNext)    // recompute at most twice a second
            return rtLeft >= 0f;
        // The next recompute is due half a second later, counted in unscaled time.
        rtNext = Time.unscaledTime + 0.5f;
        // Uses the centre line point rather than the lane position, and falls back to the
        // transform before the first Update. Only the horizontal part of the bike's heading is
        // used.
        Vector3 p = RoadPoint.sqrMagnitude > 0f ? RoadPoint : transform.position, f = transform.forward;
        f.y = 0f;
        bool byRoute;
        if (rtPts != null)
        {
            int n = rtPts.Length;
            // Searches the whole route the first time, then only from 20 points behind to 80 ahead
            // of the last match. Indices are clamped, so near the ends the same point is simply
            // tested again.
            int lo = 0, hi = n - 1;
            if (rtIdx >= 0)
            {
                lo = rtIdx - 20;
                hi = rtIdx + 80;
            }
            int b = -1;
            float bestd = 1e18f;
            for (int i = lo; i <= hi; i++)
            {
                int ii = Mathf.Clamp(i, 0, n - 1);
                Vector3 v = rtPts[ii] - p;
                // Squared distance with the squared height difference removed, which is the
                // horizontal squared distance.
                float h = v.sqrMagnitude - (rtPts[ii].y - p.y) * (rtPts[ii].y - p.y);
                if (h < bestd)
                {
                    bestd = h;
                    b = ii;
                }
            }
            // Lost near the last index: search the whole route for the nearest point
            if (rtIdx >= 0 && bestd > 625f)
            {
                // 625 is 25 m squared. When the windowed match is farther than that, the whole
                // route is searched for a point within 25 m that lies no more than 40 m behind the
                // progress.
                int b2 = -1;
                float bd2 = 625f;
                for (int i = 0; i < n; i++)
                {
                    float h = Flat(rtPts[i] - p);
                    h *= h;
                    if (h < bd2 && rtAcc[i] >= rtProg - 40f)   // progress only moves forward
                    {
                        bd2 = h;
                        b2 = i;
                    }
                }
                // Only if no such point exists may the progress jump backwards.
                if (b2 < 0)
                    for (int i = 0; i < n; i++)   // fallback: nearest point even behind the progress
                    {
                        float h = Flat(rtPts[i] - p);
                        h *= h;
                        if (h < bd2) { bd2 = h; b2 = i; }
                    }
                if (b2 >= 0)
                {
                    bestd = bd2;
                    b = b2;
                }
            }
            // On the first match, the first route point within 20 m wins over the nearest one, so
            // where the route passes the same place twice, the earlier pass is taken.
            if (rtIdx < 0)
                for (int i = 0; i < n; i++)
                    if (Flat(rtPts[i] - p) < 20f)
                    {
                        b = i;
                        bestd = 0f;
                        break;
                    }
            // Horizontal route direction at the match, taken from its neighbouring points.
            Vector3 tg = rtPts[Mathf.Min(n - 1, b + 1)] - rtPts[Mathf.Max(0, b - 1)];
            tg.y = 0f;
            // The heading must agree with the route, so a parallel road nearby does not count as on route
            byRoute = bestd < 625f && (cur == 2 || Vector3.Dot(tg, f) >= 0f);
            // Progress and index only move while the rider is on route; otherwise they keep their
            // last on-route values for the next search.
            if (byRoute)
            {
                rtIdx = b;
                rtProg = rtAcc[b];
            }
        }
        else
        {
            // No planned route: riding forward on the main track counts as on route
            byRoute = cur == 0 && dir > 0;
            // Without a route, progress is the main track position within the lap, so the
            // remaining distance starts over each lap.
            if (byRoute)
                rtProg = Mathf.Repeat(distanceMeters, rtLen);
            else if (cur == 2 && !rtOff)
                byRoute = true;   // a bend keeps the previous state
        }
        // rtOff is updated on every recompute, including when the off-route search below fails.
        rtOff = !byRoute;
        if (byRoute)
        {
            // Remaining distance on route never goes below zero, even just past the finish point.
            rtLeft = Mathf.Max(0f, rtLen - rtProg);
            meters = rtLeft;
            off = false;
            return true;
        }
        // No graph to search: the rider is reported off route with no estimate.
        if (juncs == null || adjTo == null)
        {
            rtLeft = -1f; meters = -1f; off = true;
            return false;
        }
        // Off route: Dijkstra over the junctions from the current path
        int nj = juncs.Length;
        // Off route: dist holds the best known distance to each junction. It is seeded below from
        // the current position in both directions, so turning around is included.
        float[] dist = new float[nj];
        for (int i = 0; i < nj; i++)
            dist[i] = float.MaxValue;
        int ip = cur == 2 ? bendTo.path : cur;
        float si = cur == 2 ? bendTo.gate : cur == 0 ? Mathf.Repeat(distanceMeters, course.TotalLength) : detS;
        float lap = course.TotalLength;
        // For each direction, seeds the nearest junction ahead with its gap plus Gate to the
        // centre; both directions share one dist array, and the smaller value wins.
        for (int d = -1; d <= 1; d += 2)
        {
            int bj = -1;
            float bg = 1e9f;
            for (int j = 0; j < nj; j++)
                foreach (Leg l in juncs[j].legs)
                {
                    if (l.path != ip || l.outDir != -d)
                        continue;
                    float g = ip == 0 ? Mathf.Repeat((l.gate - si) * d, lap) : (l.gate - si) * d;
                    if (g > 0.05f && g < bg)
                    {
                        bg = g;
                        bj = j;
                    }
                }
            if (bj >= 0)
                dist[bj] = Mathf.Min(dist[bj], bg + Gate);
        }
        bool[] done = new bool[nj];
        float best = float.MaxValue;
        // Dijkstra with a linear search for the closest unfinished junction. It stops early once
        // that distance is no better than the best finish found.
        for (int it = 0; it < nj; it++)
        {
            int k = -1;
            float bd = float.MaxValue;
            for (int j = 0; j < nj; j++)
                if (!done[j] && dist[j] < bd)
                {
                    bd = dist[j];
                    k = j;
                }
            if (k < 0 || bd >= best)
                break;
            done[k] = true;
            // A junction on the route offers a finish through its route position m: bd + rtLen -
            // m. With bd = 800, rtLen = 20000 and m = 15000 that gives 5800 m.
            if (rtJ[k] != null)
                foreach (float m in rtJ[k])
                    if (m >= rtProg - 40f && m <= rtLen)   // only route points ahead of the progress
                        best = Mathf.Min(best, bd + rtLen - m);
            // Relaxes the outgoing edges built in PrepareRemaining.
            for (int t = 0; t < adjTo[k].Length; t++)
            {
                int tk = adjTo[k][t];
                float td = bd + adjW[k][t];
                if (td < dist[tk])
                    dist[tk] = td;
            }
        }
        // No route junction is reachable, so there is no estimate.
        if (best >= float.MaxValue)
        {
            rtLeft = -1f; meters = -1f; off = true;
            return false;
        }
        // The result is the best way back to the route plus the rest of the route from there.
        rtLeft = best;
        meters = rtLeft;
        off = true;
        return true;
    }
    // Remaining-distance state, recomputed at most every 0.5 s
    private Vector3[] rtPts;
    /// <summary>
    /// Cumulative horizontal distance along rtPts, index-aligned with its points.
    /// </summary>
    private float[] rtAcc;
    /// <summary>
    /// rtLen is the route length, or one lap without a route; rtLeft is the last estimate, -1 when
    /// there is none.
    /// </summary>
    private float rtLen, rtLeft = -1f;
    private bool rtTried;
    private float rtNext;
    /// <summary>
    /// Route distances at which each junction lies on the route, or null.
    /// </summary>
    private float[][] rtJ;
    /// <summary>
    /// Junction graph: adjTo[j] lists the neighbouring junctions and adjW[j] the matching weights.
    /// </summary>
    private int[][] adjTo;
    private float[][] adjW;
    private float rtProg;   // progress along the planned route (only ever moves forward)

    /// <summary>
    /// detS is the arc length on the current side path or bend. detLane is the default lane offset
    /// on side paths, reset from the Afst road's width in PrepareDetour.
    /// </summary>
    private float detS, detLane = 1.2f;
    // Turn arrows: the junction ahead and its legs as seen on arrival
    private int arrowJ = -1, arrowLeg = -1;
    /// <summary>
    /// Legs indexed by turn + 1: slot 0 left, 1 straight, 2 right; arrowHas marks which slots are
    /// filled.
    /// </summary>
    private Leg[] arrowOpt = new Leg[3];
    private bool[] arrowHas = new bool[3];
    // Extra roads, path index 10 + i
    private readonly Vector3[][] xPts = new Vector3[24][];
    /// <summary>
    /// 24 slots; AddXPath refuses further roads once they are full.
    /// </summary>
    private readonly float[][] xAcc = new float[24][];
    private readonly string[] xName = new string[24];
    // Lateral profile for riding the road backwards, null = none
    private readonly float[][] xRev = new float[24][];
    /// <summary>
    /// ArmCorners cache: the corner list, together with the point array it was computed from, so a
    /// replaced array (as after SmoothXPath) forces a new computation.
    /// </summary>
    private readonly float[][] xCorner = new float[24][];
    private readonly Vector3[][] xCornerPts = new Vector3[24][];
    private bool kbhStraight;       // the current bend carries its own lane offsets
    /// <summary>
    /// Fixed lane offset for the city course's Pile Allé connectors and the first part of the Valby
    /// road.
    /// </summary>
    private const float PileLane = 2.8f;
    private Vector3[] gren;              // branch road off the main track, null when absent
    private float[] grenAcc;
    /// <summary>
    /// grenIn and grenOut are the main track arc lengths where the branch bend starts and rejoins;
    /// they match the ends of its polyline.
    /// </summary>
    private float grenLen, grenIn, grenOut;
    // Lap start of distanceMeters while on a bend, so the main track distance stays continuous
    private float lapBase;
    private float bendLat = 1f;   // < 0.5: the bend's points already hold the riding line
    private float bendEndLane;   // lane at the end of a generated bend
    private bool bendOwn;         // that lane comes from the generated bend
    private float kbhEndLat = 3f;  // lane at the end of a straight bend

    public bool TestFart => false;

    /// <summary>
    /// True only while a BikeLink is present and connected; Update then takes the speed from it.
    /// </summary>
    public bool Live => link != null && link.Connected;
    /// <summary>
    /// The BikeLink on the same object, fetched in Start; it may be null.
    /// </summary>
    private BikeLink link;

    private int ArmPath(string arm)
    {
        // Fixed names map to the fixed side road indices. Any other name is looked up among the
        // extra roads, and -1 means unknown or not loaded.
        if (arm == "Lang") return 5;
        if (arm == "Hvst") return 4;
        if (arm == "AagV") return 3;
        if (arm == "Afst") return 1;
        for (int i = 0; i < xCount; i++)
            if (xName[i] == arm)
                return 10 + i;
        return -1;
    }

    private float PathLen(int p)
    {
        // A length of 0 marks a path that cannot be ridden by index: a missing fixed road, the
        // bend index 2, or any other index below 10.
        switch (p)
        {
            case 5: return ln == null ? 0f : lnLen;
            case 4: return hv == null ? 0f : hvLen;
            case 3: return aag == null ? 0f : aagLen;
            case 1: return core == null ? 0f : coreLen;
            case 0: return course.TotalLength;
        }
        // Extra roads read their length from their last cumulative arc length.
        return p < 10 ? 0f : XLen(p);
    }

    /// <summary>Leg the turn plan chooses when arriving on leg l, or -1.</summary>
    private int PlanLeg(Junc jn, int l)
    {
        // Pairs are scanned in order. The first pair whose first name matches the arriving leg and
        // whose second name matches another leg of this junction wins, so the same arriving name
        // can lead to different exits at different junctions.
        if (planTurns == null)
            return -1;
        string from = jn.legs[l].name;
        for (int i = 0; i + 1 < planTurns.Length; i += 2)
        {
            if (planTurns[i] != from)
                continue;
            for (int k = 0; k < jn.legs.Length; k++)
                if (k != l && jn.legs[k].name == planTurns[i + 1])
                    return k;
        }
        return -1;
    }

    private void ApplyStart()
    {
        // startArm is cleared before anything else, so the start is attempted only once, even if
        // the arm turns out not to exist.
        string arm = startArm;
        startArm = null;
        if (!detTried)
            PrepareDetour();
        int p = ArmPath(arm);
        // An unknown arm leaves the rider on the main track at the current distance.
        if (p < 0 || PathLen(p) <= 0f)
        {
            Debug.LogWarning("Faste rute: sidevejen " + arm + " findes ikke - starter på ruten");
            return;
        }
        SetPath(p);
        // detS and dir come from StartOnArm; lateral is reset so the lane is taken straight away.
        detS = startS;
        dir = startDir;
        lateral = -999f;
        Debug.Log("Start på " + arm + " ved s " + Mathf.RoundToInt(startS) + ", retning " + dir);
    }

    private int AddXPath(string arm)
    {
        Vector3[] pts;
        float width;
        // Returns -1, storing nothing, when all 24 slots are used, the course has no such road, or
        // the road has fewer than 10 points.
        if (xCount >= xPts.Length || course == null || !course.LandArmPath(arm, out pts, out width) || pts == null || pts.Length < 10)
            return -1;
        xPts[xCount] = pts;
        // Cumulative horizontal arc lengths, index-aligned with the points.
        xAcc[xCount] = Acc(pts);
        xName[xCount] = arm;
        // May be null; Update then uses the computed lane when this road is ridden backwards.
        xRev[xCount] = course.ReverseLaneProfile(arm);
        // Post-increment: the returned path index belongs to the slot just filled.
        return 10 + xCount++;
    }

    private float XLen(int path)
    {
        // Expects a path index of 10 or more whose slot AddXPath has filled.
        float[] acc = xAcc[path - 10];
        return acc[acc.Length - 1];
    }

    /// <summary>Gaussian smoothing of an extra road between s0 and s1, faded in over 20 m at both ends.</summary>
    private void SmoothXPath(int path, float s0, float s1, float sigma)
    {
        // Works on a copy, so every average reads the unsmoothed neighbours.
        Vector3[] p = xPts[path - 10];
        float[] acc = xAcc[path - 10];
        int n = p.Length;
        Vector3[] smooth = (Vector3[])p.Clone();
        for (int i = 0; i < n; i++)
        {
            if (acc[i] < s0 || acc[i] > s1)
                continue;
            // The blend weight ramps from 0 at s0 or s1 to 1 at 20 m inside, so a point 5 m past
            // s0 moves only a quarter of the way.
            float blend = Mathf.Clamp01(Mathf.Min(acc[i] - s0, s1 - acc[i]) / 20f);
            Vector3 sum = Vector3.zero;
            float wsum = 0f;
            // Window of 20 points on either side, weighted by a Gaussian in arc length with the
            // given sigma.
            for (int k = Mathf.Max(0, i - 20); k <= Mathf.Min(n - 1, i + 20); k++)
            {
                float ds = acc[k] - acc[i];
                float w = Mathf.Exp(-0.5f * ds * ds / (sigma * sigma));
                sum += p[k] * w;
                wsum += w;
            }
            Vector3 avg = sum / wsum;
            // The height is kept, so only the horizontal line is smoothed.
            avg.y = p[i].y;
            smooth[i] = Vector3.Lerp(p[i], avg, blend);
        }
        xPts[path - 10] = smooth;
        // Arc lengths are recomputed because the points moved; the new array also invalidates the
        // ArmCorners cache for this road.
        xAcc[path - 10] = Acc(smooth);
    }

    /// <summary>Arc length on an extra road where it is Gate metres from the junction centre c.</summary>
    private float XGate(int path, Vector3 c, bool fromEnd)
    {
        // Walks from the start (or from the end when fromEnd) to the first point at least Gate
        // metres from c horizontally and returns its arc length. If no point is that far, it falls
        // back to Gate from the start or Gate before the end, clamped to the road.
        Vector3[] p = xPts[path - 10];
        float[] acc = xAcc[path - 10];
        int n = p.Length;
        if (!fromEnd)
        {
            for (int i = 0; i < n; i++)
                if (Flat(p[i] - c) >= Gate)
                    return acc[i];
            return Mathf.Min(Gate, acc[n - 1]);
        }
        for (int i = n - 1; i >= 0; i--)
            if (Flat(p[i] - c) >= Gate)
                return acc[i];
        return Mathf.Max(0f, acc[n - 1] - Gate);
    }

    private float XNearest(int path, Vector3 c)
    {
        Vector3[] p = xPts[path - 10];
        float[] acc = xAcc[path - 10];
        // Returns the arc length of the nearest vertex, not a projection onto segments, so the
        // result is only as fine as the point spacing.
        float best = 1e9f, s = 0f;
        for (int i = 0; i < p.Length; i++)
        {
            float d = Flat(p[i] - c);
            if (d < best)
            {
                best = d;
                s = acc[i];
            }
        }
        return s;
    }

    /// <summary>Road network for the city course.</summary>
    private void PrepareKbh()
    {
        // City course: three extra roads. Any of them may be missing, and each junction is added
        // only when its roads exist.
        int rosk = AddXPath("Rosk");
        int valby = AddXPath("Valby");
        int hvid = AddXPath("HvidO");
        // Smooths the Valby road between 1080 and 1240 m with sigma 5 m before any junction reads
        // its points.
        if (valby >= 0)
            SmoothXPath(valby, 1080f, 1240f, 5f);
        var list = new List<Junc>();
        if (rosk >= 0)
        {
            // The first point of Rosk is snapped to the nearest main track position, which becomes
            // the junction centre, with main track gates Gate either side.
            Vector3 e = xPts[rosk - 10][0];
            float s = course.NearestS(e.x, e.z);
            Vector3 c = course.GetPosition(s);
            list.Add(new Junc
            {
                c = c,
                legs = new[]
                {
                    new Leg { path = 0, s = s, gate = s + Gate, outDir = 1, name = "Frederiksberg" },
                    new Leg { path = 0, s = s, gate = s - Gate, outDir = -1, name = "Frederiksberg (baglæns)" },
                    new Leg { path = rosk, s = 0f, gate = XGate(rosk, c, false), outDir = 1, name = "Roskildevej" },
                }
            });
        }
        if (valby >= 0)
        {
            Vector3 e = xPts[valby - 10][0];
            float s = course.NearestS(e.x, e.z);
            Vector3 c = course.GetPosition(s);
            list.Add(new Junc
            {
                c = c,
                legs = new[]
                {
                    new Leg { path = 0, s = s, gate = s + Gate, outDir = 1, name = "Roskildevej (Frederiksberg)" },
                    new Leg { path = 0, s = s, gate = s - Gate, outDir = -1, name = "Pile Allé" },
                    new Leg { path = valby, s = 0f, gate = Mathf.Max(1f, XGate(valby, c, false)), outDir = 1, name = "Valby" },
                }
            });
        }
        if (rosk >= 0)
        {
            // Junction at the end of Rosk: that end, arrived at backwards, Valby's end and HvidO's
            // start. It is added only when at least two of these roads meet.
            Vector3 m = xPts[rosk - 10][xPts[rosk - 10].Length - 1];
            var legs = new List<Leg>
            {
                new Leg { path = rosk, s = XLen(rosk), gate = XGate(rosk, m, true), outDir = -1, name = "Hvidovrevej (Roskildevej)" }
            };
            if (valby >= 0)
                legs.Add(new Leg { path = valby, s = XLen(valby), gate = XGate(valby, m, true), outDir = -1, name = "Hvidovrevej (Valby)" });
            if (hvid >= 0)
                legs.Add(new Leg { path = hvid, s = 0f, gate = XGate(hvid, m, false), outDir = 1, name = "Hvidovre-runden" });
            if (legs.Count >= 2)
                list.Add(new Junc { c = m, legs = legs.ToArray() });
            if (hvid >= 0)
            {
                Vector3 end = xPts[hvid - 10][xPts[hvid - 10].Length - 1];
                // HvidO's end is matched to the nearest vertex of Rosk and becomes a junction only
                // when within 20 m; its gates are clamped to stay at least 1 m inside Rosk.
                float p = XNearest(rosk, end);
                Vector3 q = Poly(xPts[rosk - 10], xAcc[rosk - 10], p);
                if (Flat(q - end) < 20f)
                    list.Add(new Junc
                    {
                        c = q,
                        legs = new[]
                        {
                            new Leg { path = rosk, s = p, gate = Mathf.Max(1f, p - Gate), outDir = -1, name = "Hvidovrevej (Roskildevej)" },
                            new Leg { path = rosk, s = p, gate = Mathf.Min(XLen(rosk) - 1f, p + Gate), outDir = 1, name = "Hvidovrevej (Rådhuset)" },
                            new Leg { path = hvid, s = XLen(hvid), gate = XGate(hvid, q, true), outDir = -1, name = "Vestkærs Allé" },
                        }
                    });
            }
        }
        // No junctions leaves juncs null, so the rider stays on the main track.
        if (list.Count == 0)
            return;
        juncs = list.ToArray();
        detEnterS = juncs[0].legs[0].s - Gate;
        Debug.Log("København-vejnet klar: " + xCount + " veje (" + string.Join(", ", xName, 0, xCount) + "), " + juncs.Length + " kryds");
    }

    private void AttachArm(List<Junc> jl, string arm, string startName, string endName)
    {
        // Adds the road and a junction at each of its ends; does nothing if the road cannot be
        // loaded.
        int p = AddXPath(arm);
        if (p < 0)
            return;
        Vector3[] pts = xPts[p - 10];
        AttachEnd(jl, p, pts[0], false, startName);
        AttachEnd(jl, p, pts[pts.Length - 1], true, endName);
        Debug.Log("Ny Hedebo-vej " + arm + " klar: " + Mathf.RoundToInt(XLen(p)) + " m");
    }

    /// <summary>Joins a road end to an existing junction within 20 m, else to the nearest side road within 25 m.</summary>
    private void AttachEnd(List<Junc> jl, int p, Vector3 e, bool atEnd, string legName)
    {
        // Builds the road's leg first: at the road's start it leaves forwards, at its end
        // backwards, with the end gate kept at 1 m or more.
        float gate = XGate(p, e, atEnd);
        Leg leg = new Leg { path = p, s = atEnd ? XLen(p) : 0f, gate = atEnd ? Mathf.Max(1f, gate) : gate, outDir = atEnd ? -1 : 1, name = legName };
        // An existing junction within 20 m takes the leg. Its gate is recomputed from that
        // junction's centre, and the junction is replaced by a copy with one more leg.
        for (int i = 0; i < jl.Count; i++)
        {
            if (Flat(jl[i].c - e) >= 20f)
                continue;
            var legs = new List<Leg>(jl[i].legs);
            Vector3 c = jl[i].c;
            leg.gate = atEnd ? Mathf.Max(1f, XGate(p, c, true)) : XGate(p, c, false);
            legs.Add(leg);
            jl[i] = new Junc { c = c, legs = legs.ToArray() };
            return;
        }
        int main = -1;
        float mainS = 0f, best = 25f;
        Vector3[] mainPts = null;
        float[] mainAcc = null;
        // Candidates are the fixed roads 4 and 5 and every other extra road; the main track and
        // paths 1 and 3 are never joined here.
        var candidates = new List<int> { 4, 5 };
        for (int i = 0; i < xCount; i++)
            if (10 + i != p)
                candidates.Add(10 + i);
        foreach (int cand in candidates)
        {
            Vector3[] pts = cand == 5 ? ln : cand == 4 ? hv : xPts[cand - 10];
            float[] acc = cand == 5 ? lnAcc : cand == 4 ? hvAcc : xAcc[cand - 10];
            if (pts == null)
                continue;
            // The nearest vertex within 25 m over all candidates wins.
            for (int i = 0; i < pts.Length; i++)
            {
                float d = Flat(pts[i] - e);
                if (d < best)
                {
                    best = d;
                    mainS = acc[i];
                    main = cand;
                    mainPts = pts;
                    mainAcc = acc;
                }
            }
        }
        if (main < 0)
        {
            Debug.LogWarning("Ny vej: ingen hovedvej ved enden af sti " + p);
            return;
        }
        // New three-leg junction on the chosen road: backward and forward legs Gate either side,
        // clamped to stay 1 m inside the road, plus the attached leg.
        float mainLen = mainAcc[mainAcc.Length - 1];
        Vector3 jc = Poly(mainPts, mainAcc, mainS);
        string backName = MainLegName(main, mainS, -1);
        string fwdName = MainLegName(main, mainS, 1);
        leg.gate = atEnd ? Mathf.Max(1f, XGate(p, jc, true)) : XGate(p, jc, false);
        jl.Add(new Junc
        {
            c = jc,
            legs = new[]
            {
                new Leg { path = main, s = mainS, gate = Mathf.Max(1f, mainS - Gate), outDir = -1, name = backName },
                new Leg { path = main, s = mainS, gate = Mathf.Min(mainLen - 1f, mainS + Gate), outDir = 1, name = fwdName },
                leg,
            }
        });
    }

    /// <summary>Junction where road p's end meets the named main road at its nearest point.</summary>
    private void AttachEndTo(List<Junc> jl, int p, string main, Vector3 e, bool atEnd, string legName, string fwdName, string backName)
    {
        // Resolves the main road. Hvst means path 4 only when hv was loaded; otherwise the name is
        // searched among the extra roads. Unlike AttachEnd, there is no distance limit.
        int mainPath = main == "Hvst" && hv != null ? 4 : -1;
        for (int i = 0; i < xCount && mainPath < 0; i++)
            if (xName[i] == main)
                mainPath = 10 + i;
        if (mainPath < 0)
        {
            Debug.LogWarning("Gundsømagle–Ganløse: " + main + " findes ikke");
            return;
        }
        Vector3[] pts = mainPath == 4 ? hv : xPts[mainPath - 10];
        float[] acc = mainPath == 4 ? hvAcc : xAcc[mainPath - 10];
        float mainS = 0f, best = 1e9f;
        // The nearest vertex to the road end e gives the junction's arc length on the main road.
        for (int i = 0; i < pts.Length; i++)
        {
            float d = Flat(pts[i] - e);
            if (d < best)
            {
                best = d;
                mainS = acc[i];
            }
        }
        float mainLen = acc[acc.Length - 1];
        Vector3 jc = Poly(pts, acc, mainS);
        Leg leg = new Leg
        {
            path = p,
            s = atEnd ? XLen(p) : 0f,
            gate = atEnd ? Mathf.Max(1f, XGate(p, jc, true)) : XGate(p, jc, false),
            outDir = atEnd ? -1 : 1,
            name = legName
        };
        jl.Add(new Junc
        {
            c = jc,
            legs = new[]
            {
                new Leg { path = mainPath, s = mainS, gate = Mathf.Max(1f, mainS - Gate), outDir = -1, name = backName },
                new Leg { path = mainPath, s = mainS, gate = Mathf.Min(mainLen - 1f, mainS + Gate), outDir = 1, name = fwdName },
                leg,
            }
        });
    }

    /// <summary>Two-leg junction joining the ends of two extra roads.</summary>
    private void LinkEnds(List<Junc> jl, int p1, bool end1, int p2, bool end2, string name1, string name2)
    {
        // The junction centre is p1's chosen end point, and both gates are measured from it. With
        // only two legs on different roads no arrows are shown, and Pass always continues onto the
        // other leg.
        Vector3 c = end1 ? xPts[p1 - 10][xPts[p1 - 10].Length - 1] : xPts[p1 - 10][0];
        Leg a = new Leg { path = p1, s = end1 ? XLen(p1) : 0f, gate = end1 ? Mathf.Max(1f, XGate(p1, c, true)) : XGate(p1, c, false), outDir = end1 ? -1 : 1, name = name1 };
        Leg b = new Leg { path = p2, s = end2 ? XLen(p2) : 0f, gate = end2 ? Mathf.Max(1f, XGate(p2, c, true)) : XGate(p2, c, false), outDir = end2 ? -1 : 1, name = name2 };
        jl.Add(new Junc { c = c, legs = new[] { a, b } });
    }

    /// <summary>Name of the main road's leg at arc length s in direction d.</summary>
    private string MainLegName(int path, float s, int d)
    {
        // The name depends only on the road, the arc length band and the direction; d <= 0 names
        // the backward leg. The arc length thresholds split a road into differently named
        // stretches.
        if (path == 4)
            return d <= 0 ? "Store Valbyvej (Store Valby)" : "Gundsølillevej (Ågerup)";
        if (path >= 10 && xName[path - 10] == "Hdld")
        {
            if (s < 10500f)
                return d <= 0 ? "Rendebjergvej" : "Roskildevej (Vindinge)";
            return d <= 0 ? "Tingvej (Tunevej)" : "Ved Kirken";
        }
        if (path >= 10 && xName[path - 10] == "Flyv")
        {
            if (s < 2370f)
                return d <= 0 ? "Rullevejen (øst)" : "Rullevejen (vest)";
            return d <= 0 ? "Forbindelsen (nord)" : "Forbindelsen (syd)";
        }
        if (path >= 10 && xName[path - 10] == "FlyB")
            return d <= 0 ? "Startbanen (vest)" : "Startbanen (øst)";
        if (path >= 10)
        {
            if (xName[path - 10] == "Gmag")
                return d <= 0 ? "Holmevej" : "Hovevej (Hove)";
            // Other extra roads fall back to generic backward and forward names.
            return d <= 0 ? "tilbage" : "frem";
        }
        // The main track, and any other path index below 10, is named by arc length band.
        if (s > 13000f && s < 16500f)
            return d <= 0 ? "Ledøjevej (Risby)" : "Ledøjevej (Nybølle)";
        if (s < 21400f)
            return d <= 0 ? "Overdrevsvej" : "Hove Møllevej";
        return d <= 0 ? "Hove Møllevej" : "Rytterkær";
    }

    /// <summary>Builds the side roads and all junctions of the rural course.</summary>
    private void PrepareDetour()
    {
        // Builds the whole network once: first the branch, then either the city network or the
        // rural one. Order matters, because core (path 1) must exist before AagV and Lang attach
        // to it, and later roads attach to the roads loaded before them.
        detTried = true;
        PrepareGren();
        // The city course stops here with its own network; the rural roads below are not loaded.
        if (course != null && course.Kbh)
        {
            PrepareKbh();
            return;
        }
        Vector3[] afst;
        float afstWidth;
        // Without the Afst road the rural network is not built and juncs stays null; the branch
        // prepared above still works.
        if (course == null || !course.LandArmPath("Afst", out afst, out afstWidth) || afst.Length < 10)
            return;
        float sIn = course.NearestS(afst[0].x, afst[0].z);
        float sOut = course.NearestS(afst[afst.Length - 1].x, afst[afst.Length - 1].z);
        // The side road must leave the main track before it rejoins it, in arc length order.
        if (sOut <= sIn)
            return;
        Vector3 cIn = course.GetPosition(sIn);
        Vector3 cOut = course.GetPosition(sOut);
        // Trim the points lying on the main track at both ends
        int i0 = 0, i1 = afst.Length - 1;
        // Trims leading and trailing points within 11 m of the junction centres, never past the
        // middle of the road, so core starts and ends off the main track.
        while (i0 < afst.Length / 2 && Flat(afst[i0] - cIn) < 11f)
            i0++;
        while (i1 > afst.Length / 2 && Flat(afst[i1] - cOut) < 11f)
            i1--;
        core = new Vector3[i1 - i0 + 1];
        for (int i = i0; i <= i1; i++)
            core[i - i0] = afst[i];
        coreAcc = Acc(core);
        coreLen = coreAcc[core.Length - 1];
        // Lane offset is half the road width, clamped to 0.9 to 1.6 m: a width of 2.4 m gives 1.2
        // m.
        detLane = Mathf.Clamp(afstWidth * 0.5f, 0.9f, 1.6f);
        // Core's gates sit 3 m from its ends, because trimming already left its ends at least 11 m
        // from the junction centres.
        const float coreGate = 3f;
        juncs = new[]
        {
            new Junc
            {
                c = cIn,
                legs = new[]
                {
                    new Leg { path = 0, s = sIn, gate = sIn + Gate, outDir = 1, name = "Slæggerupvej" },
                    new Leg { path = 0, s = sIn, gate = sIn - Gate, outDir = -1, name = "Slæggerupvej (Marbjerg)" },
                    new Leg { path = 1, s = 0f, gate = coreGate, outDir = 1, name = "Krogager" },
                }
            },
            new Junc
            {
                c = cOut,
                legs = new[]
                {
                    new Leg { path = 0, s = sOut, gate = sOut + Gate, outDir = 1, name = "Soderupvej" },
                    new Leg { path = 0, s = sOut, gate = sOut - Gate, outDir = -1, name = "Slæggerupvej" },
                    new Leg { path = 1, s = coreLen, gate = coreLen - coreGate, outDir = -1, name = "Ågerupvej" },
                }
            },
        };

        float width;
        Vector3[] aagPts;
        // AagV joins core at the core vertex nearest AagV's start; its gate on path 3 is a fixed
        // Gate from the start.
        if (course.LandArmPath("AagV", out aagPts, out width) && aagPts.Length > 10)
        {
            aag = aagPts;
            aagAcc = Acc(aag);
            aagLen = aagAcc[aag.Length - 1];
            float best = 1e9f, sAag = 0f;
            for (int i = 0; i < core.Length; i++)
            {
                float d = Flat(core[i] - aag[0]);
                if (d < best)
                {
                    best = d;
                    sAag = coreAcc[i];
                }
            }
            // Copies the junctions to a list, adds to it and writes it back to juncs. Each block
            // below follows this pattern, so a missing road leaves the earlier junctions as they
            // were.
            var list = new List<Junc>(juncs);
            list.Add(new Junc
            {
                c = Poly(core, coreAcc, sAag),
                legs = new[]
                {
                    new Leg { path = 1, s = sAag, gate = sAag - Gate, outDir = -1, name = "Krogager" },
                    new Leg { path = 1, s = sAag, gate = sAag + Gate, outDir = 1, name = "Ågerupvej (møllen)" },
                    new Leg { path = 3, s = 0f, gate = Gate, outDir = 1, name = "Ågerupvej (Ågerup)" },
                }
            });
            juncs = list.ToArray();

            Vector3[] hvPts;
            // Hvst is loaded only when AagV exists, because its far end meets AagV's end.
            if (course.LandArmPath("Hvst", out hvPts, out width) && hvPts.Length > 10)
            {
                hv = hvPts;
                hvAcc = Acc(hv);
                hvLen = hvAcc[hv.Length - 1];
                // Start junction on the main track nearest Hvst's first point; gHv is the first
                // Hvst vertex at least Gate from it.
                float sHv = course.NearestS(hv[0].x, hv[0].z);
                Vector3 cHv = course.GetPosition(sHv);
                float gHv = Gate;
                for (int i = 0; i < hv.Length; i++)
                    if (Flat(hv[i] - cHv) >= Gate)
                    {
                        gHv = hvAcc[i];
                        break;
                    }
                list.Add(new Junc
                {
                    c = cHv,
                    legs = new[]
                    {
                        new Leg { path = 0, s = sHv, gate = sHv + Gate, outDir = 1, name = "Slæggerupvej (Krogager)" },
                        new Leg { path = 0, s = sHv, gate = sHv - Gate, outDir = -1, name = "Marbjergholmsvej" },
                        new Leg { path = 4, s = 0f, gate = gHv, outDir = 1, name = "Slæggerupvej (Himmelev)" },
                    }
                });
                // AagV's last point is the centre of a two-leg junction with Hvst's end, so riding
                // on continues from one road onto the other.
                Vector3 cEnd = aag[aag.Length - 1];
                float gEnd = hvLen - Gate;
                for (int i = hv.Length - 1; i >= 0; i--)
                    if (Flat(hv[i] - cEnd) >= Gate)
                    {
                        gEnd = hvAcc[i];
                        break;
                    }
                list.Add(new Junc
                {
                    c = cEnd,
                    legs = new[]
                    {
                        new Leg { path = 3, s = aagLen, gate = aagLen - Gate, outDir = -1, name = "Ågerupvej (Ågerup)" },
                        new Leg { path = 4, s = hvLen, gate = gEnd, outDir = -1, name = "Gundsølillevej" },
                    }
                });
                // juncs is written again here because list was extended after the earlier
                // assignment.
                juncs = list.ToArray();
                Debug.Log("Hvedstrup-ruten klar: " + Mathf.RoundToInt(hvLen) + " m fra s " + Mathf.RoundToInt(sHv));
            }
        }

        Vector3[] lnPts;
        // Lang starts on the main track and ends on core, at the core vertex nearest its last
        // point.
        if (course.LandArmPath("Lang", out lnPts, out width) && lnPts.Length > 10)
        {
            ln = lnPts;
            lnAcc = Acc(ln);
            lnLen = lnAcc[ln.Length - 1];
            var list = new List<Junc>(juncs);
            float sLn = course.NearestS(ln[0].x, ln[0].z);
            Vector3 cLn = course.GetPosition(sLn);
            float gLn = Gate;
            for (int i = 0; i < ln.Length; i++)
                if (Flat(ln[i] - cLn) >= Gate)
                {
                    gLn = lnAcc[i];
                    break;
                }
            list.Add(new Junc
            {
                c = cLn,
                legs = new[]
                {
                    new Leg { path = 0, s = sLn, gate = sLn + Gate, outDir = 1, name = "Soderupvej" },
                    new Leg { path = 0, s = sLn, gate = sLn - Gate, outDir = -1, name = "Marbjerg" },
                    new Leg { path = 5, s = 0f, gate = gLn, outDir = 1, name = "Vadsbyvej" },
                }
            });
            float best = 1e9f, sCore = 0f;
            for (int i = 0; i < core.Length; i++)
            {
                float d = Flat(core[i] - ln[ln.Length - 1]);
                if (d < best)
                {
                    best = d;
                    sCore = coreAcc[i];
                }
            }
            Vector3 cCore = Poly(core, coreAcc, sCore);
            float gEnd = lnLen - Gate;
            for (int i = ln.Length - 1; i >= 0; i--)
                if (Flat(ln[i] - cCore) >= Gate)
                {
                    gEnd = lnAcc[i];
                    break;
                }
            list.Add(new Junc
            {
                c = cCore,
                legs = new[]
                {
                    new Leg { path = 1, s = sCore, gate = Mathf.Max(1f, sCore - Gate), outDir = -1, name = "Ågerupvej (Krogager)" },
                    new Leg { path = 1, s = sCore, gate = Mathf.Min(coreLen - 1f, sCore + Gate), outDir = 1, name = "Ågerupvej (K6)" },
                    new Leg { path = 5, s = lnLen, gate = gEnd, outDir = -1, name = "Hvedstrupvej" },
                }
            });
            juncs = list.ToArray();
            Debug.Log("Lang rute klar: " + Mathf.RoundToInt(lnLen) + " m fra s " + Mathf.RoundToInt(sLn) + ", slutter " + Mathf.RoundToInt(best)
                + " m fra Ågerupvej (s " + Mathf.RoundToInt(sCore) + " af " + Mathf.RoundToInt(coreLen) + ")");
        }

        // These three roads are attempted only when path 4 or path 5 exists.
        if (hv != null || ln != null)
        {
            var list = new List<Junc>(juncs);
            AttachArm(list, "Gmag", "Gundsølillevej (Hejnstrup)", "Hove Bygade");
            AttachArm(list, "Ostr", "Store Valbyvej (Østrup)", "Store Valbyvej (Kirkerup)");
            AttachArm(list, "Veks", "Hovevej (Veksø)", "Ledøje Bygade");
            juncs = list.ToArray();
        }

        var hl = new List<Junc>(juncs);
        // Hdld connects two points on the main track; its end gate is kept at 1 m or more.
        int hdld = AddXPath("Hdld");
        if (hdld >= 0)
        {
            Vector3[] hp = xPts[hdld - 10];
            float sA = course.NearestS(hp[0].x, hp[0].z);
            Vector3 cA = course.GetPosition(sA);
            hl.Add(new Junc
            {
                c = cA,
                legs = new[]
                {
                    new Leg { path = 0, s = sA, gate = sA - Gate, outDir = -1, name = "Vesterled (Fløng)" },
                    new Leg { path = 0, s = sA, gate = sA + Gate, outDir = 1, name = "Marbjerg Byvej" },
                    new Leg { path = hdld, s = 0f, gate = XGate(hdld, cA, false), outDir = 1, name = "Vesterled (Hedehusene)" },
                }
            });
            Vector3 eB = hp[hp.Length - 1];
            float sB = course.NearestS(eB.x, eB.z);
            Vector3 cB = course.GetPosition(sB);
            hl.Add(new Junc
            {
                c = cB,
                legs = new[]
                {
                    new Leg { path = 0, s = sB, gate = sB - Gate, outDir = -1, name = "Marbjerg Byvej (Fløng)" },
                    new Leg { path = 0, s = sB, gate = sB + Gate, outDir = 1, name = "Marbjergholmsvej" },
                    new Leg { path = hdld, s = XLen(hdld), gate = Mathf.Max(1f, XGate(hdld, cB, true)), outDir = -1, name = "Marbjerg Byvej (Hedehusene)" },
                }
            });
            // Luft attaches at each end to a junction within 20 m or to the nearest loaded road
            // within 25 m, which can be Hdld itself.
            AttachArm(hl, "Luft", "Tingvej (Øde Hastrup)", "Roskildevej (Tune)");
            Debug.Log("Hedeland: Hdld " + Mathf.RoundToInt(XLen(hdld)) + " m fra 10'eren s " + Mathf.RoundToInt(sA) + " til s " + Mathf.RoundToInt(sB));
        }
        juncs = hl.ToArray();

        var fl = new List<Junc>(juncs);
        int flyv = AddXPath("Flyv");
        int flyB = AddXPath("FlyB");
        int flyI = AddXPath("FlyI");
        // The three roads are wired up only together; if any is missing, none of their junctions
        // are added.
        if (flyv >= 0 && flyB >= 0 && flyI >= 0)
        {
            Vector3 c0 = xPts[flyv - 10][0];
            fl.Add(new Junc
            {
                c = c0,
                legs = new[]
                {
                    new Leg { path = flyv, s = 0f, gate = XGate(flyv, c0, false), outDir = 1, name = "Rullevejen" },
                    new Leg { path = flyI, s = XLen(flyI), gate = Mathf.Max(1f, XGate(flyI, c0, true)), outDir = -1, name = "Indre rullevej" },
                }
            });
            Vector3[] fp = xPts[flyv - 10];
            Vector3[] ip = xPts[flyI - 10];
            // Flyv's end and FlyI's start join FlyB at their nearest FlyB vertices.
            AttachEndTo(fl, flyv, "FlyB", fp[fp.Length - 1], true, "Forbindelsen", "Startbanen (øst)", "Startbanen (vest)");
            AttachEndTo(fl, flyI, "FlyB", ip[0], false, "Indre rullevej", "Startbanen (øst)", "Startbanen (vest)");
            AttachArm(fl, "FlyS", "Stien (flyvepladsen)", "Stien (Veksø)");
            AttachArm(fl, "Fl6", "Skrå rullevej (banen)", "Skrå rullevej (rullevejen)");
            AttachArm(fl, "Fl2", "Tværvej (banen)", "Tværvej (rullevejen)");
            AttachArm(fl, "Fl3", "Tværvej (banen)", "Tværvej (rullevejen)");
            AttachArm(fl, "Fl4", "Tværvej (banen)", "Tværvej (rullevejen)");
            Debug.Log("Flyveren: Flyv " + Mathf.RoundToInt(XLen(flyv)) + " m, FlyB " + Mathf.RoundToInt(XLen(flyB)) + " m, FlyI " + Mathf.RoundToInt(XLen(flyI)) + " m");
            // With course.Plan equal to 8, the network around these roads is pruned to a single
            // round.
            if (course != null && course.Plan == 8)
            {
                // Only the round trip: the inner and cross taxiways are dropped, one runway leg is cut per junction
                int fl6 = ArmPath("Fl6");
                // FlyI and the three cross roads are dropped entirely.
                var dropped = new HashSet<int> { flyI };
                foreach (string arm in new[] { "Fl2", "Fl3", "Fl4" })
                {
                    int p = ArmPath(arm);
                    if (p >= 0)
                        dropped.Add(p);
                }
                var kept = new List<Junc>();
                int removed = 0;
                foreach (Junc jn in fl)
                {
                    // Per junction: whether it touches the pruned roads at all, whether Flyv
                    // arrives there as Forbindelsen, and whether Fl6 leaves from it.
                    bool touches = false, forbindelsen = false, fl6Out = false;
                    foreach (Leg lg in jn.legs)
                    {
                        if (lg.path == flyv || lg.path == flyB || lg.path == fl6 || dropped.Contains(lg.path))
                            touches = true;
                        if (lg.path == flyv && lg.name == "Forbindelsen")
                            forbindelsen = true;
                        if (lg.path == fl6 && lg.outDir > 0)
                            fl6Out = true;
                    }
                    // Junctions that do not touch these roads are kept unchanged.
                    if (!touches)
                    {
                        kept.Add(jn);
                        continue;
                    }
                    // Which FlyB leg is cut depends on the junction, so each runway junction keeps
                    // a single way on.
                    string cut = forbindelsen ? "Startbanen (vest)" : "Startbanen (øst)";
                    var legs = new List<Leg>();
                    foreach (Leg lg in jn.legs)
                    {
                        if (dropped.Contains(lg.path))
                            continue;
                        if (lg.path == flyB && lg.name == cut)
                            continue;
                        // Where Fl6 leaves, Flyv's backward leg is renamed; since Leg is a struct,
                        // only the copy that goes into the new list carries the new name.
                        if (fl6Out && lg.path == flyv && lg.outDir < 0)
                        {
                            Leg renamed = lg;
                            renamed.name = "Stien (Veksø)";
                            legs.Add(renamed);
                        }
                        else
                            legs.Add(lg);
                    }
                    // Counts removed legs, plus one more for each junction dropped entirely.
                    removed += jn.legs.Length - legs.Count;
                    // A junction left with one leg, or with two legs that simply continue one
                    // path, offers no choice and is dropped.
                    bool through = legs.Count == 2 && legs[0].path == legs[1].path && legs[0].outDir == -legs[1].outDir;
                    if (legs.Count < 2 || through)
                        removed++;
                    else
                        kept.Add(legs.Count != jn.legs.Length ? new Junc { c = jn.c, legs = legs.ToArray() } : jn);
                }
                fl = kept;
                Debug.Log("Flyveren: kun rundstrækningen - " + removed + " ben/kryds uden pile, " + kept.Count + " kryds i alt");
            }
        }
        juncs = fl.ToArray();

        var gl = new List<Junc>(juncs);
        // Each group is joined only when all its roads load: AttachEndTo at their ends on an
        // existing road, and LinkEnds between partner roads.
        int gGan = AddXPath("GGan");
        int m09 = AddXPath("M09");
        if (gGan >= 0 && m09 >= 0)
        {
            AttachEndTo(gl, m09, "Gmag", xPts[m09 - 10][0], false, "Gulddyssevej", "Gundsømagle Parkvej (Hove)", "Gundsømagle Parkvej (Gundsølille)");
            LinkEnds(gl, m09, true, gGan, false, "Gulddyssevej (Gundsømagle)", "Gulddyssevej");
            Vector3[] gp = xPts[gGan - 10];
            AttachEndTo(gl, gGan, "Veks", gp[gp.Length - 1], true, "Hesselvej", "Lyngevej (Kirke Værløse)", "Bygaden (Veksø)");
            Debug.Log("Gundsømagle–Ganløse: GGan " + Mathf.RoundToInt(XLen(gGan)) + " m");
        }
        int abbv = AddXPath("Abbv");
        int f29 = AddXPath("F29");
        int h05 = AddXPath("H05");
        if (abbv >= 0 && f29 >= 0 && h05 >= 0)
        {
            AttachEndTo(gl, f29, "Luft", xPts[f29 - 10][0], false, "Kamstrupvej", "Brordrupvej (frem)", "Brordrupvej (tilbage)");
            LinkEnds(gl, f29, true, abbv, false, "Kamstrupvej (Kamstrup)", "Kamstrupvej");
            AttachEndTo(gl, h05, "Hvst", xPts[h05 - 10][0], false, "Himmelev Sognevej", "Herregårdsvej (frem)", "Herregårdsvej (tilbage)");
            LinkEnds(gl, abbv, true, h05, true, "Himmelev Sognevej (Sankt Hans)", "Himmelev Sognevej");
            Debug.Log("Abbetved: Abbv " + Mathf.RoundToInt(XLen(abbv)) + " m");
        }
        juncs = gl.ToArray();
        // The closing step runs last, so it sees every junction built above.
        if (AreaChoice.Offentlig || LukTest)
            LukIkkeUdgivne();
        detEnterS = sIn - Gate;
        Debug.Log("Vejnet klar: afstikker " + Mathf.RoundToInt(coreLen) + " m, kryds ved s " + Mathf.RoundToInt(sIn) + " og " + Mathf.RoundToInt(sOut));
    }

    private static bool LukTest
    {
        // Editor only: the presence of the file switches on the same closing step as the public
        // edition.
        get { return Application.isEditor && System.IO.File.Exists(System.IO.Path.Combine(Application.dataPath, "..", "Tools", "luk_test.txt")); }
    }

    /// <summary>Public edition: closes the exits to unpublished roads with barriers and marshals.</summary>
    private void LukIkkeUdgivne()
    {
        // Open paths are the main track, the fixed side roads and three extra roads; every other
        // leg is removed from its junction.
        var open = new HashSet<int> { 0, 1, 3, 4, 5 };
        foreach (string arm in new[] { "Gmag", "Ostr", "Veks" })
        {
            int p = ArmPath(arm);
            if (p >= 0)
                open.Add(p);
        }
        var kept = new List<Junc>();
        var barriers = new List<float>();
        var marshals = new List<float>();
        int closed = 0;
        foreach (Junc jn in juncs)
        {
            var legs = new List<Leg>();
            foreach (Leg lg in jn.legs)
                if (open.Contains(lg.path))
                    legs.Add(lg);
            // A junction with all legs open stays as it is; one with at least two open legs is
            // rebuilt with those legs only.
            if (legs.Count == jn.legs.Length)
            {
                kept.Add(jn);
                continue;
            }
            // With a single open leg the junction is dropped, but its closed legs below still get
            // barriers.
            if (legs.Count >= 2)
                kept.Add(new Junc { c = jn.c, legs = legs.ToArray() });
            // A junction with no open leg is dropped without any barrier.
            if (legs.Count == 0)
                continue;
            foreach (Leg lg in jn.legs)
            {
                if (open.Contains(lg.path))
                    continue;
                closed++;
                // Barrier position: CornerGate metres beyond the closed leg's gate, away from the
                // junction, clamped to stay 1 m inside a side path.
                float s = lg.gate + lg.outDir * CornerGate;
                float len = PathLen(lg.path);
                if (lg.path != 0)
                    s = Mathf.Clamp(s, 1f, Mathf.Max(1f, len - 1f));
                Vector3 at = OnPath(lg.path, s);
                // Direction along the leg away from the junction, over 4 m; a degenerate tangent
                // skips this leg.
                Vector3 t = OnPath(lg.path, s + lg.outDir * 2f) - OnPath(lg.path, s - lg.outDir * 2f);
                t.y = 0f;
                if (t.sqrMagnitude < 0.0001f)
                    continue;
                t.Normalize();
                // No new barrier is placed within Gate metres of an existing one.
                if (BarrierNear(at.x, at.z, Gate))
                    continue;
                // side points to the right of t, and PavedTo measures the paved width in each
                // direction.
                Vector3 side = new Vector3(t.z, 0f, -t.x);
                float right = PavedTo(at, side);
                float left = PavedTo(at, -side);
                // The barrier ends sit 0.3 m past the paved edge on both sides and are stored as
                // x, z pairs, four floats per barrier.
                Vector3 a = at + side * (right + 0.3f);
                Vector3 b = at - side * (left + 0.3f);
                barriers.Add(a.x);
                barriers.Add(a.z);
                barriers.Add(b.x);
                barriers.Add(b.z);
                float roadWidth = right + left;
                // Two marshals stand 2.2 m back toward the junction, at 22 % of the road width
                // either side of its middle, facing -t. With 3 m paved to the right and 2 m to the
                // left, the middle is at +0.5 and the marshals at +1.6 and -0.6.
                float mid = (right - left) * 0.5f;
                foreach (float off in new[] { mid + roadWidth * 0.22f, mid - roadWidth * 0.22f })
                {
                    Vector3 m = at - t * 2.2f + side * off;
                    marshals.Add(m.x);
                    marshals.Add(m.z);
                    marshals.Add(-t.x);
                    marshals.Add(-t.z);
                }
            }
        }
        // juncs is replaced only here, after every leg has been examined.
        juncs = kept.ToArray();
        if (barriers.Count > 0)
            course.BuildBarriers(barriers.ToArray(), "Lukket");
        if (marshals.Count > 0)
            course.BuildMarshals(marshals.ToArray(), "Lukket");
        Debug.Log("Offentlig udgave: " + closed + " afkørsler til ikke-udgivne veje lukket, " + barriers.Count / 4 + " nye afspærringer");
    }

    /// <summary>Distance from p along dirV to the edge of the paved road (max 7 m).</summary>
    private float PavedTo(Vector3 p, Vector3 dirV)
    {
        // Steps out 0.2 m at a time and returns the first distance that is not paved; if
        // everything is paved, it returns the value the loop stopped at, about 7 m.
        float d = 0.2f;
        for (; d < 7f; d += 0.2f)
        {
            Vector3 q = p + dirV * d;
            if (!course.RidePaved(q.x, q.z))
                return d;
        }
        return d;
    }

    private bool BarrierNear(float x, float z, float r)
    {
        // Scans both sets four floats at a time, treats each group as two x, z end points and
        // tests their midpoint against radius r; in the second set, a midpoint within 12 m of Hdld
        // does not count.
        foreach (float[] set in new[] { LK.Barriers, LD.BA })
        {
            if (set == null)
                continue;
            for (int i = 0; i + 3 < set.Length; i += 4)
            {
                float cx = 0.5f * (set[i] + set[i + 2]);
                float cz = 0.5f * (set[i + 1] + set[i + 3]);
                if ((cx - x) * (cx - x) + (cz - z) * (cz - z) >= r * r)
                    continue;
                if (set != LD.BA || !course.NearArm("Hdld", cx, cz, 12f))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The button event is static, so the handler is subscribed only while the component is enabled
    /// and is removed again on disable.
    /// </summary>
    private void OnEnable() { BikeLink.ButtonPressed += OnBikeButton; }
    private void OnDisable() { BikeLink.ButtonPressed -= OnBikeButton; }
    /// <summary>
    /// Ignored while the start screen shows. A short press queues a camera change for LateUpdate; a
    /// long press starts a U-turn unless one is already running.
    /// </summary>
    private void OnBikeButton(string name)
    {
        if (StartScreen.Showing)
            return;   // start and pause screens own the controls
        if (name == "hoejre_forreste") { camPending = true; }
        else if (name == "hoejre_forreste_lang" && !turning && course != null) { StartTurn(); }
    }

    void Start()
    {
        // Sets the main camera's far clip plane to 2000 m; LateUpdate does nothing when there is
        // no main camera.
        cam = Camera.main;
        if (cam != null)
            cam.farClipPlane = 2000f;
        SpeedMs = speedKmh / 3.6f;
        // May find no BikeLink, in which case Live stays false.
        link = GetComponent<BikeLink>();
    }

    void Update()
    {
        // Per frame: apply a pending arm start, compute grade and speed, run the U-turn or the
        // lane easing, advance along the current path, let UpdateDetour handle gates and bends,
        // then place the bike on the path at the lane offset.
        if (course == null) return;
        if (startArm != null)
            ApplyStart();
        float dt = Time.deltaTime;
        if (onDet)
        {
            // Height change over 10 m times 100 gives percent, hence the factor 10: heights of
            // 10.0 and 10.5 m give 5 % before the dir sign.
            float ha = DetPos(detS - 5f).y, hb = DetPos(detS + 5f).y;
            GradePercent = (hb - ha) * 10f * dir;
        }
        else
            GradePercent = course.GetGradePercent(distanceMeters) * dir;

        // Speed: from the connected sensor when available, otherwise simulated or constant
        if (Live)
        {
            float target = link.speedKmh / 3.6f;
            // Eases toward the sensor speed at a rate of 6 per second, so at 60 fps each frame
            // closes about 10 % of the gap.
            SpeedMs = Mathf.Lerp(SpeedMs, target, 1f - Mathf.Exp(-6f * dt));
        }
        else if (simulatePower)
        {
            // In the power term the speed is held to at least 1 m/s, so the pedal force stays
            // finite when stopped.
            float v = Mathf.Max(SpeedMs, 1f);
            float slope = Mathf.Atan(GradePercent / 100f);
            float pedal = powerWatts / v;                                  // W -> N along motion
            // Gravity plus rolling resistance along the slope, plus air drag. On the flat at 10
            // m/s with 85 kg, crr 0.005 and CdA 0.35, resistance is about 4.2 + 21.4 N, while 180
            // W gives 18 N, so the bike slows.
            float resist = massKg * 9.81f * (Mathf.Sin(slope) + crr * Mathf.Cos(slope)) + 0.5f * 1.225f * cda * SpeedMs * SpeedMs;
            // Net force over mass, integrated over dt, with the speed never below 0.5 m/s.
            SpeedMs = Mathf.Max(0.5f, SpeedMs + (pedal - resist) / massKg * dt);
        }
        else
            SpeedMs = speedKmh / 3.6f;
        Odometer += SpeedMs * dt;
        // Turning around in place: the heading swings 180 degrees while the bike slows, stops and rolls back the other way
        float yaw = 0f, speedScale = 1f;
        // U on the keyboard starts a U-turn; the bike's long button press does the same through
        // OnBikeButton.
        if (UTurnKey() && !turning)
            StartTurn();
        if (turning)
        {
            turnT += dt / Mathf.Max(0.5f, turnSeconds);
            // SmoothStep eases the 0 to 1 progress at both ends.
            float u = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(turnT));
            yaw = -180f * u;
            // speedScale is 0.6, 0 and -0.6 at the start, middle and end of the turn. During the negative
            // half the bike moves in the new direction while dir still holds the old one.
            speedScale = Mathf.Cos(yaw * Mathf.Deg2Rad) * 0.6f;   // forward speed factor during the turn
            lateral = Mathf.Lerp(turnFromLat, turnToLat, u);
            // At the end dir flips and speedScale returns to 1, so the bike carries on in the new
            // direction.
            if (turnT >= 1f)
            {
                turning = false;
                dir = -dir;
                lateral = turnToLat;
                yaw = 0f;
                speedScale = 1f;
            }
        }
        else
        {
            // Lateral along the ride direction: lane just inside the right edge
            float want;
            // want is the signed offset from the centre line, positive to the right of increasing
            // arc length, which is why side path lanes are multiplied by dir.
            if (cur == 2)   // bend: its points already hold the riding line unless bendLat says otherwise
                want = bendLat < 0.5f ? 0f : kbhStraight ? PileLane : detLane;
            else
                want = onDet ? detLane * dir : course.RideLateral(distanceMeters, dir, laneOffset);
            // Path 3: the default lane, blended toward an island lane and then kept clear of an
            // island alongside, each by the weight the course returns.
            if (cur == 3)
            {
                float laAag = detLane;
                float il1, il2;
                if (course.ArmIslandLane("AagV", detS, dir > 0 ? -1 : +1, out il1, out il2))
                    laAag = Mathf.Lerp(laAag, il1, il2);
                float il3, il4;
                if (course.ArmIslandClear("AagV", detS, dir > 0 ? -1 : +1, out il3, out il4))
                    laAag = Mathf.Lerp(laAag, Mathf.Max(laAag, il3), il4);
                want = dir * laAag;
            }
            if (cur == 4 || cur == 5)
            {
                // Paths 4 and 5: 0.55 of the half width on the rider's side, clamped to 0.6 to 1.6
                // m, or 0.8 m inside the edge on two-minus-one stretches. A 2.5 m half width gives
                // 1.375 m, or 1.7 m.
                string rl = cur == 4 ? "Hvst" : "Lang";
                float rlh, rlf; course.ArmHalfWidths(rl, detS, out rlh, out rlf);
                // The second half width is used when riding forward and the first when riding
                // backward.
                float reff = dir > 0 ? rlf : rlh;
                float rline = Mathf.Clamp(reff * 0.55f, 0.6f, 1.6f);
                bool rmal = course.ArmTwoMinusOne(rl, detS);
                if (rmal)
                    rline = Mathf.Max(0.6f, reff - 0.8f);
                // SkaevLane may move the lane on the listed off-centre stretches.
                rline = SkaevLane(rl, detS, dir, rline, rmal);
                float ril1, ril2;
                if (course.ArmIslandLane(rl, detS, dir > 0 ? -1 : +1, out ril1, out ril2))
                    rline = Mathf.Lerp(rline, ril1, ril2);
                float ric1, ric2;
                if (course.ArmIslandClear(rl, detS, dir > 0 ? -1 : +1, out ric1, out ric2))
                    rline = Mathf.Lerp(rline, Mathf.Max(rline, ric1), ric2);
                want = dir * rline;
            }
            if (cur >= 10 && !course.Kbh)
            {
                // Extra road: 0.55 of the half width, or 0.8 m inside the edge on two-minus-one roads
                string xn = xName[cur - 10];
                // Same rule as for paths 4 and 5, for extra roads on the rural course.
                float xh, xf;
                course.ArmHalfWidths(xn, detS, out xh, out xf);
                float xeff = dir > 0 ? xf : xh;
                float xline = Mathf.Clamp(xeff * 0.55f, 0.6f, 1.6f);
                bool xmal = course.ArmTwoMinusOne(xn, detS);
                if (xmal)
                    xline = Mathf.Max(0.6f, xeff - 0.8f);
                xline = SkaevLane(xn, detS, dir, xline, xmal);
                float xil1, xil2;
                if (course.ArmIslandLane(xn, detS, dir > 0 ? -1 : +1, out xil1, out xil2))
                    xline = Mathf.Lerp(xline, xil1, xil2);   // around a traffic island
                float xic1, xic2;
                if (course.ArmIslandClear(xn, detS, dir > 0 ? -1 : +1, out xic1, out xic2))
                    xline = Mathf.Lerp(xline, Mathf.Max(xline, xic1), xic2);   // clear of an island alongside
                want = dir * xline;
                // On one stretch of Luft ridden backwards with a wider first half, the lane is the
                // half width difference plus the usual lane.
                if (xn == "Luft" && dir < 0 && detS > 10600f && detS < 11500f && xh > xf + 0.5f)
                    want = -(xh - xf + Mathf.Clamp(xf * 0.55f, 0.6f, 1.6f));
            }
            else if (cur >= 10)
            {
                // City course: 1.3 m inside the edge
                float kh, kf;
                // City course: the lane is 1.3 m inside the rider's edge, clamped to 0.8 to 5 m,
                // so a 4 m half width gives 2.7 m.
                course.ArmHalfWidths(xName[cur - 10], detS, out kh, out kf);
                float keff = dir > 0 ? kf : kh;
                want = dir * Mathf.Clamp(keff - 1.3f, 0.8f, 5f);
                // The first 280 m of Valby use the fixed PileLane.
                if (xName[cur - 10] == "Valby" && detS < 280f)
                    want = dir * PileLane;
                // Reversed ride follows the road's recorded reverse lane profile
                float[] revs = xRev[cur - 10];
                // Riding backwards with a stored reverse profile, the lane is interpolated from it
                // at detS, found by binary search over the arc lengths, and negated.
                if (dir < 0 && revs != null)
                {
                    float[] sa = xAcc[cur - 10];
                    int i0 = 0, i1 = sa.Length - 1;
                    while (i1 - i0 > 1)
                    {
                        int m = (i0 + i1) >> 1;
                        if (sa[m] <= detS) i0 = m; else i1 = m;
                    }
                    float ft = sa[i1] > sa[i0] ? Mathf.Clamp01((detS - sa[i0]) / (sa[i1] - sa[i0])) : 0f;
                    want = -Mathf.Lerp(revs[i0], revs[i1], ft);
                }
                // Before 1260 m Valby uses PileLane, then blends linearly to the computed lane by
                // 1310 m; at 1285 m it is halfway.
                if (xName[cur - 10] == "Valby" && detS < 1310f)
                    want = detS < 1260f ? dir * PileLane : Mathf.Lerp(dir * PileLane, want, (detS - 1260f) / 50f);
                if (xName[cur - 10] == "Valby" && detS > 1340f && detS < 1490f)
                {
                    // Between 1340 and 1490 m the lane comes from the half widths at 1360 m and
                    // eases back to the normal lane from 1430 m with a smoothstep.
                    float vh, vf;
                    course.ArmHalfWidths("Valby", 1360f, out vh, out vf);
                    float vline = Mathf.Clamp((dir > 0 ? vf : vh) - 1.3f, 0.8f, 5f);
                    float vw = Mathf.Clamp01((detS - 1430f) / 60f);
                    vw = vw * vw * (3f - 2f * vw);
                    want = Mathf.Lerp(dir * vline, want, vw);
                }
                // Recorded lane profile every 4 m between 2900 and 3220 m, faded in over 20 m
                if (xName[cur - 10] == "Valby" && detS > 2900f && detS < 3220f)
                {
                    // The tables hold one value every 4 m from 2900 m. At 2910 m, fu = 2.5
                    // interpolates halfway between entries 2 and 3; the last pair is reused past
                    // the end of the table.
                    float[] fper = dir > 0 ? FolehavenFrem : FolehavenBag;
                    float fu = (detS - 2900f) / 4f;
                    int fi = Mathf.Min((int)fu, fper.Length - 2);
                    float fpr = Mathf.Lerp(fper[fi], fper[fi + 1], fu - fi);
                    // Fade weight is 0 at either end and 1 from 20 m inside, smoothed by a
                    // smoothstep.
                    float fw = Mathf.Clamp01(Mathf.Min(detS - 2900f, 3220f - detS) / 20f);
                    fw = fw * fw * (3f - 2f * fw);
                    want = Mathf.Lerp(want, fpr, fw);
                }
            }
            want -= dir * RouteRiders.PassShift;   // pass other riders, see RouteRiders
            // The first frame after a reset snaps to want; after that lateral eases toward it at a
            // rate of 4 per second.
            lateral = lateral < -900f ? want : Mathf.Lerp(lateral, want, 1f - Mathf.Exp(-4f * dt));
        }

        // Signed step along the path: dir gives the sign, and speedScale scales the step and can reverse
        // it during a U-turn.
        float step = SpeedMs * dt * dir * speedScale;
        // Position before the step, on the path ridden before it, so UpdateDetour can test gate
        // crossings.
        float prevS = onDet ? detS : distanceMeters;
        if (onDet)
            detS += step;
        else
            distanceMeters += step;
        UpdateDetour(prevS);  // the junction gate needs the pre-advance position to detect crossing

        // UpdateDetour may have changed the path, so the position is read again.
        float s = onDet ? detS : distanceMeters;
        Vector3 roadP = PathPos(s);
        RoadPoint = roadP;   // centre line point, without the lateral offset
        // Tangent over 4 m of the current path; side is its right-hand normal, with a fallback when
        // the tangent vanishes.
        Vector3 tang = PathPos(s + 2f) - PathPos(s - 2f);
        tang.y = 0f;
        Vector3 side = tang.sqrMagnitude > 1e-6f ? new Vector3(tang.z, 0f, -tang.x).normalized : Vector3.right;
        Vector3 p = roadP + side * lateral;
        // A point 5 m ahead in the riding direction, at the same lateral offset, sets the heading.
        Vector3 rideP = PathPos(s + dir * 5f) + side * lateral;
        // Riding backwards on an extra road, a recorded opposite track may replace both points.
        if (onDet && cur >= 10 && dir < 0)
            ModsatSpor(xName[cur - 10], s, dir, ref p, ref rideP);

        WorldOrigin.Follow(p);   // shift the origin before placing
        // Raised 0.88 m above the road line.
        transform.position = WorldOrigin.ToUnity(p) + Vector3.up * 0.88f;
        Vector3 ahead = rideP - p;
        if (yaw != 0f)
            ahead = Quaternion.AngleAxis(yaw, Vector3.up) * ahead;  // U-turn: the body turns with it
        // The heading from the last frame is kept when the two points coincide.
        if (ahead.sqrMagnitude > 0.0001f)
            transform.rotation = Quaternion.LookRotation(ahead);
    }

    /// <summary>Point at fraction u along a flat x,z polyline.</summary>
    private static Vector2 ModsatAt(float[] pts, float u)
    {
        // pts holds x, z pairs, so n is the number of points. u is clamped and the last segment is
        // reused at u = 1: with three points, u = 0.75 gives x = 1.5, which is segment 1 at
        // fraction 0.5.
        int n = pts.Length / 2;
        float x = Mathf.Clamp01(u) * (n - 1);
        int i = Mathf.Min((int)x, n - 2);
        float ft = x - i;
        return new Vector2(Mathf.Lerp(pts[2 * i], pts[2 * i + 2], ft), Mathf.Lerp(pts[2 * i + 1], pts[2 * i + 3], ft));
    }

    /// <summary>Within a recorded opposite-direction track on the road, blends the position and the point
    /// ahead onto it, faded in over 8 m at both ends; elsewhere nothing changes.</summary>
    private static void ModsatSpor(string arm, float s, int fdir, ref Vector3 p, ref Vector3 ahead)
    {
        // Uses the first stretch for this arm that contains s. The position and the look-ahead
        // point 5 m further in fdir are both moved toward the recorded line, keeping their
        // heights.
        string[] nm = HedeboPladser.ModsatArm;
        for (int a = 0; a < nm.Length; a++)
        {
            if (nm[a] != arm)
                continue;
            float s0 = HedeboPladser.ModsatS[2 * a], s1 = HedeboPladser.ModsatS[2 * a + 1];
            if (s <= s0 || s >= s1)
                continue;
            // Weight is 0 at either end of the stretch and 1 from 8 m inside, eased with a
            // smoothstep.
            float w = Mathf.Clamp01(Mathf.Min(s - s0, s1 - s) / 8f);
            w = w * w * (3f - 2f * w);
            float[] pts = HedeboPladser.ModsatPts[a];
            Vector2 u0 = ModsatAt(pts, (s - s0) / (s1 - s0));
            Vector2 u1 = ModsatAt(pts, (s + fdir * 5f - s0) / (s1 - s0));
            p = Vector3.Lerp(p, new Vector3(u0.x, p.y, u0.y), w);
            ahead = Vector3.Lerp(ahead, new Vector3(u1.x, ahead.y, u1.y), w);
            return;
        }
    }

    private void StartTurn()
    {
        // turnT restarts at 0; the lateral start and end points are set below.
        turning = true;
        turnT = 0f;
        if (cur == 2)
        {
            // No turning on a bend
            turning = false;
            return;
        }
        if (onDet)
        {
            // Side paths: from the current lane (or the default if unset) to the mirrored lane,
            // which is the rider's right side once dir has flipped.
            turnFromLat = lateral < -900 ? detLane * dir : lateral;
            turnToLat = -detLane * dir;
        }
        else
        {
            // Main track: from the current lane to the lane the course gives for the opposite
            // direction.
            turnFromLat = lateral < -900 ? course.RideLateral(distanceMeters, dir, laneOffset) : lateral;
            turnToLat = course.RideLateral(distanceMeters, -dir, laneOffset);
        }
    }

    private static bool UTurnKey()
    {
        // Keyboard.current is null without a keyboard, which counts as not pressed.
        var kb = Keyboard.current;
        return kb != null && kb.uKey.wasPressedThisFrame;
    }

    private static bool ShotKey()
    {
        var kb = Keyboard.current;
        return kb != null && kb.kKey.wasPressedThisFrame;
    }

    // Camera mode: C (or the bike's front right button) cycles through CamNames
    private static bool CamKey()
    {
        var kb = Keyboard.current;
        return kb != null && kb.cKey.wasPressedThisFrame;
    }

    /// <summary>
    /// The order matches the cases in LateUpdate; index 0 is the default case.
    /// </summary>
    private static readonly string[] CamNames = { "Bagfra", "Fra siden", "Forfra", "Bagfra, skråt oppefra", "Forfra, skråt", "Rytterens øjne", "Drone" };

    /// <summary>
    /// Appended to the time stamp, so several shots in the same second get different names.
    /// </summary>
    private int shotCount;
    private string shotMsg;
    private float shotMsgUntil;

    private void TakeShot()
    {
        try
        {
            // Editor shots go to a folder beside the project, builds to persistentDataPath. Any IO
            // error is caught and shown as a message for 4 s.
            string folder = Application.isEditor
                ? System.IO.Path.Combine(Application.dataPath, "..", "Tools", "kryds", "tester")
                : System.IO.Path.Combine(Application.persistentDataPath, "screenshots");
            System.IO.Directory.CreateDirectory(folder);
            // The name is local time as HHmmss plus a two-digit counter.
            string name = "tester_" + System.DateTime.Now.ToString("HHmmss") + "_" + shotCount++.ToString("00");
            ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(folder, name + ".png"));
            // Position, heading and camera mode per shot
            Vector3 wp = WorldOrigin.ToData(transform.position);
            Vector3 f = transform.forward;
            // Heading in degrees, 0 along +z and 90 along +x, brought into 0 to 360.
            float hd = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            if (hd < 0f) hd += 360f;
            // One line per shot in _skud.txt, formatted with the invariant culture so decimals
            // always use a point; arguments 6 to 8 are the date, the arc length and the odometer
            // in km.
            System.IO.File.AppendAllText(System.IO.Path.Combine(folder, "_skud.txt"),
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "{0} x={1:F1} z={2:F1} y={3:F1} retning={4:F0} kamera={5} s={7:F0} km={8:F2} {6:yyyy-MM-dd HH:mm:ss}\n",
                    name, wp.x, wp.z, wp.y, hd, CamNames[camMode], System.DateTime.Now,
                    onDet ? detS : distanceMeters, Odometer / 1000f));
            shotMsg = "Gemt: " + name;
            shotMsgUntil = Time.unscaledTime + 2f;
        }
        catch (System.Exception e)
        {
            shotMsg = "Screenshot fejlede: " + e.Message;
            shotMsgUntil = Time.unscaledTime + 4f;
        }
    }

    private void LateUpdate()
    {
        // Runs after Update has placed the bike, so the camera follows this frame's position.
        if (cam == null)
            return;
        if (CamKey() || camPending)
        {
            // C on the keyboard or a queued bike button press moves to the next mode, wrapping
            // after the last.
            camMode = (camMode + 1) % CamNames.Length;
            camPending = false;
        }
        // K only queues the shot; it is taken at the end of this method, after the camera has
        // moved.
        if (ShotKey())
            shotPending = true;
        Vector3 fwd = transform.forward;
        fwd.y = 0f;
        // There is no horizontal heading when the bike looks straight up or down, so the camera
        // stays where it was.
        if (fwd.sqrMagnitude < 0.0001f)
            return;
        fwd.Normalize();
        // Horizontal vector to the right of the bike's heading.
        Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);
        Vector3 bike = transform.position;
        Vector3 eye, look;
        switch (camMode)
        {
            case 1:
                eye = bike + right * 3f + fwd * 0.2f + Vector3.up * 0.9f;
                look = bike + Vector3.up * 0.25f;
                break;
            case 2:
                eye = bike + fwd * 3.6f + Vector3.up * 1f;
                look = bike + Vector3.up * 0.35f;
                break;
            case 3:
                eye = bike - fwd * 3.2f + right * 2.2f + Vector3.up * 2.2f;
                look = bike + Vector3.up * 0.2f;
                break;
            case 4:
                eye = bike + fwd * 3f - right * 2.2f + Vector3.up * 1.1f;
                look = bike + Vector3.up * 0.3f;
                break;
            case 5:
                eye = bike + fwd * 0.56f + Vector3.up * 0.73f;
                look = eye + transform.forward * 10f;
                break;
            case 6:
                eye = bike - fwd * 6f + Vector3.up * 4f;
                look = bike + fwd * 9f;
                break;
            default:
                eye = bike - fwd * 4.5f + Vector3.up * 1.9f;
                look = bike + Vector3.up * 1f;
                break;
        }
        // Follow rate for the eased modes; mode 5 sets position and rotation directly every frame.
        float follow = camMode == 5 ? 30f : 8f;
        // The very first placement snaps, so the camera does not fly in from wherever it started.
        if (!camInitialised)
        {
            cam.transform.position = eye;
            camInitialised = true;
        }
        else if (camMode == 5)
            cam.transform.position = eye;
        else
            cam.transform.position = Vector3.Lerp(cam.transform.position, eye, 1f - Mathf.Exp(-follow * Time.unscaledDeltaTime));
        // Smoothing uses unscaled delta time, so it does not depend on Time.timeScale.
        Quaternion aim = Quaternion.LookRotation(look - cam.transform.position, Vector3.up);
        cam.transform.rotation = camMode == 5 ? aim : Quaternion.Slerp(cam.transform.rotation, aim, 1f - Mathf.Exp(-12f * Time.unscaledDeltaTime));
        // Taken after the camera update, so the logged camera mode matches the image.
        if (shotPending)
        {
            shotPending = false;
            TakeShot();
        }
    }

    private void OnGUI()
    {
        // UI scale from screen height relative to 1080, clamped to 0.8 to 2; x0 is the left edge
        // after the reserved slots, where the screenshot note is drawn.
        float u = Mathf.Clamp(Screen.height / 1080f, 0.8f, 2f);

        var navStyle = new GUIStyle(GUI.skin.button) { fontSize = Mathf.RoundToInt(15f * u) };

        float pw = 150f * u, ph = 30f * u, pg = 8f * u;
        float x0 = 12f * u + 3f * (pw + pg);
        float y = Screen.height - ph - 12f * u;
        x0 += pw + 60f * u + pg + pw + pg;

        // Screenshot note (saved or failed)
        if (shotMsg != null && Time.unscaledTime < shotMsgUntil)
            GUI.Label(new Rect(x0, y - ph - pg, 3f * pw, ph), shotMsg, new GUIStyle(GUI.skin.label) { fontSize = Mathf.RoundToInt(16f * u), normal = { textColor = Color.white } });
    }

    private static float[] Acc(Vector3[] p)
    {
        // Cumulative horizontal arc length, starting at 0 at the first point; heights are ignored,
        // so slopes do not lengthen a path.
        var acc = new float[p.Length];
        for (int i = 1; i < p.Length; i++)
            acc[i] = acc[i - 1] + Flat(p[i] - p[i - 1]);
        return acc;
    }

    /// <summary>
    /// Horizontal length of v, with the height ignored.
    /// </summary>
    private static float Flat(Vector3 v) { v.y = 0f; return v.magnitude; }

    private static Vector3 Bez(Vector3 a, Vector3 b, Vector3 c, float t)
    {
        // Quadratic Bezier: t = 0 gives a, t = 1 gives c, and b pulls the curve toward it.
        float u = 1f - t;
        return u * u * a + 2f * u * t * b + t * t * c;
    }

    /// <summary>Point at arc length s on a polyline, extrapolated beyond both ends.</summary>
    private static Vector3 Poly(Vector3[] p, float[] acc, float s)
    {
        // Needs at least two points. Beyond either end it extends along the first or last segment;
        // inside, a binary search finds the segment and interpolates. acc 0, 10, 25 with s = 15
        // gives a point one third of the way from point 1 to point 2.
        int n = p.Length;
        float len = acc[n - 1];
        if (s <= 0f)
            return p[0] + (p[1] - p[0]).normalized * s;
        if (s >= len)
            return p[n - 1] + (p[n - 1] - p[n - 2]).normalized * (s - len);
        int lo = 0, hi = n - 1;
        while (hi - lo > 1)
        {
            int m = (lo + hi) >> 1;
            if (acc[m] <= s) lo = m; else hi = m;
        }
        // The 0.0001 floor avoids dividing by zero on repeated points.
        return Vector3.Lerp(p[lo], p[hi], (s - acc[lo]) / Mathf.Max(0.0001f, acc[hi] - acc[lo]));
    }

    private Vector3 OnPath(int path, float s)
    {
        // Any index without its own case, including 2, reads the current bend.
        if (path >= 10)
            return Poly(xPts[path - 10], xAcc[path - 10], s);
        switch (path)
        {
            case 5: return Poly(ln, lnAcc, s);
            case 4: return Poly(hv, hvAcc, s);
            case 3: return Poly(aag, aagAcc, s);
            case 1: return Poly(core, coreAcc, s);
            case 0: return course.GetPosition(s);
        }
        return Poly(bend, bendAcc, s);
    }

    /// <summary>
    /// Position on the current side path or bend.
    /// </summary>
    private Vector3 DetPos(float s)
    {
        return OnPath(cur, s);
    }

    /// <summary>
    /// Path 0 reads the course directly; the result is the centre line, without any lane offset.
    /// </summary>
    private Vector3 PathPos(float s)
    {
        return cur != 0 ? DetPos(s) : course.GetPosition(s);
    }

    /// <summary>
    /// onDet is always derived from the path index, so the two cannot disagree.
    /// </summary>
    private void SetPath(int p)
    {
        cur = p;
        onDet = p != 0;
    }

    /// <summary>Turn from leg a to leg b at the junction: -1 left, 0 straight, 1 right.</summary>
    private int Turn(Junc j, Leg a, Leg b)
    {
        // Directions from a point 40 m out on the arriving leg to the centre, and from the centre
        // to a point 40 m out on the leaving leg.
        Vector3 inV = j.c - OnPath(a.path, a.s + a.outDir * 40f);
        Vector3 outV = OnPath(b.path, b.s + b.outDir * 40f) - j.c;
        // Signed heading change, with headings measured from +z toward +x: going from heading 0 to
        // 90 gives +90, which is over 45 and so 1, a right turn.
        float angle = Mathf.DeltaAngle(Mathf.Atan2(inV.x, inV.z) * Mathf.Rad2Deg, Mathf.Atan2(outV.x, outV.z) * Mathf.Rad2Deg);
        if (angle > 45f)
            return 1;
        return angle < -45f ? -1 : 0;
    }

    /// <summary>
    /// Arm names paired with start and end arc lengths in SkaevS, two floats per arm.
    /// </summary>
    private static readonly string[] SkaevArm = { "Hvst" };
    private static readonly float[] SkaevS = { 1870f, 2150f };

    // Recorded lateral every 4 m from 2900 m on the Valby road, forward and backward
    private static readonly float[] FolehavenFrem = { 3.3f, 3.3f, 3.3f, 3.3f, 3.32f, 3.37f, 3.48f, 3.69f, 3.97f, 4.23f, 4.37f, 4.34f, 4.23f, 4.13f, 4.08f, 4.08f, 4.13f, 4.18f, 4.12f, 3.76f, 3.01f, 2.03f, 1.14f, 0.48f, 0.03f, -0.25f, -0.38f, -0.4f, -0.33f, -0.19f, 0f, 0.16f, 0.26f, 0.32f, 0.39f, 0.51f, 0.68f, 0.89f, 1.13f, 1.39f, 1.66f, 1.94f, 2.21f, 2.46f, 2.68f, 2.88f, 3.02f, 3.12f, 3.13f, 3.08f, 3.03f, 2.93f, 2.7f, 2.31f, 1.79f, 1.27f, 0.84f, 0.56f, 0.4f, 0.3f, 0.2f, 0.06f, -0.13f, -0.29f, -0.39f, -0.42f, -0.39f, -0.29f, -0.08f, 0.22f, 0.61f, 1.07f, 1.61f, 2.17f, 2.66f, 3.01f, 3.2f, 3.27f, 3.29f, 3.3f, 3.3f };
    /// <summary>
    /// Same layout as FolehavenFrem; Update uses it when riding backwards.
    /// </summary>
    private static readonly float[] FolehavenBag = { -3.17f, -3.11f, -3.07f, -3.11f, -3.22f, -3.44f, -3.83f, -4.28f, -4.61f, -4.84f, -5.07f, -5.6f, -6.7f, -8.16f, -9.53f, -10.63f, -11.55f, -12.33f, -12.92f, -13.3f, -13.61f, -13.92f, -14.33f, -14.94f, -15.65f, -16.12f, -16.31f, -16.5f, -16.9f, -17.38f, -17.74f, -18.16f, -19.02f, -19.67f, -19.67f, -19.56f, -19.41f, -19.22f, -19.01f, -18.78f, -18.54f, -18.3f, -18.07f, -17.85f, -17.65f, -17.48f, -17.35f, -17.26f, -17.21f, -17.09f, -16.86f, -16.33f, -15.45f, -14.5f, -13.77f, -13.27f, -13f, -13.33f, -14.3f, -14.91f, -14.17f, -12.69f, -11.55f, -10.99f, -10.52f, -9.65f, -8.09f, -6.35f, -5.31f, -4.91f, -4.57f, -4.14f, -3.76f, -3.51f, -3.37f, -3.31f, -3.31f, -3.34f, -3.41f, -3.5f, -3.53f };

    private const float CornerGate = 10f;   // gate distance before and after a corner

    private void UpdateDetour(float prevS)
    {
        // Called by Update after every step. The order is: finish a bend, enter the branch, start
        // a corner bend, then junction gates and arrows; each handover returns, so at most one
        // happens per frame.
        if (!detTried)
            PrepareDetour();
        // End of a bend: continue on the leg it leads to
        if (cur == 2)
        {
            // The bend is over once detS passes its length.
            if (detS >= bendLen)
            {
                // The metres past the end are carried onto the next path, so no distance is lost.
                float over = detS - bendLen;
                dir = bendTo.outDir;
                // Converts the lateral offset from the bend's frame (dir 1) to the sign convention
                // of the new direction.
                lateral *= dir;
                if (bendTo.path == 0)
                {
                    SetPath(0);
                    // The unwrapped distance is rebuilt from lapBase: lapBase 20000, gate 514,
                    // over 0.3 and dir -1 give 20513.7.
                    distanceMeters = lapBase + bendTo.gate + dir * over;   // back on the track at its junction
                }
                else
                {
                    SetPath(bendTo.path);
                    detS = bendTo.gate + dir * over;
                }
                // A bend whose points held the riding line ran with lateral 0, so the lane to
                // continue with is set here: the city connector's end lane, the generated bend's
                // own end lane, or the main track lane.
                if (bendLat < 0.5f)
                    lateral = kbhStraight && bendTo.path != 0 ? kbhEndLat * dir : bendOwn ? bendEndLane * dir : course.RideLateral(distanceMeters, dir, laneOffset);
                // Resets the bend flags for the next bend.
                bendOwn = false;
                bendLat = 1f;
            }
            return;
        }
        // Branch road: riding backwards past its entry takes the branch
        if (gren != null && cur == 0 && dir == -1 && !turning)
        {
            // Only riding backwards on the main track, and not during a U-turn, can enter the
            // branch.
            float rg = Mathf.Repeat(distanceMeters, course.TotalLength);
            // grenIn 500 and rg 499.9 after a 0.5 m step give 500.4 before the step, which was
            // above grenIn, so the entry was crossed.
            if (rg + (prevS - distanceMeters) > grenIn && rg <= grenIn)   // crossed the entry this frame
            {
                lapBase = distanceMeters - rg;
                bend = gren;
                bendAcc = grenAcc;
                bendLen = grenLen;
                // After the branch the rider rejoins the main track at grenOut, still riding
                // backwards.
                bendTo = new Leg { path = 0, gate = grenOut, outDir = -1 };
                SetPath(2);
                // Metres already past the entry. The branch points run from entry to exit, so it
                // is ridden with dir 1, and with lateral 0 because its points hold the riding
                // line.
                detS = grenIn - rg;
                dir = 1;
                bendLat = 0f;
                lateral = 0f;
                return;
            }
        }
        // Rural extra roads only, and not during a U-turn.
        if (cur >= 10 && course != null && !course.Kbh && !turning && ArmCornerGate(prevS))
            return;   // a sharp corner on an extra road starts a bend
        // Without a network there are no gates or arrows.
        if (juncs == null)
            return;
        // Dead end of the side road without its continuation: turn around
        if (cur == 3 && hv == null && dir == 1 && detS > aagLen - 8f && !turning)
            StartTurn();
        // Position in path terms; on the main track relative to the lap start
        float ra = cur == 0 ? Mathf.Repeat(distanceMeters, course.TotalLength) : detS;
        // On the main track both positions are moved into the lap frame, so they compare with gate
        // arc lengths.
        if (cur == 0)
            prevS = ra + (prevS - distanceMeters);
        int bj = -1, bl = -1;
        float bestg = ArrowDist;
        for (int j = 0; j < juncs.Length; j++)
            for (int k = 0; k < juncs[j].legs.Length; k++)
            {
                Leg f = juncs[j].legs[k];
                // Only legs arrived at in the current direction.
                if (f.path != cur || f.outDir != -dir)
                    continue;
                float g = (ra - f.gate) * f.outDir;            // > 0 when still ahead: metres to the gate
                // Crossed this step if the gate was ahead before and is not now: outDir -1, gate
                // 514, prevS 513.8 and ra 514.1 give 0.2 > 0 and g = -0.1, so Pass gets 0.1 m of
                // overshoot. A U-turn passes no gate, so no bend is built mid-turn.
                if (!turning && (prevS - f.gate) * f.outDir > 0f && g <= 0f)
                {
                    Pass(j, k, -g);
                    return;
                }
                // Otherwise the nearest gate ahead within ArrowDist picks the junction for the
                // arrows.
                if (g > 0f && g < bestg)
                {
                    bj = j;
                    bl = k;
                    bestg = g;
                }
            }
        // Turn arrows: nearest junction ahead, legs as seen on arrival
        if (bj < 0) { if (arrowJ >= 0) { JunctionArrows.Hide(); arrowJ = -1; } return; }
        // Same junction and leg as the last frame: the arrows are already set.
        if (arrowJ == bj && arrowLeg == bl)
            return;
        arrowJ = bj;
        arrowLeg = bl;
        Junc jn = juncs[bj];
        Leg arrived = jn.legs[bl];
        // Fills the slots by Turn(...) + 1; when two legs turn the same way, the later one takes
        // the slot.
        for (int r = 0; r < 3; r++) arrowHas[r] = false;
        int options = 0, defTurn = 99;
        for (int i = 0; i < jn.legs.Length; i++)
        {
            if (i == bl) continue;
            int t = Turn(jn, arrived, jn.legs[i]);
            arrowOpt[t + 1] = jn.legs[i]; arrowHas[t + 1] = true; options++;
            // Default highlight: the straight-through leg, else the first leg onto the main track
            // forwards.
            if (jn.legs[i].path == arrived.path && jn.legs[i].outDir == -arrived.outDir || (defTurn == 99 && jn.legs[i].path == 0 && jn.legs[i].outDir == 1))
                defTurn = t;   // default: straight through, else onto the main track
        }
        // Otherwise straight if present, else left, else right.
        if (defTurn == 99) defTurn = arrowHas[1] ? 0 : arrowHas[0] ? -1 : 1;
        // When the plan names a leg here, it overrides the default highlight.
        int ti = PlanLeg(jn, bl);
        if (ti >= 0)
        {
            defTurn = Turn(jn, arrived, jn.legs[ti]);
            arrowOpt[defTurn + 1] = jn.legs[ti];   // the planned leg names its arrow, as Pass takes it
        }
        // Arrows appear only with at least two choices, with their texts taken from ArrowText.
        if (options >= 2)
            JunctionArrows.Show(arrowHas[0], arrowHas[1], arrowHas[2],
                arrowHas[0] ? ArrowText(arrowOpt[0].name, jn.c) : null, arrowHas[1] ? ArrowText(arrowOpt[1].name, jn.c) : null, arrowHas[2] ? ArrowText(arrowOpt[2].name, jn.c) : null, defTurn);
        else if (arrowJ >= 0)
            JunctionArrows.Hide();
        pendingDef = defTurn;   // the default choice when the arrows are no longer showing
    }

    // Sign texts for arrows: leg name and junction position (nearest within 60 m wins)
    private struct PilNavn
    {
        /// <summary>
        /// One sign text: the leg name, the junction position x, z and the text to show.
        /// </summary>
        public string name, txt;
        public float x, z;
        public PilNavn(string n, float x, float z, string t) { name = n; this.x = x; this.z = z; txt = t; }
    }

    /// <summary>
    /// ArrowText matches rows by leg name and by distance from the junction centre; several rows
    /// may share a name at different junctions.
    /// </summary>
    private static readonly PilNavn[] PilNavne =
    {
        new PilNavn("Slæggerupvej", -303f, 1081f, "Soderup"),
        new PilNavn("Slæggerupvej (Marbjerg)", -303f, 1081f, "Marbjerg"),
        new PilNavn("Krogager", -303f, 1081f, "Ågerup"),
        new PilNavn("Soderupvej", 498f, 1522f, "Soderup"),
        new PilNavn("Slæggerupvej", 498f, 1522f, "Marbjerg"),
        new PilNavn("Ågerupvej", 498f, 1522f, "Ågerup"),
        new PilNavn("Krogager", -21f, 1872f, "Marbjerg"),
        new PilNavn("Ågerupvej (møllen)", -21f, 1872f, "Soderup"),
        new PilNavn("Ågerupvej (Ågerup)", -21f, 1872f, "Ågerup"),
        new PilNavn("Slæggerupvej (Krogager)", -1442f, -827f, "Soderup"),
        new PilNavn("Marbjergholmsvej", -1442f, -827f, "Marbjerg"),
        new PilNavn("Slæggerupvej (Himmelev)", -1442f, -827f, "Himmelev"),
        new PilNavn("Ågerupvej (Ågerup)", -346f, 1932f, "Ågerup"),
        new PilNavn("Gundsølillevej", -346f, 1932f, "Gundsølille"),
        new PilNavn("Soderupvej", 1443f, 270f, "Fløng"),
        new PilNavn("Marbjerg", 1443f, 270f, "Marbjerg"),
        new PilNavn("Vadsbyvej", 1443f, 270f, "Vadsby"),
        new PilNavn("Ågerupvej (Krogager)", 459f, 1550f, "Ågerup"),
        new PilNavn("Ågerupvej (K6)", 459f, 1550f, "Soderup"),
        new PilNavn("Hvedstrupvej", 459f, 1550f, "Hvedstrup"),
        new PilNavn("Overdrevsvej", 4431f, 5652f, "Ledøje"),
        new PilNavn("Hove Møllevej", 4431f, 5652f, "Herringløse"),
        new PilNavn("Hove Bygade", 4431f, 5652f, "Gundsømagle"),
        new PilNavn("Hove Møllevej", 3020f, 5740f, "Hove"),
        new PilNavn("Rytterkær", 3020f, 5740f, "Herringløse"),
        new PilNavn("Store Valbyvej (Kirkerup)", 3020f, 5740f, "Østrup"),
        new PilNavn("Holmevej", 4214f, 7250f, "Gundsømagle"),
        new PilNavn("Hovevej (Hove)", 4214f, 7250f, "Hove"),
        new PilNavn("Hovevej (Veksø)", 4214f, 7250f, "Veksø"),
        new PilNavn("Ledøjevej (Risby)", 8618f, 3867f, "Risby"),
        new PilNavn("Ledøjevej (Nybølle)", 8618f, 3867f, "Hove"),
        new PilNavn("Ledøje Bygade", 8618f, 3867f, "Smørum"),
        new PilNavn("Vesterled (Fløng)", 540f, -1518f, "Fløng"),
        new PilNavn("Marbjerg Byvej", 540f, -1518f, "Marbjerg"),
        new PilNavn("Vesterled (Hedehusene)", 540f, -1518f, "Hedehusene"),
        new PilNavn("Marbjerg Byvej (Fløng)", -253f, -1306f, "Fløng"),
        new PilNavn("Marbjergholmsvej", -253f, -1306f, "Soderup"),
        new PilNavn("Marbjerg Byvej (Hedehusene)", -253f, -1306f, "Hedehusene"),
        new PilNavn("Tingvej (Tunevej)", -1874f, -5543f, "Tune"),
        new PilNavn("Ved Kirken", -1874f, -5543f, "Vindinge"),
        new PilNavn("Tingvej (Øde Hastrup)", -1874f, -5543f, "Øde Hastrup"),
        new PilNavn("Rendebjergvej", -64f, -8511f, "Hedehusene"),
        new PilNavn("Roskildevej (Vindinge)", -64f, -8511f, "Vindinge"),
        new PilNavn("Roskildevej (Tune)", -64f, -8511f, "Tune"),
        new PilNavn("tilbage", 11170f, 10505f, "Kirke Værløse"),
        new PilNavn("frem", 11170f, 10505f, "Måløv"),
        new PilNavn("Stien (flyvepladsen)", 11170f, 10505f, "Flyvepladsen"),
        new PilNavn("Gundsømagle Parkvej (Gundsølille)", -1111f, 7102f, "Tågerup"),
        new PilNavn("Gundsømagle Parkvej (Hove)", -1111f, 7102f, "Hove"),
        new PilNavn("Gulddyssevej", -1111f, 7102f, "Ganløse"),
        new PilNavn("Gulddyssevej (Gundsømagle)", -1130f, 7158f, "Gundsømagle"),
        new PilNavn("Gulddyssevej", -1130f, 7158f, "Ganløse"),
        new PilNavn("Bygaden (Veksø)", 6062f, 13163f, "Veksø"),
        new PilNavn("Lyngevej (Kirke Værløse)", 6062f, 13163f, "Kirke Værløse"),
        new PilNavn("Hesselvej", 6062f, 13163f, "Slagslunde"),
        new PilNavn("Brordrupvej (tilbage)", -5125f, -7548f, "Vor Frue"),
        new PilNavn("Brordrupvej (frem)", -5125f, -7548f, "Gadstrup"),
        new PilNavn("Kamstrupvej", -5125f, -7548f, "Darup"),
        new PilNavn("Kamstrupvej (Kamstrup)", -5115f, -7476f, "Kamstrup"),
        new PilNavn("Kamstrupvej", -5115f, -7476f, "Darup"),
        new PilNavn("Herregårdsvej (tilbage)", -3698f, -1961f, "Marbjerg"),
        new PilNavn("Herregårdsvej (frem)", -3698f, -1961f, "Store Valby"),
        new PilNavn("Himmelev Sognevej", -3698f, -1961f, "Sankt Hans"),
        new PilNavn("Himmelev Sognevej (Sankt Hans)", -3736f, -1959f, "Sankt Hans"),
        new PilNavn("Himmelev Sognevej", -3736f, -1959f, "Himmelev"),
    };

    /// <summary>Arrow text for a leg: the sign text near the junction, else the place name in the leg's parentheses, else the leg name.</summary>
    private static string ArrowText(string name, Vector3 c)
    {
        // 3600 is 60 m squared: only rows with the same leg name within 60 m of the junction
        // count, and the nearest one wins.
        string best = null;
        float bestD = 3600f;
        foreach (PilNavn pn in PilNavne)
        {
            float d = (pn.x - c.x) * (pn.x - c.x) + (pn.z - c.z) * (pn.z - c.z);
            if (pn.name == name && d < bestD)
            {
                bestD = d;
                best = pn.txt;
            }
        }
        if (best != null)
            return best;
        // Fixed texts for a few names that have no sign row nearby.
        switch (name)
        {
            case "Store Valbyvej (Østrup)": return "Østrup";
            case "Store Valbyvej (Store Valby)": return "Store Valby";
            case "Gundsølillevej (Ågerup)": return "Ågerup";
            case "Gundsølillevej (Hejnstrup)": return "Tågerup";
        }
        // Otherwise the text inside the first parentheses, if it starts with an upper-case letter
        // and is not K6, so Name (Place) shows Place; names without usable parentheses show as
        // they are.
        int open = name.IndexOf('(');
        int close = name.IndexOf(')');
        if (open > 0 && close > open + 1)
        {
            string inner = name.Substring(open + 1, close - open - 1);
            if (inner.Length > 0 && char.IsUpper(inner[0]) && inner != "K6")
                return inner;
        }
        return name;
    }

    /// <summary>Branch road off the main track, ridden backwards: a smooth bend from the lane out and back in.</summary>
    private void PrepareGren()
    {
        // gren stays null unless the Gren road exists with at least 6 points.
        gren = null;
        Vector3[] raw;
        float width;
        if (course == null || !course.LandArmPath("Gren", out raw, out width) || raw.Length < 6)
            return;
        var off = new List<Vector3>();
        // Keeps only the points more than 6 m from the main track, at least 4 of which are needed.
        foreach (Vector3 q in raw)
        {
            float s = course.NearestS(q.x, q.z);
            if (Flat(q - course.GetPosition(s)) > 6f)
                off.Add(q);
        }
        if (off.Count < 4)
            return;
        float sA = course.NearestS(off[0].x, off[0].z);
        float sB = course.NearestS(off[off.Count - 1].x, off[off.Count - 1].z);
        // Orients the points so that sA, where the branch is entered, is the larger arc length,
        // since the branch is entered riding backwards.
        if (sA < sB)
        {
            off.Reverse();
            float t = sA;
            sA = sB;
            sB = t;
        }
        course.NoReverseBranchLateral();
        // Entry 12 m before the first kept point and exit 18 m after the last one, both on the
        // backward lane.
        grenIn = sA + 12f;
        grenOut = sB - 18f;
        Vector3 pIn = Lane(grenIn);
        Vector3 pOut = Lane(grenOut);
        var mid = new List<Vector3>();
        // Bezier bends from the lane into the road and from the road back to the lane, following
        // the lane and road headings.
        AddBend(mid, pIn, pIn - Lane(grenIn + 5f), off[0], off[1] - off[0]);
        for (int i = 1; i < off.Count - 1; i++)
            mid.Add(off[i]);
        var tail = new List<Vector3>();
        AddBend(tail, off[off.Count - 1], off[off.Count - 1] - off[off.Count - 2], pOut, Lane(grenOut - 5f) - pOut);
        mid.AddRange(tail);

        // 10 m of lane before and after, then resample every 0.5 m and smooth
        var all = new List<Vector3>();
        // Adds 10 m of lane before the entry and after the exit, points 1 m apart.
        for (float v = 10f; v > 0.5f; v--)
            all.Add(Lane(grenIn + v));
        all.AddRange(mid);
        for (float w = 1f; w < 10.5f; w++)
            all.Add(Lane(grenOut - w));
        // Moves both gates 10 m outward to the ends of the added lane stretches, so the polyline
        // starts exactly at grenIn and ends at grenOut.
        grenIn += CornerGate;
        grenOut -= CornerGate;
        float[] acc = Acc(all.ToArray());
        float len = acc[acc.Length - 1];
        // Resamples to even 0.5 m spacing: a 100 m line gives 201 points.
        int n = Mathf.Max(2, Mathf.CeilToInt(len / 0.5f) + 1);
        Vector3[] even = new Vector3[n];
        int seg = 0;
        for (int i = 0; i < n; i++)
        {
            float at = len * i / (n - 1);
            while (seg < all.Count - 2 && acc[seg + 1] < at)
                seg++;
            float f = acc[seg + 1] > acc[seg] ? Mathf.Clamp01((at - acc[seg]) / (acc[seg + 1] - acc[seg])) : 0f;
            even[i] = Vector3.Lerp(all[seg], all[seg + 1], f);
        }
        Vector3[] tmp = new Vector3[n];
        // Forty passes of a 1/4, 1/2, 1/4 average with both ends fixed smooth the joins between
        // lane, bends and road.
        for (int it = 0; it < 40; it++)
        {
            tmp[0] = even[0];
            tmp[n - 1] = even[n - 1];
            for (int i = 1; i < n - 1; i++)
                tmp[i] = 0.5f * even[i] + 0.25f * (even[i - 1] + even[i + 1]);
            Vector3[] swap = even;
            even = tmp;
            tmp = swap;
        }
        gren = even;
        grenAcc = Acc(gren);
        grenLen = grenAcc[gren.Length - 1];
        Debug.Log("Gren klar: " + Mathf.RoundToInt(grenLen) + " m, fra s " + Mathf.RoundToInt(grenIn) + " til " + Mathf.RoundToInt(grenOut));
    }

    /// <summary>Point on the backwards riding lane of the main track.</summary>
    private Vector3 Lane(float s)
    {
        // Offsets along the right-hand normal of increasing arc length by the lane the course
        // gives for riding backwards.
        Vector3 centre = course.GetPosition(s);
        Vector3 t = course.GetPosition(s + 2f) - course.GetPosition(s - 2f);
        t.y = 0f;
        Vector3 side = new Vector3(t.z, 0f, -t.x).normalized;
        return centre + side * course.RideLateral(s, -1, laneOffset);
    }

    /// <summary>Quadratic bezier from a (heading da) to b (heading db) through the intersection of both headings when it is close.</summary>
    private static void AddBend(List<Vector3> outPts, Vector3 a, Vector3 da, Vector3 b, Vector3 db)
    {
        // The control point defaults to the midpoint. If the two heading lines cross ahead of a,
        // within 40 m of both ends, it moves to the crossing at the mean height. 13 points are
        // added, both ends included.
        Vector3 ctrl = Vector3.Lerp(a, b, 0.5f);
        float cross = da.x * db.z - da.z * db.x;
        if (Mathf.Abs(cross) > 0.001f * da.magnitude * db.magnitude)
        {
            // t is the position of the crossing along da from a, in units of da's length.
            float t = ((b.x - a.x) * db.z - (b.z - a.z) * db.x) / cross;
            Vector3 x = a + da * t;
            if (t > 0f && Flat(x - a) < 40f && Flat(x - b) < 40f)
                ctrl = new Vector3(x.x, 0.5f * (a.y + b.y), x.z);
        }
        for (int i = 0; i <= 12; i++)
            outPts.Add(Bez(a, ctrl, b, i / 12f));
    }

    /// <summary>Rider crosses the gate of leg l at junction j: choose the leaving leg and build the bend onto it.</summary>
    private void Pass(int j, int l, float over)
    {
        Junc jn = juncs[j];
        Leg arrived = jn.legs[l];
        // The choice is the arrows' live choice if they still show for this junction and leg, else
        // the default kept in pendingDef, else 99 for no choice.
        int choice = arrowJ == j && arrowLeg == l && JunctionArrows.Showing ? JunctionArrows.Choice : arrowJ == j && arrowLeg == l ? pendingDef : 99;
        JunctionArrows.Hide();
        arrowJ = -1;
        int pick = -1, through = -1, onMain = -1, any = -1, planned = PlanLeg(jn, l);
        for (int i = 0; i < jn.legs.Length; i++)
        {
            if (i == l)
                continue;
            Leg o = jn.legs[i];
            // The leg the arrows name for the choice wins: the planned leg in its own turn class,
            // else the last leg whose turn matches the choice.
            if (choice != 99 && (pick < 0 || pick != planned) && Turn(jn, arrived, o) == choice)
                pick = i;
            if (o.path == arrived.path && o.outDir == -arrived.outDir)
                through = i;
            if (o.path == 0 && o.outDir == 1 && onMain < 0)
                onMain = i;
            if (any < 0)
                any = i;
        }
        // Fallbacks in order: the plan, straight through, onto the main track forwards, any other
        // leg.
        if (pick < 0)
        {
            if (planned >= 0)
                pick = planned;
        }
        if (pick < 0)
            pick = through >= 0 ? through : onMain >= 0 ? onMain : any;
        // A junction with no other leg has nowhere to go and is ignored.
        if (pick < 0)
            return;
        Leg next = jn.legs[pick];
        // Straight through on the same path needs no bend; on the rural course, a change of 35
        // degrees or more between the gates still gets a generated bend.
        if (next.path == arrived.path && next.outDir == -arrived.outDir)
        {
            // Straight through: only a sharp bend in the road gets a generated bend
            if (course != null && !course.Kbh && (arrived.path >= 10 || arrived.path == 0) && Mathf.Abs(LegTurn(arrived, next)) >= 35f)
                CornerBend(arrived, next, over);
            return;
        }
        Vector3 a = OnPath(arrived.path, arrived.gate);
        Vector3 b = OnPath(next.path, next.gate);
        // Headings at the two gates over 5 m: into the junction on the arriving leg, and away from
        // it on the leaving leg.
        Vector3 da = a - OnPath(arrived.path, arrived.gate + arrived.outDir * 5f);
        Vector3 db = OnPath(next.path, next.gate + next.outDir * 5f) - b;
        // Same control point rule as AddBend.
        Vector3 ctrl = Vector3.Lerp(a, b, 0.5f);
        float cross = da.x * db.z - da.z * db.x;
        if (Mathf.Abs(cross) > 0.001f * da.magnitude * db.magnitude)
        {
            float t = ((b.x - a.x) * db.z - (b.z - a.z) * db.x) / cross;
            Vector3 x = a + da * t;
            if (t > 0f && Flat(x - a) < 40f && Flat(x - b) < 40f)
                ctrl = new Vector3(x.x, 0.5f * (a.y + b.y), x.z);
        }
        // Reset before the city check, which sets it again when it builds its connector.
        kbhStraight = false;
        if (course != null && course.Kbh && KbhPileBend(jn, arrived, next))
        {
            // Parks distanceMeters at lapBase plus the arrival gate, so it stays continuous when
            // the bend ends.
            if (cur == 0)
            {
                lapBase = distanceMeters - Mathf.Repeat(distanceMeters, course.TotalLength);
                distanceMeters = lapBase + arrived.gate;
            }
            SetPath(2);
            // The bend starts with the overshoot already ridden; lateral and bendLat are 0 because
            // the connector's points carry the lane.
            detS = over;
            dir = 1;
            lateral = 0f;
            bendLat = 0f;
            return;
        }
        // Rural course: the lane-following bend; if it cannot be built, the Bezier below is used.
        if (course != null && !course.Kbh && CornerBend(arrived, next, over))
            return;
        // Fallback: bezier between the two gates
        bend = new Vector3[17];
        // Fallback Bezier of 17 points between the centre line gates.
        for (int i = 0; i <= 16; i++)
            bend[i] = Bez(a, ctrl, b, i / 16f);
        bendAcc = Acc(bend);
        bendLen = bendAcc[16];
        bendTo = next;
        if (cur == 0)
        {
            lapBase = distanceMeters - Mathf.Repeat(distanceMeters, course.TotalLength);
            distanceMeters = lapBase + arrived.gate;
        }
        // Lateral is converted to the bend's frame. bendLat keeps its default, so Update eases the
        // lane toward detLane during the bend.
        lateral *= dir;
        SetPath(2);
        detS = over;
        dir = 1;
    }

    /// <summary>Riding lane (right of the centre line, in direction d) on a path at arc length s.</summary>
    private float RiderLane(int path, float s, int d)
    {
        // Positive means to the right of direction d. On the main track this is the course lane,
        // with its sign turned into d's frame.
        if (path == 0)
            return course.RideLateral(s, d, laneOffset) * d;
        string arm = path == 5 ? "Lang" : path == 4 ? "Hvst" : path < 10 ? null : xName[path - 10];
        float hl, hr;
        // Paths 1 and 3, the bend, and any road without width data use detLane.
        if (arm == null || !course.ArmHalfWidths(arm, s, out hl, out hr))
            return detLane;
        float half = d > 0 ? hr : hl;
        // Same lane rule as Update: 0.55 of the half width, clamped to 0.6 to 1.6 m, or 0.8 m
        // inside the edge on two-minus-one stretches.
        float lane = Mathf.Clamp(half * 0.55f, 0.6f, 1.6f);
        bool tmo = course.ArmTwoMinusOne(arm, s);
        if (tmo)
            lane = Mathf.Max(0.6f, half - 0.8f);
        return SkaevLane(arm, s, d, lane, tmo);
    }

    /// <summary>On stretches where the road sits off-centre, keeps the lane between the shifted centre and the right edge.</summary>
    private float SkaevLane(string an, float s, int d, float lane, bool tmo)
    {
        // Applies only inside a listed stretch for this arm.
        bool inside = false;
        for (int i = 0; i < SkaevArm.Length; i++)
            if (SkaevArm[i] == an && s >= SkaevS[2 * i] && s <= SkaevS[2 * i + 1])
                inside = true;
        if (!inside)
            return lane;
        float near = 99f, far = 99f;
        // Minimum half widths on the rider's right (near) and left (far) side over five samples 4
        // m apart, centred on s.
        for (int i = -2; i <= 2; i++)
        {
            float hl, hr;
            course.ArmHalfWidths(an, s + 4f * i, out hl, out hr);
            near = Mathf.Min(near, d > 0 ? hr : hl);
            far = Mathf.Min(far, d > 0 ? hl : hr);
        }
        // shift is how far the road's middle lies to the rider's right: near 5 and far 2 give 1.5
        // m.
        float shift = 0.5f * (near - far);
        // Small shifts, or roads under 6 m wide, keep the lane.
        if (Mathf.Abs(shift) < 0.5f || near + far < 6f)
            return lane;
        // The lane may range from 1 m right of the middle to 1.3 m inside the right edge, with no
        // upper limit on two-minus-one stretches. With near 5 and far 2 the range is 2.5 to 3.7,
        // so a 1.6 m lane becomes 2.5 m.
        float lo = shift + 1f;
        float hi = tmo ? 99f : near - 1.3f;
        // If the range is empty, its midpoint is used.
        if (hi < lo)
            return 0.5f * (lo + hi);
        return Mathf.Clamp(lane, lo, hi);
    }

    /// <summary>Heading change (degrees) from arriving on leg A to leaving on leg B.</summary>
    private float LegTurn(Leg A, Leg B)
    {
        // Heading into the junction at A's gate and away from it at B's gate, each over 5 m; a
        // positive result is a right turn, as in Turn.
        Vector3 a = OnPath(A.path, A.gate) - OnPath(A.path, A.gate + A.outDir * 5f);
        Vector3 b = OnPath(B.path, B.gate + B.outDir * 5f) - OnPath(B.path, B.gate);
        return Mathf.DeltaAngle(Mathf.Atan2(a.x, a.z) * Mathf.Rad2Deg, Mathf.Atan2(b.x, b.z) * Mathf.Rad2Deg);
    }

    /// <summary>Arc lengths of sharp corners (40 degrees or more over 8 m) on an extra road, roundabouts excluded; cached.</summary>
    private float[] ArmCorners(int path)
    {
        // Reuses the cached list while the road's point array is the same object.
        int x = path - 10;
        if (xCorner[x] != null && xCornerPts[x] == xPts[x])
            return xCorner[x];
        Vector3[] p = xPts[x];
        float[] acc = xAcc[x];
        float len = acc[acc.Length - 1];
        // Heading at arc length 'at', from a 4 m chord.
        System.Func<float, float> heading = at =>
        {
            Vector3 v = Poly(p, acc, at + 2f) - Poly(p, acc, at - 2f);
            return Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
        };
        var turns = new List<float>();
        var corners = new List<float>();
        // Turn over 8 m, sampled once per metre from 8 m, so turns[i] belongs to arc length 8 + i.
        for (float s = 8f; s < len - 8f; s++)
            turns.Add(Mathf.DeltaAngle(heading(s - 4f), heading(s + 4f)));
        float[] rounds = HedeboPladser.Rundkoersler;
        for (int i = 1; i + 1 < turns.Count; i++)
        {
            float t = Mathf.Abs(turns[i]);
            // A corner is a local maximum of at least 40 degrees.
            if (t < 40f || t < Mathf.Abs(turns[i - 1]) || t < Mathf.Abs(turns[i + 1]))
                continue;
            float s = 8f + i;
            // A peak closer than 6 m to the previous corner is ignored.
            if (corners.Count > 0 && s - corners[corners.Count - 1] < 6f)
                continue;
            Vector3 q = Poly(p, acc, s);
            bool inRound = false;
            // Reads each group of three floats in the roundabout list as starting with x and z;
            // peaks within 22 m of such a point are not counted as corners.
            for (int n = 0; n + 2 < rounds.Length && !inRound; n += 3)
                if (new Vector2(q.x - rounds[n], q.z - rounds[n + 1]).magnitude < 22f)
                    inRound = true;
            if (!inRound)
                corners.Add(s);
        }
        // Cached together with the point array it came from.
        xCorner[x] = corners.ToArray();
        xCornerPts[x] = p;
        return xCorner[x];
    }

    private bool InModsat(string arm, float s)
    {
        // True within a recorded opposite-track stretch of this arm, widened by CornerGate at both
        // ends.
        string[] arms = HedeboPladser.ModsatArm;
        for (int i = 0; i < arms.Length && 2 * i + 1 < HedeboPladser.ModsatS.Length; i++)
            if (arms[i] == arm && s > HedeboPladser.ModsatS[2 * i] - CornerGate && s < HedeboPladser.ModsatS[2 * i + 1] + CornerGate)
                return true;
        return false;
    }

    /// <summary>Starts a generated bend when the rider crosses the gate before a sharp corner without a junction.</summary>
    private bool ArmCornerGate(float prevS)
    {
        // Each corner gets an entry gate CornerGate before it in the riding direction and an exit
        // gate CornerGate after it.
        float[] corners = ArmCorners(cur);
        float s = detS;
        foreach (float c in corners)
        {
            float gIn = c - dir * CornerGate;
            // Crossed this step only if the gate was ahead before and is not ahead now: corner
            // 500, dir 1, gIn 490, prevS 489.8 and detS 490.2.
            if ((prevS - gIn) * dir >= 0f || (s - gIn) * dir < 0f)
                continue;   // gate not crossed this frame
            // Riding backwards through a recorded opposite track, ModsatSpor shapes the line
            // instead.
            if (dir < 0 && InModsat(xName[cur - 10], c))
                continue;
            float gOut = c + dir * CornerGate;
            // A junction gate between gIn and gOut (a product of differences that is not positive)
            // means the junction handles the turn.
            bool hasJunction = false;
            if (juncs != null)
                foreach (Junc jn in juncs)
                    foreach (Leg lg in jn.legs)
                        if (lg.path == cur && (lg.gate - Mathf.Min(gIn, gOut)) * (lg.gate - Mathf.Max(gIn, gOut)) <= 0f)
                            hasJunction = true;
            if (hasJunction)
                continue;
            // Synthetic legs on the same road, so CornerBend can treat the corner like a junction.
            Leg a = new Leg { path = cur, gate = gIn, outDir = -dir, name = xName[cur - 10] };
            Leg b = new Leg { path = cur, gate = gOut, outDir = dir, name = xName[cur - 10] };
            if (CornerBend(a, b, (s - gIn) * dir))
                return true;
        }
        return false;
    }

    private bool CornerBend(Leg A, Leg B, float over)
    {
        // Incoming lane: the current lateral turned into the rider-right sign, or the computed
        // lane if lateral is unset.
        float lin = lateral < -900f ? RiderLane(A.path, A.gate, -A.outDir) : lateral * dir;
        Vector3[] pts;
        float lout;
        if (!BuildRideBend(A, B, lin, out pts, out lout))
            return false;
        // The bend ends on leg B with the lane BuildRideBend gave, kept in bendEndLane for
        // UpdateDetour.
        bend = pts;
        bendAcc = Acc(bend);
        bendLen = bendAcc[bendAcc.Length - 1];
        bendTo = B;
        if (cur == 0)
        {
            // Parks the unwrapped main track distance at the arrival gate.
            lapBase = distanceMeters - Mathf.Repeat(distanceMeters, course.TotalLength);
            distanceMeters = lapBase + A.gate;
        }
        SetPath(2);
        detS = over;
        dir = 1;
        // lateral and bendLat are 0 because the bend's points are the riding line.
        lateral = 0f;
        bendLat = 0f;
        bendEndLane = lout;
        bendOwn = true;
        return true;
    }

    /// <summary>Riding line from leg A's lane to leg B's lane: a Hermite curve for gentle turns, otherwise
    /// straight - arc - straight with the largest radius whose line stays on paved road.</summary>
    private bool BuildRideBend(Leg A, Leg B, float lin, out Vector3[] pts, out float lout)
    {
        pts = null;
        lout = 0f;
        // Works in the horizontal plane from the two gates; p0 and p1 are the lane points at A's
        // gate and B's gate, offset to the right of each heading.
        Vector3 a = OnPath(A.path, A.gate);
        Vector3 b = OnPath(B.path, B.gate);
        Vector3 da = a - OnPath(A.path, A.gate + A.outDir * 5f);
        Vector3 db = OnPath(B.path, B.gate + B.outDir * 5f) - b;
        da.y = 0f;
        db.y = 0f;
        // Degenerate headings fail, and the caller falls back to another bend.
        if (da.sqrMagnitude < 0.0001f || db.sqrMagnitude < 0.0001f)
            return false;
        da.Normalize();
        db.Normalize();
        Vector3 na = new Vector3(da.z, 0f, -da.x);
        Vector3 nb = new Vector3(db.z, 0f, -db.x);
        lout = RiderLane(B.path, B.gate, B.outDir);
        Vector3 p0 = a + na * lin;
        Vector3 p1 = b + nb * lout;
        float y0 = a.y, y1 = b.y;
        float cross = da.x * db.z - da.z * db.x;
        float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(da, db), -1f, 1f));
        var line = new List<Vector3>();
        // Gentle turns or parallel headings get a cubic Hermite from p0 to p1, with tangents as
        // long as the gap, sampled every 0.5 m with at least 8 segments and heights interpolated
        // linearly.
        if (angle < 0.34906584f || Mathf.Abs(cross) < 0.001f)   // under 20 degrees
        {
            float dist = Flat(p1 - p0);
            int n = Mathf.Max(8, Mathf.CeilToInt(dist / 0.5f));
            for (int k = 0; k <= n; k++)
            {
                float t = (float)k / n, t2 = t * t, t3 = t2 * t;
                Vector3 q = (2f * t3 - 3f * t2 + 1f) * p0 + (t3 - 2f * t2 + t) * dist * da + (-2f * t3 + 3f * t2) * p1 + (t3 - t2) * dist * db;
                q.y = Mathf.Lerp(y0, y1, t);
                line.Add(q);
            }
            pts = line.ToArray();
            return true;
        }
        Vector3 diff = p1 - p0;
        // ta and tb are the distances from p0 along da and from p1 back along db to the crossing
        // of the two lane lines; both must be at least 1 m.
        float ta = (diff.x * db.z - diff.z * db.x) / cross;
        float tb = (da.x * diff.z - da.z * diff.x) / cross;
        if (ta < 1f || tb < 1f)
            return false;
        Vector3 corner = p0 + da * ta;
        // cross < 0 is a right turn: heading +z and then +x gives cross = -1.
        bool rightTurn = cross < 0f;
        Vector3 inward = rightTurn ? na : -na;
        float sweep = rightTurn ? 1f : -1f;
        float tanHalf = Mathf.Tan(angle * 0.5f);
        // The largest radius tried is CornerGate for right turns and Gate for left turns.
        float maxR = rightTurn ? CornerGate : Gate;
        List<Vector3> found = null;
        // The radius shrinks by 0.5 m down to 2 m. Each candidate is straight, arc, straight, with
        // tangent length r·tan(angle/2): a 90 degree turn at r = 10 needs 10 m on each straight,
        // plus 0.5 m.
        for (float r = maxR; r >= 1.99f; r -= 0.5f)
        {
            float tangent = r * tanHalf;
            if (tangent > ta - 0.5f || tangent > tb - 0.5f)
                continue;
            Vector3 t0 = corner - da * tangent;
            Vector3 t1 = corner + db * tangent;
            Vector3 centre = t0 + inward * r;
            var cand = new List<Vector3>();
            int nIn = Mathf.Max(1, Mathf.CeilToInt(Flat(t0 - p0) / 0.5f));
            for (int k = 0; k < nIn; k++)
                cand.Add(Vector3.Lerp(p0, t0, (float)k / nIn));
            int nArc = Mathf.Max(4, Mathf.CeilToInt(r * angle / 0.5f));
            Vector3 radius = t0 - centre;
            radius.y = 0f;
            // The arc rotates the starting radius by up to the turn angle, clockwise seen from
            // above for right turns, in steps of about 0.5 m.
            for (int k = 0; k < nArc; k++)
                cand.Add(centre + Quaternion.AngleAxis(sweep * angle * Mathf.Rad2Deg * k / nArc, Vector3.up) * radius);
            int nOut = Mathf.Max(1, Mathf.CeilToInt(Flat(p1 - t1) / 0.5f));
            for (int k = 0; k <= nOut; k++)
                cand.Add(Vector3.Lerp(t1, p1, (float)k / nOut));
            // The latest candidate is kept even if it fails the test, so when nothing fits on
            // paved road, the last radius tried is used.
            found = cand;
            bool paved = true;
            for (int k = 0; k < cand.Count && paved; k++)
            {
                Vector3 q = cand[k];
                // Each point, and a probe 0.5 m toward the arc centre (or inward, away from the
                // arc), must be paved.
                Vector3 probe = q + (Vector3.Dot(q - centre, q - centre) < (r + 3f) * (r + 3f) ? (centre - q).normalized * 0.5f : inward * 0.5f);
                if (!course.RidePaved(q.x, q.z) || !course.RidePaved(probe.x, probe.z))
                    paved = false;
            }
            if (paved)
                break;
        }
        if (found == null)
            return false;
        // Heights are spread linearly by arc length between the two gates.
        float[] acc = Acc(found.ToArray());
        float len = acc[acc.Length - 1];
        for (int k = 0; k < found.Count; k++)
        {
            Vector3 q = found[k];
            q.y = Mathf.Lerp(y0, y1, len > 0f ? acc[k] / len : 0f);
            found[k] = q;
        }
        pts = found.ToArray();
        return true;
    }

    /// <summary>City course junction of Pile Allé, Valby and Roskildevej: straight connectors with their own lane offsets.</summary>
    private bool KbhPileBend(Junc jn, Leg A, Leg B)
    {
        // Only a junction with these three exact leg names qualifies, and only for the four
        // Pile–Valby and Roskildevej–Valby transitions; anything else returns false, and Pass uses
        // its other bends.
        Leg pile = default(Leg), valby = default(Leg), rosk = default(Leg);
        int found = 0;
        foreach (Leg lg in jn.legs)
        {
            if (lg.name == "Pile Allé") { pile = lg; found |= 1; }
            else if (lg.name == "Valby") { valby = lg; found |= 2; }
            else if (lg.name == "Roskildevej (Frederiksberg)") { rosk = lg; found |= 4; }
        }
        if (found != 7)
            return false;
        bool pileToValby = A.name == pile.name && B.name == valby.name;
        bool valbyToPile = A.name == valby.name && B.name == pile.name;
        bool roskToValby = A.name == rosk.name && B.name == valby.name;
        bool valbyToRosk = A.name == valby.name && B.name == rosk.name;
        if (!(pileToValby || valbyToPile || roskToValby || valbyToRosk))
            return false;
        Vector3 pPile = OnPath(pile.path, pile.gate);
        Vector3 pValby = OnPath(valby.path, valby.gate);
        // Starting lane in the rider-right sign, or PileLane if unset.
        float lat0 = lateral < -900f ? PileLane : lateral * dir;
        var line = new List<Vector3>();
        var lanes = new List<float>();
        System.Func<float, float> ease = u => Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(u));
        // Pile Allé and Valby: 41 points on a straight line, with the lane eased from lat0 to the
        // end lane.
        if (pileToValby || valbyToPile)
        {
            Vector3 from = pileToValby ? pPile : pValby;
            Vector3 to = pileToValby ? pValby : pPile;
            // Toward Pile Allé the end lane is the main track lane in that leg's direction; toward
            // Valby it is PileLane.
            float lat1 = valbyToPile ? course.RideLateral(pile.gate, pile.outDir, laneOffset) * pile.outDir : PileLane;
            for (int i = 0; i <= 40; i++)
            {
                float x = i / 40f;
                line.Add(Vector3.Lerp(from, to, x));
                lanes.Add(Mathf.Lerp(lat0, lat1, ease(x)));
            }
            // UpdateDetour reads kbhEndLat when the bend ends.
            kbhEndLat = lat1;
        }
        else
        {
            Vector3 pRosk = OnPath(rosk.path, rosk.gate);
            Vector3 dRosk = pRosk - OnPath(rosk.path, rosk.gate + rosk.outDir * 5f);
            Vector3 merge = Vector3.Lerp(pPile, pValby, 0.55f);
            Vector3 along = pValby - pPile;
            along.y = 0f;
            along.Normalize();
            // Bezier from the Roskildevej gate to the merge point, with the control point at the
            // crossing of Roskildevej's heading and the Pile–Valby line when that crossing is
            // close.
            Vector3 ctrl = Vector3.Lerp(pRosk, merge, 0.5f);
            float cross = dRosk.x * along.z - dRosk.z * along.x;
            if (Mathf.Abs(cross) > 0.0001f)
            {
                float t = ((merge.x - pRosk.x) * along.z - (merge.z - pRosk.z) * along.x) / cross;
                Vector3 x = pRosk + dRosk * t;
                if (t > 0f && Flat(x - pRosk) < 40f && Flat(x - merge) < 40f)
                    ctrl = new Vector3(x.x, 0.5f * (pRosk.y + merge.y), x.z);
            }
            var curve = new List<Vector3>();
            for (int i = 0; i <= 30; i++)
                curve.Add(Bez(pRosk, ctrl, merge, i / 30f));
            var straight = new List<Vector3>();
            for (int i = 1; i <= 16; i++)
                straight.Add(Vector3.Lerp(merge, pValby, i / 16f));
            // Inbound, the lane eases to PileKerbLane along the curve, then to PileLane along the
            // straight.
            if (roskToValby)
            {
                for (int i = 0; i < curve.Count; i++)
                {
                    line.Add(curve[i]);
                    lanes.Add(Mathf.Lerp(lat0, PileKerbLane, ease(i / 30f)));
                }
                for (int i = 0; i < straight.Count; i++)
                {
                    line.Add(straight[i]);
                    lanes.Add(Mathf.Lerp(PileKerbLane, PileLane, ease((i + 1) / 16f)));
                }
                kbhEndLat = PileLane;
            }
            else
            {
                // Outbound, the same pieces are walked backwards: the lane eases to PileLane at
                // the merge, then to the Roskildevej lane.
                float lat1 = course.RideLateral(rosk.gate, rosk.outDir, laneOffset) * rosk.outDir;
                for (int i = straight.Count - 1; i >= 0; i--)
                {
                    line.Add(straight[i]);
                    lanes.Add(lat0 + (PileLane - lat0) * ease(1f - (i + 1) / 16f));
                }
                line.Add(merge);
                lanes.Add(PileLane);
                for (int i = 29; i >= 0; i--)
                {
                    line.Add(curve[i]);
                    lanes.Add(Mathf.Lerp(PileLane, lat1, ease(1f - i / 30f)));
                }
                kbhEndLat = lat1;
            }
        }
        int n = line.Count;
        bend = new Vector3[n];
        for (int i = 0; i < n; i++)
        {
            // Each point is moved to the right of its local tangent by its lane, so the bend's
            // points already hold the riding line.
            Vector3 t = line[Mathf.Min(i + 1, n - 1)] - line[Mathf.Max(i - 1, 0)];
            t.y = 0f;
            t.Normalize();
            bend[i] = line[i] + new Vector3(t.z, 0f, -t.x) * lanes[i];
        }
        bendAcc = Acc(bend);
        bendLen = bendAcc[n - 1];
        bendTo = B;
        // Makes UpdateDetour end on kbhEndLat when the target is not the main track.
        kbhStraight = true;
        return true;
    }

    private const float PileKerbLane = 3.8f;  // lane along the kerb on the way in from Roskildevej
    private int camMode;      // index into CamNames, 0 = behind
    private bool shotPending, camPending;   // screenshot requested (K), next camera mode requested (bike button)
    /// <summary>
    /// Camera.main, taken in Start; LateUpdate does nothing while it is null.
    /// </summary>
    private Camera cam;
    /// <summary>
    /// False until the first LateUpdate has snapped the camera into place.
    /// </summary>
    private bool camInitialised;
}
