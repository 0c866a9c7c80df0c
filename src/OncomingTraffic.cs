/*
 * Spawns, moves and removes cars and cyclists relative to the rider, either along the course or
 * along a fixed RouteTrack. The rider's distance and direction are read through TL, GP, TLat, RS
 * and RD, so both cases share the same logic. A watcher created after scene load adds the
 * component once a land course with a CourseFollower exists; Setup then builds the car meshes and
 * a pool of inactive cyclists. Each Update advances every agent's distance s, works out a lateral
 * offset from lane, overtaking and swerving rules, and places it through Place, which on the
 * course moves negative-direction traffic onto a smoothed branch path. Car-free stretches are
 * looked up in a 20 m grid, and car bodies are voxel meshes reduced to their visible faces.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Modkørende biler og cyklister (og enkelte cyklister i samme retning) langs banen
/// eller langs den faste rute.</summary>
public class OncomingTraffic : MonoBehaviour
{
    /// <summary>
    /// Rebuilt every frame in Update as a short summary of mode, rider position on the route and
    /// agent count; nothing in this class reads it back.
    /// </summary>
    public static string Status = "";
    /// <summary>Strækninger (fra, til i meter langs Veks-armen) hvor der ikke kører biler.</summary>
    static readonly float[] Bilfri = { 18530f, 20800f, 26070f, 1e9f };

    /// <summary>
    /// Metres relative to the rider: SpawnMin and SpawnMax bound where oncoming traffic appears,
    /// and Despawn is how far behind the rider an agent may fall before removal.
    /// </summary>
    const float SpawnMin = 350f, SpawnMax = 550f, Despawn = 120f;
    /// <summary>
    /// Caps are checked only when a spawn timer fires; cars, oncoming cyclists and same-direction
    /// cyclists are counted separately in Update.
    /// </summary>
    const int MaxCars = 3, MaxBikes = 2, MaxSame = 2;
    /// <summary>
    /// Cyclist objects are built once in Setup and reused; a cyclist spawn does nothing when all of
    /// them are active.
    /// </summary>
    const int PoolSize = 5;
    const float VS = 0.05f;   // voxelstørrelse for bilerne
    CourseBuilder course;
    CourseFollower rider;
    RouteTrack tr;    // null: rytterne kører banen (10'eren)
    /// <summary>
    /// trS and trDir cache the rider's route distance and direction, trOn tells whether he is on
    /// the route this frame, and trSet makes the route choice happen only once.
    /// </summary>
    float trS;
    bool trOn, trSet;
    int trDir = 1;
    /// <summary>
    /// Grid cell key to arm points; stays null until the first IngenBiler call builds it.
    /// </summary>
    Dictionary<long, List<Vector2>> bilfri;

    /// <summary>Samler punkterne på Veks-armen inden for Bilfri-strækningerne i et gitter på 20 m.</summary>
    void PrepareBilfri()
    {
        bilfri = new Dictionary<long, List<Vector2>>();
        // If the arm is missing, the dictionary stays empty but non-null, so IngenBiler answers
        // false from then on without trying again.
        if (!course.LandArmPath("Veks", out Vector3[] p, out _) || p == null) return;
        float d = 0f;
        for (int i = 0; i < p.Length; i++)
        {
            // d is the horizontal distance walked along the arm up to point i; height is ignored.
            if (i > 0) d += Vector2.Distance(new Vector2(p[i].x, p[i].z), new Vector2(p[i - 1].x, p[i - 1].z));
            for (int k = 0; k + 1 < Bilfri.Length; k += 2)
                if (d >= Bilfri[k] && d <= Bilfri[k + 1])
                {
                    var xz = new Vector2(p[i].x, p[i].z);
                    // The x cell fills the high 32 bits and the z cell, cast to uint so a negative
                    // value does not sign-extend into them, is XORed into the low 32; IngenBiler
                    // must build its keys the same way.
                    var key = ((long)Mathf.FloorToInt(xz.x / 20f) << 32) ^ (uint)Mathf.FloorToInt(xz.y / 20f);
                    if (!bilfri.TryGetValue(key, out var l)) bilfri[key] = l = new List<Vector2>();
                    l.Add(xz);
                }
        }
    }

    /// <summary>Sandt hvis punktet ligger inden for 12 m af en bilfri strækning.</summary>
    bool IngenBiler(Vector3 pos)
    {
        if (bilfri == null) PrepareBilfri();
        if (bilfri.Count == 0) return false;
        var xz = new Vector2(pos.x, pos.z);
        int ci = Mathf.FloorToInt(xz.x / 20f), ck = Mathf.FloorToInt(xz.y / 20f);
        // The 12 m radius is smaller than the 20 m cell, so every point close enough lies in the
        // 3×3 block of cells around the query point.
        for (int i = -1; i <= 1; i++)
            for (int k = -1; k <= 1; k++)
                if (bilfri.TryGetValue(((long)(ci + i) << 32) ^ (uint)(ck + k), out var l))
                    foreach (var p in l) if ((p - xz).sqrMagnitude < 12f * 12f) return true;
        return false;
    }

    // --- Langs banen ---------------------------------------------------------
    float TL() => tr == null ? course.TotalLength : tr.Length;
    /// <summary>
    /// Like TL above, these helpers choose between the course and the route track based on tr, so
    /// the rest of the class never branches on the mode itself.
    /// </summary>
    Vector3 GP(float s) => tr == null ? course.GetPosition(s) : tr.Pos(s);
    float TLat(float s, int dir, bool car) => tr == null ? course.TrafficLateral(s, dir, car) : tr.Lateral(s, dir, car ? Lane.Bil : Lane.Cykel);
    float RS() => tr == null ? rider.distanceMeters : trS;
    int RD() => tr == null ? rider.Direction : trDir;
    /// <summary>Rytteren er uden for ruten (i omvej)</summary>
    bool OffRoute() => tr == null ? rider.OnDetour : !trOn;

    /// <summary>
    /// One road user: s is its distance along course or route, v its base speed in m/s, dir the
    /// sign s moves in, extra its current sideways pull-out, and lat the smoothed lateral offset,
    /// where -999 means not yet set. bike is null for cars.
    /// </summary>
    class Agent
    {
        public Transform t;
        public float s, v, extra;
        public int dir;
        public bool car;
        public BikeRider bike;
        public float lat = -999f;
    }

    /// <summary>Starter vagten der opretter trafikken når en landbane er indlæst.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Watch()
    {
        // Keeping the watcher across scene loads lets it add traffic to any later scene that has a
        // land course.
        var go = new GameObject("TrafikVagt");
        DontDestroyOnLoad(go);
        go.AddComponent<TrafficWatch>();
    }

    class TrafficWatch : MonoBehaviour
    {
        float next;

        void Update()
        {
            // Polls once per second of unscaled time, so it keeps running while time is scaled
            // down or paused.
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + 1f;
            // The watcher never adds a second component while one already exists.
            if (FindFirstObjectByType<OncomingTraffic>() != null) return;
            var f = FindFirstObjectByType<CourseFollower>();
            if (f == null || f.course == null || !f.course.Land) return;
            var go = new GameObject("ModkoerendeTrafik");
            go.AddComponent<OncomingTraffic>().Setup(f);
        }
    }

    List<Agent> agents = new List<Agent>();
    System.Random rnd = new System.Random(20261120);
    List<Mesh> carMeshes = new List<Mesh>();
    List<BikeRider> pool = new List<BikeRider>();
    Material vmat;

    void Setup(CourseFollower f)
    {
        rider = f;
        course = f.course;
        // Falls back from the lit to the unlit voxel shader, then to a plain white material if
        // neither is found.
        var shader = Shader.Find("Cykel/VoxelLit");
        if (shader == null) shader = Shader.Find("Cykel/VoxelUnlit");
        vmat = shader != null ? new Material(shader) : CourseBuilder.MakeMaterial(Color.white);

        // Bilpark: almindelige lakfarver, med nogle varevogne.
        var paint = new Color[] { new Color(0.85f, 0.85f, 0.86f), new Color(0.12f, 0.12f, 0.13f),
            new Color(0.55f, 0.57f, 0.6f), new Color(0.62f, 0.1f, 0.1f), new Color(0.13f, 0.22f, 0.45f),
            new Color(0.3f, 0.32f, 0.34f), new Color(0.92f, 0.92f, 0.9f), new Color(0.2f, 0.35f, 0.28f) };
        // Each entry indexes Specs. The two type 5 entries land at mesh counts 12 and 13, so the
        // first gets the light colour and the second the grey; every other kind takes paint[count
        // % 8].
        var kinds = new int[] { 0, 1, 2, 3, 4, 0, 1, 2, 3, 0, 1, 2, 5, 5 };
        foreach (var k in kinds)
        {
            var col = k == 5 ? (carMeshes.Count % 2 == 0 ? new Color(0.92f, 0.92f, 0.9f) : new Color(0.62f, 0.64f, 0.66f)) : paint[carMeshes.Count % paint.Length];
            carMeshes.Add(CarMesh(col, k));
        }

        for (int i = 0; i < PoolSize; i++) pool.Add(MakeCyclist());
        // The first spawn attempts wait 15–40 s for cars, 25–65 s for oncoming cyclists and 20–60
        // s for same-direction cyclists.
        nextCar = Time.time + 15f + (float)rnd.NextDouble() * 25f;
        nextBike = Time.time + 25f + (float)rnd.NextDouble() * 40f;
        nextSame = Time.time + 20f + (float)rnd.NextDouble() * 40f;
    }

    float nextCar, nextBike, nextSame;

    /// <summary>Afstand foran rytteren i hans kørselsretning</summary>
    float Ahead(float s)
    {
        float T = TL();
        // Wraps the difference into roughly ±T/2. Example: T 1000, RS 950, RD 1, s 50 gives
        // Repeat(-900 + 500, 1000) = 600, minus 500, so 100 m ahead across the wrap point.
        return Mathf.Repeat((s - RS()) * RD() + T * 0.5f, T) - T * 0.5f;
    }

    void Update()
    {
        if (course == null || rider == null) return;
        float dt = Time.deltaTime;

        // The route is chosen once, when the rider first moves after the start screen; a route
        // track that is just the course is dropped, and the course helpers are used instead.
        if (!trSet && !StartScreen.Showing && rider.SpeedMs > 0.1f)
        {
            trSet = true;
            // Uden ruten kører rytterne banen (CourseBuilder-fallbacken) og trafikken følger dem der.
            if (RouteRiders.Published())
            {
                tr = RouteTrack.For(rider);
                if (tr != null && tr.IsCourse) tr = null;
            }
        }
        if (tr != null)
        {
            // When the rider is off the route, trS and trDir keep their last values and spawning
            // stops.
            trOn = tr.RiderS(out float rs);
            if (trOn) { trS = rs; trDir = tr.RiderDir(rs); }
        }

        // Oncoming traffic moves against the rider's direction; same-direction cyclists use
        // -spawnDir.
        int spawnDir = -RD();                 // modkørende relativt til rytterne
        bool run = rider.SpeedMs > 0.5f && !OffRoute();   // ikke når stille, eller når rytteren er i omvej
        if (run && !rider.Turning)
        {
            int c = 0, bk = 0, sm = 0;
            // Cars are counted whatever their direction; cyclists are split by whether they move
            // in the oncoming direction.
            foreach (var a in agents) if (a.car) c++; else if (a.dir == spawnDir) bk++; else sm++;
            // Timers are re-armed even when the cap blocks the spawn, so a full road waits a whole
            // new interval: 20–55 s for cars, 40–100 s for oncoming and 50–120 s for
            // same-direction cyclists.
            if (Time.time > nextCar) { if (c < MaxCars) Spawn(true, spawnDir); nextCar = Time.time + 20f + (float)rnd.NextDouble() * 35f; }
            if (Time.time > nextBike) { if (bk < MaxBikes) Spawn(false, spawnDir); nextBike = Time.time + 40f + (float)rnd.NextDouble() * 60f; }
            if (Time.time > nextSame) { if (sm < MaxSame && !RouteRiders.Active) Spawn(false, -spawnDir); nextSame = Time.time + 50f + (float)rnd.NextDouble() * 70f; }
        }

        Status = (tr != null ? $"fast rute" + (trOn ? $" s {Mathf.RoundToInt(trS)} retning {trDir}" : " (ikke på ruten)") : "10'eren")
            + $", {agents.Count} trafikanter" + (run ? "" : " (står stille)");

        for (int i = agents.Count - 1; i >= 0; i--)
        {
            var a = agents[i];
            float spd = a.v, lat = TLat(a.s, a.dir, a.car);
            // Same-direction cyclists pull aside as the rider passes them; cars swerve and queue
            // instead.
            if (!a.car && a.dir != spawnDir)
            {
                // Samme retning: trækker ud til siden når rytteren er tæt på
                float ah = Ahead(a.s);
                // prox is 1 when the cyclist is 3 m ahead of the rider and falls to 0 at 12 m
                // behind or 18 m ahead; at 10 m ahead it is 0.53, giving a target of 0.24 m,
                // approached at 0.6 m/s.
                float prox = Mathf.Clamp01(1f - Mathf.Abs(ah - 3f) / 15f);
                a.extra = Mathf.MoveTowards(a.extra, prox * 0.45f, dt * 0.6f);
                lat += a.dir * a.extra;
            }
            else if (a.car)
            {
                float T = TL();
                // How far the rider is ahead of this car in the car's own direction, wrapped like
                // Ahead; -1 while off route keeps riderNear false.
                float rAhead = OffRoute() ? -1f : Mathf.Repeat((RS() - a.s) * a.dir + T * 0.5f, T) - T * 0.5f;
                bool riderNear = rAhead > -5f && rAhead < 160f;
                float closest = 0f;
                foreach (var o in agents)
                {
                    if (o == a || o.dir != a.dir) continue;
                    // Positive gap means o is ahead of this car in its own direction (after a U-turn
                    // that is no longer spawnDir), wrapped like rAhead; agents from 8 m behind to 45 m
                    // ahead are considered.
                    float gap = Mathf.Repeat((o.s - a.s) * a.dir + T * 0.5f, T) - T * 0.5f;
                    if (gap < -8f || gap > 45f) continue;
                    if (o.car)
                    {
                        // A car within 30 m ahead caps this car's speed to that car's, so cars
                        // queue rather than overtake each other.
                        if (gap > 0f && gap < 30f) spd = Mathf.Min(spd, o.v);
                        continue;
                    }
                    // With the rider near and the car not yet pulled out, it queues behind the
                    // cyclist: at gap 20 the cap is o.v + 7.2 m/s, reaching o.v at 8 m or less.
                    if (riderNear && gap > 3f && a.extra < 0.5f) { spd = Mathf.Min(spd, o.v + Mathf.Max(0f, gap - 8f) * 0.6f); continue; }
                    // Swerve weight peaks at 2 m ahead and fades over 30 m; only the strongest
                    // cyclist counts.
                    float clr = Mathf.Clamp01(1f - Mathf.Abs(gap - 2f) / 30f);
                    closest = Mathf.Max(closest, clr);
                    // While passing within 25 m, the car stays at most 3 m/s faster than the
                    // cyclist, but is allowed at least 9 m/s.
                    if (gap > 0f && gap < 25f) spd = Mathf.Min(spd, Mathf.Max(o.v + 3f, 9f));
                }
                // Pull-out reaches up to 1.6 m at 1.2 m/s and is applied against the car's direction.
                a.extra = Mathf.MoveTowards(a.extra, closest * 1.6f, dt * 1.2f);
                lat -= a.dir * a.extra;
            }
            // s wraps to the track length; the lateral offset then eases toward its target with
            // rate 2.5 per second, so at dt 0.1 it covers about 22 % of the remaining gap.
            a.s = Mathf.Repeat(a.s + a.dir * spd * dt, TL());
            // Glider blødt over til den ønskede sideplacering; første gang sættes den direkte.
            a.lat = a.lat < -900f ? lat : Mathf.Lerp(a.lat, lat, 1f - Mathf.Exp(-2.5f * dt));
            Place(a);

            // Biler forsvinder på bilfri strækninger når de er uden for synsvidde;
            // alle fjernes når de er langt bag eller foran rytteren.
            bool skjult = a.car && tr != null && Mathf.Abs(Ahead(a.s)) > 60f && IngenBiler(GP(a.s));
            // Hiding cars on car-free stretches applies only on a route track and only more than
            // 60 m from the rider; every agent is removed beyond 120 m behind or 750 m ahead.
            if (skjult || Ahead(a.s) < -Despawn || Ahead(a.s) > 750f)
            {
                // Cyklister genbruges, biler destrueres.
                if (a.bike != null) a.bike.gameObject.SetActive(false);
                else Destroy(a.t.gameObject);
                // Iterating backwards keeps RemoveAt from skipping the next agent.
                agents.RemoveAt(i);
            }
        }
    }

    void Spawn(bool car, int dir)
    {
        // same means the agent runs with the rider, which picks the nearer 180–400 m spawn band.
        bool same = dir == RD();
        // Modkørende: 350-550 m foran. Samme retning: 180-400 m foran.
        float ahead = same ? 180f + (float)rnd.NextDouble() * 220f : SpawnMin + (float)rnd.NextDouble() * (SpawnMax - SpawnMin);
        float s = Mathf.Repeat(RS() + RD() * ahead, TL());
        // Any agent within 40 m of the chosen distance cancels the spawn; the timer has already
        // been re-armed by the caller.
        foreach (var o in agents) if (Mathf.Abs(Ahead(o.s) - ahead) < 40f) return;   // ikke for tæt på en anden trafikant
        // On a route track, the stretch from the rider to the spawn point is sampled every 15 m,
        // and any car-free sample cancels a car.
        if (car && tr != null)
            for (float d = 0f; d <= ahead; d += 15f)
                if (IngenBiler(GP(Mathf.Repeat(RS() + RD() * d, TL())))) return;   // ikke over en bilfri strækning

        var ag = new Agent { s = s, car = car, dir = dir };
        if (car)
        {
            var go = new GameObject("ModkoerendeBil");
            go.transform.SetParent(transform, false);
            ag.t = go.transform;
            // 55–80 km/h converted to m/s, about 15.3–22.2.
            ag.v = (55f + (float)rnd.NextDouble() * 25f) / 3.6f;
            go.AddComponent<MeshFilter>().sharedMesh = carMeshes[rnd.Next(carMeshes.Count)];
            var mr = go.AddComponent<MeshRenderer>(); mr.sharedMaterial = vmat; mr.shadowCastingMode = ShadowCastingMode.On;
        }
        else
        {
            var opt = new List<BikeRider>();
            foreach (var c in pool) if (c != null && !c.gameObject.activeSelf) opt.Add(c);
            // No free pooled cyclist means no spawn this time.
            if (opt.Count == 0) return;
            var pick = opt[rnd.Next(opt.Count)];
            // Same-direction cyclists ride 17–24 km/h and oncoming ones 22–32 km/h, converted to
            // m/s.
            ag.v = (same ? 17f + (float)rnd.NextDouble() * 7f : 22f + (float)rnd.NextDouble() * 10f) / 3.6f;
            var captured = ag;
            // The closure reads the agent's v each time, so the animation follows this agent while
            // the cyclist object is reused.
            pick.speedSource = () => captured.v;   // live-fart så bevægelsen holder synkront med positionen
            ag.t = pick.transform;
            ag.bike = pick;
            pick.gameObject.SetActive(true);
        }
        agents.Add(ag);
        Place(ag);
    }


    /// <summary>
    /// Builds one pooled cyclist with random clothing and frame colours, left inactive until Spawn
    /// picks it.
    /// </summary>
    BikeRider MakeCyclist()
    {
        var go = new GameObject("TrafikCyklist");
        go.transform.SetParent(transform, false);
        var c = go.AddComponent<BikeRider>();
        // Tilfældig trøje, hjelm, stel, bukser og hår.
        var jerseys = new Color[] { new Color(0.85f, 0.15f, 0.12f), new Color(0.95f, 0.75f, 0.1f), new Color(0.1f, 0.1f, 0.12f),
            new Color(0.95f, 0.45f, 0.1f), new Color(0.55f, 0.2f, 0.6f), new Color(0.9f, 0.9f, 0.92f) };
        c.jerseyColor = jerseys[rnd.Next(jerseys.Length)];
        c.jersey2Color = rnd.NextDouble() < 0.5 ? new Color(0.95f, 0.95f, 0.95f) : new Color(0.12f, 0.12f, 0.14f);
        c.helmetColor = rnd.NextDouble() < 0.5 ? new Color(0.95f, 0.95f, 0.95f) : new Color(0.1f, 0.1f, 0.12f);
        var frames = new Color[] { new Color(0.1f, 0.1f, 0.11f), new Color(0.8f, 0.12f, 0.12f), new Color(0.88f, 0.88f, 0.9f),
            new Color(0.15f, 0.35f, 0.75f), new Color(0.95f, 0.75f, 0.1f), new Color(0.15f, 0.45f, 0.3f),
            new Color(0.55f, 0.56f, 0.6f), new Color(0.95f, 0.45f, 0.65f) };
        var shorts = new Color[] { new Color(0.08f, 0.08f, 0.1f), new Color(0.08f, 0.08f, 0.1f),
            new Color(0.15f, 0.18f, 0.32f), new Color(0.25f, 0.25f, 0.28f) };
        c.frameColor = frames[rnd.Next(frames.Length)];
        c.shortsColor = shorts[rnd.Next(shorts.Length)];
        c.female = rnd.NextDouble() < 0.35;
        c.hairColor = UserStore.HairColors[rnd.Next(UserStore.HairColors.Length)].c;
        // Placeholder speed until Spawn replaces it with the agent's live speed.
        c.speedSource = () => 0f;            // live-fart kobles på ved spawn
        c.Init(null, CourseBuilder.MakeMaterial);
        go.SetActive(false);
        return c;
    }

    // --- Grenen: trafik i negativ retning følger sin egen bane uden om hovedbanen ---------------

    Vector3 GLane(float s, bool car)
    { var p = course.GetPosition(s); var t = course.GetPosition(s + 2f) - course.GetPosition(s - 2f); t.y = 0f;
      // (t.z, 0, -t.x) is the tangent turned a quarter turn to its right, seen from above;
      // TrafficLateral for direction -1 scales it.
      return p + (t.sqrMagnitude > 1e-6f ? new Vector3(t.z, 0f, -t.x).normalized : Vector3.right) * course.TrafficLateral(s, -1, car); }

    /// <summary>
    /// Built once by PrepareGren; gPath[0] stays null if the branch is rejected, which InGren
    /// checks.
    /// </summary>
    Vector3[][] gPath = new Vector3[2][];   // [0]: bil, [1]: cykel
    float[][] gAcc = new float[2][];
    bool gTried;
    /// <summary>
    /// gIn and gOut are course distances bounding where negative-direction traffic leaves and
    /// rejoins the course.
    /// </summary>
    float gIn, gOut;
    void PrepareGren()
    {
        // Set first, so a rejected branch is never tried again.
        gTried = true;
        if (!course.Land || course.Kbh || !course.LandArmPath("Gren", out var pts, out _) || pts.Length < 6) return;
        var g = new List<Vector3>();
        // Only branch points more than 6 m from the course are kept, dropping the part that
        // overlaps the course.
        foreach (var q in pts) { float sq = course.NearestS(q.x, q.z); var off = q - course.GetPosition(sq); off.y = 0f; if (off.magnitude > 6f) g.Add(q); }
        if (g.Count < 4) return;
        float s0 = course.NearestS(g[0].x, g[0].z), s1 = course.NearestS(g[g.Count - 1].x, g[g.Count - 1].z);
        // Ordered so g[0] has the larger course distance, since traffic on the branch runs in
        // negative direction.
        if (s0 < s1) { g.Reverse(); (s0, s1) = (s1, s0); }
        var off0 = g[0] - course.GetPosition(s0); off0.y = 0f;
        var off1 = g[g.Count - 1] - course.GetPosition(s1); off1.y = 0f;
        // The branch is rejected if its start lies at higher z than its end, either end is more
        // than 15 m from the course, or it spans more than 200 m of course.
        if (g[0].z > g[g.Count - 1].z || off0.magnitude > 15f || off1.magnitude > 15f || s0 - s1 > 200f) return;
        // Leaving 22 m before and rejoining 28 m after gives room for lead-in and lead-out along
        // the lane.
        gIn = s0 + 22f; gOut = s1 - 28f;
        for (int t = 0; t < 2; t++)
        {
            bool car = t == 0;
            var pp = new List<Vector3>();
            // Lead-in follows the course lane in 1 m steps from gIn down to 12 m past s0.
            for (float z = gIn; z > s0 + 12f; z--) pp.Add(GLane(z, car));
            for (int i = 0; i < g.Count; i++)
            {
                var tangent = g[Mathf.Min(i + 1, g.Count - 1)] - g[Mathf.Max(i - 1, 0)]; tangent.y = 0f;
                var normal = tangent.sqrMagnitude > 1e-6f ? new Vector3(tangent.z, 0f, -tangent.x).normalized : Vector3.zero;
                // Cars use the branch line itself, while bikes are shifted 1.8 m along the point
                // normal.
                pp.Add(g[i] + normal * (car ? 0f : 1.8f));
            }
            // Lead-out rejoins the lane from 18 m before s1 down to gOut.
            for (float z = s1 - 18f; z >= gOut - 0.01f; z--) pp.Add(GLane(z, car));
            // Resampled at 0.5 m spacing: a 100 m path gives n = 201 points.
            var cu = Acc(pp); float len = cu[cu.Length - 1]; int n = Mathf.Max(2, Mathf.CeilToInt(len / 0.5f) + 1);
            var s = new Vector3[n]; int j = 0;
            for (int i = 0; i < n; i++)
            {
                float want = len * i / (n - 1);
                while (j < pp.Count - 2 && cu[j + 1] < want) j++;
                // A zero-length segment gives fraction 0 instead of dividing by zero.
                float segf = cu[j + 1] > cu[j] ? Mathf.Clamp01((want - cu[j]) / (cu[j + 1] - cu[j])) : 0f;
                s[i] = Vector3.Lerp(pp[j], pp[j + 1], segf);
            }
            var tmp = new Vector3[n];
            // 60 passes of a 0.25/0.5/0.25 average round the joints between lane and branch while
            // keeping both ends fixed.
            for (int it = 0; it < 60; it++)
            {
                tmp[0] = s[0]; tmp[n - 1] = s[n - 1];
                for (int i = 1; i < n - 1; i++) tmp[i] = 0.5f * s[i] + 0.25f * (s[i - 1] + s[i + 1]);
                (s, tmp) = (tmp, s);
            }
            // Arc lengths are recomputed because smoothing shortens the path.
            gPath[t] = s; gAcc[t] = Acc(new List<Vector3>(s));
        }
    }

    /// <summary>
    /// Cumulative horizontal length; a[0] is 0 and the last entry is the total.
    /// </summary>
    static float[] Acc(List<Vector3> p)
    { var a = new float[p.Count]; for (int i = 1; i < p.Count; i++) { var dd = p[i] - p[i - 1]; dd.y = 0; a[i] = a[i - 1] + dd.magnitude; } return a; }

    static Vector3 GPoly(Vector3[] p, float[] acc, float s)
    {
        int n = p.Length;
        // Distances before the start or past the end clamp to the end points.
        if (s <= 0) return p[0];
        if (s >= acc[n - 1]) return p[n - 1];
        int lo = 0, hi = n - 1;
        // Binary search for the segment with acc[lo] <= s < acc[hi], then linear interpolation
        // within it.
        while (hi - lo > 1) { int m = (lo + hi) >> 1; if (acc[m] <= s) lo = m; else hi = m; }
        float ff = acc[hi] > acc[lo] ? (s - acc[lo]) / (acc[hi] - acc[lo]) : 0f;
        return Vector3.Lerp(p[lo], p[hi], ff);
    }

    /// <summary>Placering på grenen for trafik i negativ retning, når den er inden for grenens stykke</summary>
    bool InGren(Agent a, out Vector3 pos, out Vector3 fwd)
    {
        pos = fwd = Vector3.zero;
        if (!gTried) PrepareGren();
        // Only negative-direction agents use the branch, and only if PrepareGren built it.
        if (a.dir >= 0 || gPath[0] == null) return false;
        float s = Mathf.Repeat(a.s, course.TotalLength);
        if (s > gIn || s < gOut) return false;
        int t = a.car ? 0 : 1;
        var p = gPath[t]; var acc = gAcc[t]; float total = acc[acc.Length - 1];
        // Course distance maps linearly onto branch length: gIn 1022, gOut 772, total 300 and s
        // 897 give d 150.
        float d = (gIn - s) / (gIn - gOut) * total;
        pos = GPoly(p, acc, d);
        fwd = GPoly(p, acc, d + 3f) - pos; fwd.y = 0f;
        // Near the branch end the forward probe clamps onto pos, so the heading is taken from 3 m
        // behind instead.
        if (fwd.sqrMagnitude < 1e-4f) fwd = pos - GPoly(p, acc, d - 3f);
        return true;
    }

    void Place(Agent a)
    {
        // Grenen: på 10'eren følger trafik i negativ retning grenens egen bane.
        if (tr == null && InGren(a, out var p0, out var f0))
        { a.t.position = WorldOrigin.ToUnity(p0) + Vector3.up * (a.car ? 0.18f : 0.88f); if (f0.sqrMagnitude > 1e-4f) a.t.rotation = Quaternion.LookRotation(f0); return; }
        var p = GP(a.s);
        var tg = GP(a.s + 2f) - GP(a.s - 2f); tg.y = 0f;
        var normal = tg.sqrMagnitude > 1e-6f ? new Vector3(tg.z, 0f, -tg.x).normalized : Vector3.right;
        // Before the first smoothing step, the target lane offset is used directly.
        float lat = a.lat < -900f ? TLat(a.s, a.dir, a.car) : a.lat;   // -999: endnu ikke sat
        var pos = p + normal * lat;
        // Heading looks 4 m ahead in the agent's direction, so oncoming traffic faces against the
        // rider.
        var fwd = GP(a.s + a.dir * 4f) + normal * lat - pos; fwd.y = 0f;
        // Cars sit 0.18 m and cyclists 0.88 m above the converted road point.
        a.t.position = WorldOrigin.ToUnity(pos) + Vector3.up * (a.car ? 0.18f : 0.88f);
        if (fwd.sqrMagnitude > 1e-4f) a.t.rotation = Quaternion.LookRotation(fwd);
    }

    // --- Bilmodellerne (voxler) ------------------------------------------------

    class CarSpec
    {
        /// <summary>
        /// Read by CarCell as used there: L is the length along z, W the width, wb the axle
        /// spacing, wr the wheel radius; zWb, zWt, zRt and zRb are z positions where the front and
        /// rear glass begin and end, clear is ground clearance, belt the sill-to-window line and
        /// roof the roof height.
        /// </summary>
        public float L, W, clear, belt, roof, wb, wr, zWb, zWt, zRt, zRb;
        public bool van;

        public CarSpec(float L, float W, float clear, float belt, float roof, float wb, float wr, float zWb, float zWt, float zRt, float zRb, bool van = false)
        {
            this.L = L; this.W = W; this.clear = clear; this.belt = belt; this.roof = roof;
            this.wb = wb; this.wr = wr; this.zWb = zWb; this.zWt = zWt; this.zRt = zRt; this.zRb = zRb;
            this.van = van;
        }
    }

    /// <summary>
    /// Five car shapes and one van at index 5, which Setup adds twice.
    /// </summary>
    static readonly CarSpec[] Specs =
    {
        new CarSpec(4.6f, 1.8f, 0.2f, 0.88f, 1.45f, 2.75f, 0.31f, 0.85f, 0.15f, -0.95f, -1.55f, false),
        new CarSpec(4.05f, 1.76f, 0.2f, 0.9f, 1.48f, 2.55f, 0.3f, 0.8f, 0.12f, -1.55f, -1.92f, false),
        new CarSpec(4.7f, 1.8f, 0.2f, 0.9f, 1.48f, 2.8f, 0.31f, 0.9f, 0.18f, -2.05f, -2.25f, false),
        new CarSpec(4.55f, 1.88f, 0.28f, 1.05f, 1.7f, 2.7f, 0.36f, 0.95f, 0.3f, -1.95f, -2.18f, false),
        new CarSpec(3.6f, 1.66f, 0.18f, 0.88f, 1.5f, 2.4f, 0.28f, 0.7f, 0.05f, -1.35f, -1.7f, false),
        new CarSpec(5f, 1.98f, 0.22f, 1.08f, 2.25f, 3.1f, 0.34f, 1.8f, 1.3f, -2.4f, -2.48f, true),
    };

    /// <summary>Materialet i en voxel: 0 luft, 1 lak, 2 rude, 3 sort, 4 forlygte, 5 baglygte,
    /// 6 nummerplade, 7 fælg, 8 dæk, 9 kabine.</summary>
    static int CarCell(CarSpec c, float x, float y, float z)
    {
        // x is across the car, y up from the ground and z along it, with the car centred at z 0.
        float hl = c.L * 0.5f, hw = c.W * 0.5f, ax = Mathf.Abs(x);
        if (z > hl || z < -hl || y < 0f) return 0;

        // Hjulene og hjulkasserne
        foreach (float wz in new float[] { c.wb * 0.5f + (c.van ? 0.25f : 0.05f), -c.wb * 0.5f + (c.van ? 0.25f : 0.05f) })
        {
            float dz = z - wz, dy = y - c.wr, r = Mathf.Sqrt(dz * dz + dy * dy);
            // Inside the wheel radius and the tyre band: the outer 42 % of the radius is tyre, and
            // the inside is rim near the outer face or black further in.
            if (ax > hw - 0.26f && ax < hw - 0.04f && r < c.wr)
            {
                if (r >= c.wr * 0.58f) return 8;
                return ax > hw - 0.1f ? 7 : 3;
            }
            // Empty wheel arch around each wheel, slightly larger than the wheel, up to the belt
            // line.
            if (ax > hw - 0.3f && r < c.wr + 0.06f && y < c.belt) return 0;
        }

        float front = hl - z, back = z + hl, end = Mathf.Min(front, back);
        // Within 0.3 m of either end the sides are pulled in, by 0.165 m at the very end, to round
        // the corners.
        float round = end < 0.3f ? (0.3f - end) * 0.55f : 0f;
        if (ax > hw - round) return 0;
        float bottom = c.clear + (end < 0.25f ? (0.25f - end) * 0.35f : 0f);
        if (y < bottom) return 0;

        float belt = c.belt;
        // Bonnet slopes down up to 0.13 m toward the front and the boot 0.05 m toward the rear;
        // the last 0.1 m drops further.
        if (z > c.zWb) belt = c.belt - 0.13f * Mathf.Clamp01((z - c.zWb) / Mathf.Max(0.1f, hl - c.zWb));
        if (z < c.zRb) belt = c.belt - 0.05f * Mathf.Clamp01((c.zRb - z) / Mathf.Max(0.1f, c.zRb + hl));
        if (end < 0.1f) belt -= (0.1f - end) * 0.8f;

        // Karrosseriet under bæltelinjen
        if (y < belt)
        {
            // Lowest 0.1 m of body is black sill, then front-face plate, lights and grille, rear
            // plate and lights, and a thin side trim line.
            if (y < bottom + 0.1f) return 3;
            if (front < 0.06f)
            {
                if (ax < 0.26f && y < bottom + 0.24f) return 6;
                if (ax > hw - 0.42f && ax < hw - 0.1f && y > belt - 0.2f && y < belt - 0.07f) return 4;
                if (ax < hw - 0.48f && y > bottom + 0.28f && y < belt - 0.06f) return 3;
            }
            if (back < 0.06f)
            {
                if (ax < 0.26f && y > bottom + 0.2f && y < bottom + 0.32f) return 6;
                if (ax > hw - 0.38f && y > belt - 0.24f && y < belt - 0.06f) return 5;
            }
            if (ax > hw - 0.03f && Mathf.Abs(y - (c.belt - 0.3f)) < 0.012f) return 3;
            return 1;
        }

        // Kabinen
        if (z > c.zWb || z < c.zRb) return 0;
        float top;
        // Roof profile: rises from belt at zWb to roof at zWt, flat to zRt, then falls back to
        // belt at zRb.
        if (z > c.zWt) top = Mathf.Lerp(c.roof, c.belt, (z - c.zWt) / Mathf.Max(0.05f, c.zWb - c.zWt));
        else if (z >= c.zRt) top = c.roof;
        else top = Mathf.Lerp(c.roof, c.belt, (c.zRt - z) / Mathf.Max(0.05f, c.zRt - c.zRb));
        if (y > top) return 0;

        float h = (y - c.belt) / Mathf.Max(0.1f, c.roof - c.belt);
        // Cabin sides lean inward with height, 0.16 m at the roof for cars and 0.05 m for the van.
        float side = hw - 0.04f - h * (c.van ? 0.05f : 0.16f);
        if (ax > side) return 0;
        // Interior cells more than 0.06 m inside the shell get the cabin colour; the rest is shell
        // split into paint frame and glass.
        if (ax <= side - 0.06f && y <= top - 0.06f) return 9;
        if (y > top - 0.06f && z <= c.zWt + 0.02f && z >= c.zRt - 0.02f) return 1;
        if (y < c.belt + 0.04f) return 1;
        if (z > c.zWt) return ax > side - 0.09f ? 1 : 2;
        if (z < c.zRt) return ax > side - 0.12f ? 1 : 2;
        if (y > top - 0.1f) return 1;

        // Cars split side glass with a mid pillar; the van has glass only forward of zWt - 0.65.
        float pillar = c.van ? c.zWt - 0.65f : (c.zWt + c.zRt) * 0.5f;
        if (c.van) return z > pillar ? 2 : 1;
        if (Mathf.Abs(z - pillar) < 0.06f) return 1;
        if (z < c.zRt + 0.1f) return 1;
        return 2;
    }

    /// <summary>Bygger en voxelbil af typen (indeks i Specs) med den givne lakfarve.</summary>
    public static Mesh CarMesh(Color body, int type)
    {
        var spec = Specs[type];
        var pal = new Color[] { Color.clear, body, new Color(0.14f, 0.19f, 0.25f), new Color(0.07f, 0.07f, 0.08f),
            new Color(0.96f, 0.95f, 0.86f), new Color(0.75f, 0.08f, 0.06f), new Color(0.95f, 0.95f, 0.95f),
            new Color(0.62f, 0.63f, 0.65f), new Color(0.05f, 0.05f, 0.06f), new Color(0.1f, 0.11f, 0.13f) };
        // The grid adds margin around the body: spec 0 gives roughly 42 × 31 × 94 cells of 0.05 m.
        int nx = Mathf.CeilToInt((spec.W + 0.3f) / VS);
        int ny = Mathf.CeilToInt((spec.roof + 0.1f) / VS);
        int nz = Mathf.CeilToInt((spec.L + 0.1f) / VS);
        var cells = new byte[nx, ny, nz];
        float x0 = -nx * VS * 0.5f, z0 = -nz * VS * 0.5f;

        // Each cell takes the material at its centre.
        for (int ix = 0; ix < nx; ix++)
            for (int iy = 0; iy < ny; iy++)
                for (int iz = 0; iz < nz; iz++)
                    cells[ix, iy, iz] = (byte)CarCell(spec, x0 + (ix + 0.5f) * VS, (iy + 0.5f) * VS, z0 + (iz + 0.5f) * VS);

        // Sidespejlene
        for (int sgn = -1; sgn <= 1; sgn += 2)
            for (float y = spec.belt + 0.04f; y < spec.belt + 0.16f; y += VS)
                for (float z = spec.zWb - 0.22f; z < spec.zWb - 0.08f; z += VS)
                    for (float x = spec.W * 0.5f - 0.02f; x < spec.W * 0.5f + 0.12f; x += VS)
                    {
                        // sgn mirrors the same mirror block onto both sides of the car.
                        int ix = Mathf.FloorToInt((sgn * x - x0) / VS);
                        int iy = Mathf.FloorToInt(y / VS);
                        int iz = Mathf.FloorToInt((z - z0) / VS);
                        if (ix >= 0 && ix < nx && iy < ny && iz >= 0 && iz < nz) cells[ix, iy, iz] = 1;
                    }

        // Kun de synlige flader
        var verts = new List<Vector3>();
        var cols = new List<Color32>();
        var tris = new List<int>();
        for (int ix = 0; ix < nx; ix++)
            for (int iy = 0; iy < ny; iy++)
                for (int iz = 0; iz < nz; iz++)
                {
                    int m = cells[ix, iy, iz];
                    if (m == 0) continue;
                    // A per-cell integer hash varies brightness: paint by 0.97–1.02, other
                    // materials by 0.94–1.04.
                    uint hash = (uint)(ix * 374761393 + iy * 668265263 + iz * 1274126177);
                    hash = (hash ^ hash >> 13) * 1274126177u;
                    hash ^= hash >> 16;
                    float shade = (m == 1 ? 0.97f : 0.94f) + (m == 1 ? 0.05f : 0.1f) * ((hash & 0xFFFFu) / 65536f);
                    var pc = pal[m];
                    var col = new Color32((byte)Mathf.Clamp(pc.r * shade * 255f, 0f, 255f), (byte)Mathf.Clamp(pc.g * shade * 255f, 0f, 255f),
                        (byte)Mathf.Clamp(pc.b * shade * 255f, 0f, 255f), 255);
                    for (int axis = 0; axis < 3; axis++)
                        for (int dir = -1; dir <= 1; dir += 2)
                        {
                            int jx = ix + (axis == 0 ? dir : 0), jy = iy + (axis == 1 ? dir : 0), jz = iz + (axis == 2 ? dir : 0);
                            // A face is emitted only toward an empty or out-of-grid neighbour, so
                            // hidden inner faces are skipped.
                            bool open = jx < 0 || jx >= nx || jy < 0 || jy >= ny || jz < 0 || jz >= nz || cells[jx, jy, jz] == 0;
                            if (!open) continue;
                            // u and w are the two axes spanning the face; its four corners follow
                            // them in order around the square.
                            int u = (axis + 1) % 3, w = (axis + 2) % 3, b0 = verts.Count;
                            for (int corner = 0; corner < 4; corner++)
                            {
                                int du = corner == 1 || corner == 2 ? 1 : 0;
                                int dw = corner >= 2 ? 1 : 0;
                                var q = new float[] { ix, iy, iz };
                                if (dir > 0) q[axis]++;
                                q[u] += du;
                                q[w] += dw;
                                verts.Add(new Vector3(x0 + q[0] * VS, q[1] * VS, z0 + q[2] * VS));
                                cols.Add(col);
                            }
                            // Winding is reversed for negative faces so both face outward.
                            if (dir > 0) tris.AddRange(new[] { b0, b0 + 1, b0 + 2, b0, b0 + 2, b0 + 3 });
                            else tris.AddRange(new[] { b0, b0 + 2, b0 + 1, b0, b0 + 3, b0 + 2 });
                        }
                }

        var mesh = new Mesh { name = "Bil" };
        // Above 65000 vertices the 16-bit index limit could be exceeded, so 32-bit indices are
        // used.
        if (verts.Count > 65000) mesh.indexFormat = IndexFormat.UInt32;
        mesh.SetVertices(verts);
        mesh.SetColors(cols);
        mesh.SetTriangles(tris, 0);
        mesh.RecalculateBounds();
        // Faces share no vertices, so recalculated normals stay flat per face.
        mesh.RecalculateNormals();
        return mesh;
    }

}
