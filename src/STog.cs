/*
 * Moves a chain of car transforms along one of two polylines, using the front of the train's arc
 * length (head) as its only position value. Prepare or UseTracks fills, for each track, the
 * points, their horizontal cumulative distances and a stopping distance. Update then steps a state
 * machine (0 waiting, 1 arriving, 2 dwelling, 3 departing), and Place turns head into each car's
 * pose through the lookup in At. Every new run flips the track, so runs alternate between the two.
 * Update reads cum[track], so Prepare or UseTracks must have filled the arrays before it runs.
 */
using UnityEngine;

/// <summary>Metrotoget ved Frihedsstationen — kører skiftevis på to spor, holder ved perronen og kører videre.
/// Bruger Time.deltaTime til bevægelsen.</summary>
public class STog : MonoBehaviour
{
    /// <summary>
    /// Ordered front to back; the last car is turned around when placed.
    /// </summary>
    public Transform[] cars;
    public float carLen = 10.4f;
    /// <summary>
    /// vmax is in track units per second and acc in units per second squared, since head grows by
    /// speed times dt; dwell is the number of seconds held at the platform.
    /// </summary>
    public float vmax = 16f, acc = 0.9f, dwell = 20f;
    public float minWait = 80f, maxWait = 200f;

    Vector3[][] pts = new Vector3[2][];
    /// <summary>
    /// cum[b][k] is the distance from point 0 to point k, summed in the horizontal plane only, so
    /// height changes add no length.
    /// </summary>
    float[][] cum = new float[2][];
    /// <summary>
    /// Head distance at which the train stops; pass-through mode sets it to 1e9 so it is never
    /// reached.
    /// </summary>
    float[] stopHead = new float[2];
    int track;                       // spor der kører nu
    int state;                       // 0 venter  1 indkører  2 holder  3 afgår
    float head, speed, timer;

    // ---- Gennemkørsel: to spor leveret udefra, toget holder ikke ----
    public float nearDist = 230f;    // kør kun når kameraet er inden for denne afstand
    bool through;
    Vector3 throughMid;
    float TrainLen => cars.Length * carLen;

    void Awake() { if (!through) Prepare(); }    // ved UseTracks kommer sporene udefra

    /// <summary>Gennemkørsel: to spor leveres udefra; toget kører igennem uden at holde.</summary>
    public void UseTracks(Vector3[][] tracks)
    {
        through = true;
        for (int b = 0; b < 2; b++)
        {
            var pts = tracks[b]; int n = pts.Length;
            var c = new float[n];
            for (int k = 1; k < n; k++) c[k] = c[k - 1] + Vector3.Distance(new Vector3(pts[k].x, 0, pts[k].z), new Vector3(pts[k - 1].x, 0, pts[k - 1].z));
            this.pts[b] = pts; cum[b] = c; stopHead[b] = 1e9f;
        }
        // Midpoint of the first and last points of track 0, used for the camera-distance check.
        throughMid = (tracks[0][0] + tracks[0][tracks[0].Length - 1]) * 0.5f;
        // Starting on track 1 makes the first run flip to track 0; a zero timer lets that run
        // start as soon as the camera is near.
        state = 0; timer = 0f; track = 1;
        foreach (var car in cars) car.gameObject.SetActive(false);
    }

    void Prepare()
    {
        for (int b = 0; b < 2; b++)
        {
            var raw = b == 0 ? FrihedenBane.N : FrihedenBane.S;
            int n = raw.Length / 4;
            var pts = new Vector3[n]; var speeds = new float[n];
            // Each point takes four floats: x, y, z, then a speed value. Track 1 is read backwards
            // so that both tracks run from index 0 upward.
            for (int k = 0; k < n; k++) { int i = b == 0 ? k : n - 1 - k; pts[k] = new Vector3(raw[4 * i], raw[4 * i + 1], raw[4 * i + 2]); speeds[k] = raw[4 * i + 3]; }
            var c = new float[n];
            for (int k = 1; k < n; k++) c[k] = c[k - 1] + Vector3.Distance(new Vector3(pts[k].x, 0, pts[k].z), new Vector3(pts[k - 1].x, 0, pts[k - 1].z));
            this.pts[b] = pts; cum[b] = c;
            // punktet med fart nærmest 80 — toget holder med midten der
            int stop = 0; for (int k = 0; k < n; k++) if (Mathf.Abs(speeds[k] - 80f) < Mathf.Abs(speeds[stop] - 80f)) stop = k;
            // Puts the train's centre at the stop point: 8 cars of 10.4 give a length of 83.2, so
            // head = c[stop] + 41.6.
            stopHead[b] = c[stop] + (cars != null ? TrainLen : 83f) * 0.5f;
        }
    }

    /// <summary>Stil toget holdende ved perronen på spor t.</summary>
    public void PlaceAtStation(int t)
    {
        // Calls Prepare again so the arrays are filled even if this runs before Awake.
        Prepare(); track = t; head = stopHead[t]; speed = 0; state = 2; timer = dwell;
        Place();
    }

    Vector3 At(float s) { return At(pts[track], cum[track], s); }

    /// <summary>Punktet s meter ad polylinjen p med de samlede længder c, klemt til enderne (også bussens).</summary>
    internal static Vector3 At(Vector3[] p, float[] c, float s)
    {
        if (s <= 0) return p[0];
        if (s >= c[c.Length - 1]) return p[p.Length - 1];
        int lo = 0, hi = c.Length - 1;
        // Binary search keeps c[lo] <= s < c[hi]; the Max below avoids dividing by zero when
        // neighbouring points coincide.
        while (hi - lo > 1) { int m = (lo + hi) / 2; if (c[m] <= s) lo = m; else hi = m; }
        return Vector3.Lerp(p[lo], p[hi], (s - c[lo]) / Mathf.Max(0.0001f, c[hi] - c[lo]));
    }

    void Place()
    {
        float total = cum[track][cum[track].Length - 1];
        for (int i = 0; i < cars.Length; i++)
        {
            // The centre of car i lies (i + 0.5) car lengths behind head.
            float h = head - (i + 0.5f) * carLen;             // forreste bil er forrest
            // A car is shown only while its whole length, plus a 0.5 margin, lies on the track, so
            // cars appear and vanish one by one at the ends.
            bool on = h - carLen * 0.5f > 0.5f && h + carLen * 0.5f < total - 0.5f;
            if (cars[i].gameObject.activeSelf != on) cars[i].gameObject.SetActive(on);
            if (!on) continue;
            Vector3 fore = At(h + carLen * 0.5f), aft = At(h - carLen * 0.5f);
            // Zeroing y makes the cars turn only about the vertical axis, never pitching on
            // slopes.
            Vector3 dir = fore - aft; dir.y = 0;
            var rot = Quaternion.LookRotation(dir.normalized, Vector3.up);
            if (i == cars.Length - 1) rot *= Quaternion.Euler(0, 180, 0);      // bagvognen vendes 180°
            cars[i].SetPositionAndRotation(WorldOrigin.ToUnity((fore + aft) * 0.5f), rot);
        }
    }

    void Update()
    {
        if (cars == null || cars.Length == 0) return;
        float dt = Time.deltaTime;
        float total = cum[track][cum[track].Length - 1];
        switch (state)
        {
            case 0:
                timer -= dt; if (timer > 0) return;
                if (through)
                {
                    // kør kun når kameraet er tæt nok på
                    var cam = Camera.main; if (cam == null) return;
                    var d = WorldOrigin.ToData(cam.transform.position);
                    // Compares horizontal distance only.
                    if (new Vector2(d.x - throughMid.x, d.z - throughMid.z).magnitude > nearDist) return;
                    track = 1 - track; head = 0; speed = vmax; state = 3;   // kører direkte igennem
                }
                else { track = 1 - track; head = 0; speed = vmax; state = 1; }
                break;
            case 1: // ind og hold stille
            {
                float remain = stopHead[track] - head;
                // Braking curve v = sqrt(2·acc·remain): with remain 50 and acc 0.9 this gives
                // sqrt(90) ≈ 9.5, capped at vmax.
                float sp = Mathf.Min(vmax, Mathf.Sqrt(2 * acc * Mathf.Max(0, remain)));
                // Speed changes by at most 2·acc per second; the 0.4 floor keeps the train
                // creeping forward rather than stalling short of the stop.
                speed = Mathf.MoveTowards(speed, Mathf.Max(sp, 0.4f), acc * 2 * dt);
                head += speed * dt;
                if (head >= stopHead[track] - 0.05f) { head = stopHead[track]; speed = 0; state = 2; timer = dwell; }
                break;
            }
            case 2: timer -= dt; if (timer <= 0) state = 3; break;
            case 3: // ud og væk
                speed = Mathf.Min(vmax, speed + acc * dt);
                head += speed * dt;
                // The run ends once the tail (head − TrainLen) passes the track end; the cars are
                // then hidden until the random wait runs out.
                if (head - TrainLen > total) { state = 0; timer = through ? Random.Range(45f, 90f) : Random.Range(minWait, maxWait);
                    foreach (var c in cars) c.gameObject.SetActive(false); return; }
                break;
        }
        Place();
    }
}
