/*
 * Builds a bicycle and rider as vertex-coloured voxel meshes and animates them every frame.
 * BuildLook picks one of three paths: it adds a separate VoxelCyclist avatar, meshes the parts of
 * a gzip-compressed voxel model from Resources (Baked), or builds every part from primitive shapes
 * in a sparse grid (Vox). Each path creates child transforms under one model root, and the wheels,
 * chainring and per-side limb transforms are stored in fields. Update reads speed, and cadence
 * from a BikeLink when one is connected, to turn the wheels and crank, then places each leg and
 * arm with two-bone inverse kinematics. Init must run before anything is built or posed.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using VoxelCycling;

/// <summary>A cyclist and bike built from voxels at runtime, or loaded from a baked voxel
/// model when one is present, or shown as a separate voxel avatar.
/// <see cref="Update"/> spins wheels and crank from speed or cadence and poses legs and
/// arms with two-bone inverse kinematics towards pedals and handlebar.</summary>
public class BikeRider : MonoBehaviour
{
    /// <summary>
    /// Going by Update, the crank's angular rate is the wheel's rate divided by this value, so 2.8
    /// means the wheel turns 2.8 times per crank turn. Example: at 10 m/s with a 0.34 m wheel, the
    /// wheel turns at 29.4 rad/s and the crank at 10.5 rad/s, about 100 rpm.
    /// </summary>
    [Tooltip("Krank-omdrejninger pr. hjul-omdrejning (gearing). Lavere tal = tungere gear.")]
    public float gearRatio = 2.8f;

    /// <summary>
    /// In the runtime build this sets the axle height above the ground (GroundY + wheelRadius) and the
    /// wheel mesh size. It also converts speed into wheel spin for every look. The baked model's
    /// axles sit at fixed offsets whose height matches the default of 0.34.
    /// </summary>
    public float wheelRadius = 0.34f;
    /// <summary>
    /// Supplies SpeedMs when speedSource is null, and its BikeLink component (if any) supplies live
    /// cadence.
    /// </summary>
    public CourseFollower follower;
    public Color jerseyColor = new Color(0.22f, 0.29f, 0.48f);    // matte storm blue (secondary)
    public Color jersey2Color = new Color(0.72f, 0.74f, 0.82f);   // steel shirt: yoke, side pleat, sleeves
    public Color helmetColor = new Color(0.94f, 0.94f, 0.95f);    // near white with a dark visor
    public Color frameColor = new Color(0.40f, 0.54f, 0.22f);     // the bike's green — one colour, every frame
    /// <summary>
    /// Used only when no BikeLink is connected; a connected link's cadence always wins over this
    /// value.
    /// </summary>
    [Tooltip("Over 0: bruges som kadence i stedet for den udregnede.")]
    public float cadenceRpmOverride;
    public Color shortsColor = new Color(0.17f, 0.18f, 0.26f);
    public Color hairColor = new Color(0.30f, 0.20f, 0.12f);
    /// <summary>
    /// The baked model is used only for the default look, and only when Baked.Load succeeds;
    /// otherwise the figure is built from primitives.
    /// </summary>
    [Tooltip("Brug den færdigbyggede rytter (Resources/Rytter/rytter8mm.bytes, 8 mm klodser, lavet i Tools/rytter) hvis den findes.")]
    public bool useBaked = true;
    /// <summary>
    /// When false, baked voxels in the lettering palette entry take the colour of a neighbouring
    /// voxel (see Baked.MeshFor).
    /// </summary>
    public bool showBikeName;
    /// <summary>
    /// Selects baked part variants with the "_k" suffix where the model contains them; it has no
    /// effect on the runtime build or on a combined "stel" part.
    /// </summary>
    public bool female;

    private const float GroundY = -0.7f;    // ground height below the rider's origin
    private const float VS = 0.015f;        // voxel size of the runtime-built model
    /// <summary>
    /// The limb meshes are built to exactly these lengths along +Y, and Joint solves the IK with
    /// the same numbers. Changing a length therefore keeps the mesh and the joint positions in
    /// step.
    /// </summary>
    private const float Thigh = 0.44f;
    private const float Shin = 0.43f;
    private const float UpArm = 0.33f;
    private const float ForeArm = 0.31f;
    private const float BkForeArm = 0.3f;   // forearm length of the baked model

    private System.Func<Color, Material> materialFactory;
    /// <summary>
    /// The single material shared by every MeshRenderer this component creates. It is made once in
    /// Init and reused across rebuilds.
    /// </summary>
    private Material vmat;
    private Transform rearWheel;
    private Transform frontWheel;
    private Transform chainring;
    /// <summary>
    /// Both angles are accumulated each frame and wrapped: wheelDeg into [0, 360) degrees and crank
    /// into [0, 2π) radians.
    /// </summary>
    private float wheelDeg;
    private float crank;
    /// <summary>
    /// Set only after Init's first build. Until then Update does nothing and Rebuild is ignored.
    /// </summary>
    private bool ready;
    /// <summary>
    /// True when the current limbs come from the baked model. Update then uses the Bk* joint
    /// positions and Aim2 instead of Aim.
    /// </summary>
    private bool baked;
    /// <summary>
    /// Looked up from the follower in Init; null when there is no follower or it has no BikeLink.
    /// </summary>
    private BikeLink link;
    /// <summary>
    /// Index 0 is the +X side (sign 1) and index 1 the −X side (sign −1). Both entries are nulled
    /// before each rebuild, so Update skips frames while they are empty.
    /// </summary>
    private readonly Side[] sides = new Side[2];

    /// <summary>
    /// Centre that the pedals circle around in Update, and the lower end of the seat and down tubes
    /// in Build.
    /// </summary>
    private static readonly Vector3 BB = new Vector3(0f, -0.42f, -0.05f);
    private static readonly Vector3 HipC = new Vector3(0f, 0.3f, -0.28f);
    private static readonly Vector3 ShoC = new Vector3(0f, 0.6f, 0.19f);
    /// <summary>
    /// Joint positions for the baked model, given for the +X side. Update mirrors their x by
    /// Side.sign. BkRw and BkFw have the same height as the runtime axles at the default
    /// wheelRadius.
    /// </summary>
    private static readonly Vector3 BkHip = new Vector3(0.085f, 0.28f, -0.28f);
    private static readonly Vector3 BkSho = new Vector3(0.185f, 0.585f, 0.18f);
    private static readonly Vector3 BkGrip = new Vector3(0.19f, 0.135f, 0.585f);
    private static readonly Vector3 BkRw = new Vector3(0f, -0.36f, -0.46f);
    private static readonly Vector3 BkFw = new Vector3(0f, -0.36f, 0.56f);

    // ---- model swap (F8 / M) -------------------------------------------------------------
    public enum Look { Python, ChatGPT, Klods }
    /// <summary>
    /// When set, it overrides follower.SpeedMs as the speed in metres per second, and Update no
    /// longer needs a follower.
    /// </summary>
    public System.Func<float> speedSource;
    public static Look MainLook { get => Look.Python; set { } }
    private Look look = Look.Python;
    private Transform modelRoot;
    private VoxelCyclist gpt;
    private int lookFrame = -1;

    /// <summary>
    /// Stores the look and rebuilds at once. Unlike Rebuild, it does not wait for Init.
    /// </summary>
    public void SetLook(Look l) { look = l; if (follower != null) MainLook = l; BuildLook(); }

    /// <summary>
    /// Throws away the previous model root and all references into it before building the chosen
    /// look, so no stale transform is animated. Exactly one of three outcomes follows: the avatar
    /// component, the baked parts, or the primitive build.
    /// </summary>
    private void BuildLook()
    {
        // Destroy is deferred and is not allowed outside play mode, so edit-mode rebuilds use
        // DestroyImmediate. The primitive build's meshes are this rider's own and go with it.
        if (modelRoot != null && !baked && gpt == null)
            foreach (var m in modelRoot.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh).Distinct())
                if (Application.isPlaying) Destroy(m); else DestroyImmediate(m);
        if (modelRoot != null) { if (Application.isPlaying) Destroy(modelRoot.gameObject); else DestroyImmediate(modelRoot.gameObject); }
        modelRoot = new GameObject("RytterModel").transform;
        modelRoot.SetParent(transform, false);
        // Clearing these makes Update return early until the new build has filled them again.
        rearWheel = frontWheel = chainring = null;
        sides[0] = sides[1] = null;
        gpt = null;
        baked = false;
        // The avatar look hands animation to VoxelCyclist. Only the jersey colour is passed, and
        // Update later feeds it cadence and an animate flag.
        if (look == Look.ChatGPT)
        {
            var go = new GameObject("ChatGPTRytter");
            go.transform.SetParent(modelRoot, false);
            // Puts the avatar's origin on the ground plane and turns it so that it faces this
            // rider's +Z.
            go.transform.localPosition = new Vector3(0, GroundY, 0); // down to the ground
            go.transform.localRotation = Quaternion.Euler(0, -90, 0); // face forward
            gpt = go.AddComponent<VoxelCyclist>();
            gpt.jerseyColour = jerseyColor;
            gpt.Rebuild();
            return;
        }
        // Thanks to short-circuiting, Baked.Load is only attempted for the default look with
        // useBaked on. A failed load falls back to Build.
        baked = look == Look.Python && useBaked && Baked.Load();
        if (baked) { BuildBaked(); return; }
        Build();
    }

    /// <summary>
    /// True on the frame F8 or M goes down; false when no keyboard is present.
    /// </summary>
    static bool LookKey()
    {
        var kb = UnityEngine.InputSystem.Keyboard.current;
        return kb != null && (kb.f8Key.wasPressedThisFrame || kb.mKey.wasPressedThisFrame);
    }

    /// <summary>
    /// Must be called before anything is shown. It stores the follower and its BikeLink, creates
    /// the shared vertex-colour material, applies a saved look for the followed rider and does the
    /// first build.
    /// </summary>
    public void Init(CourseFollower f, System.Func<Color, Material> makeMaterial)
    {
        follower = f;
        link = f != null ? f.GetComponent<BikeLink>() : null;
        materialFactory = makeMaterial;
        // Vertex-coloured voxel shader — same as the world.
        var lit = Shader.Find("Cykel/VoxelLit");
        if (lit == null) lit = Shader.Find("Cykel/VoxelUnlit");
        // When neither voxel shader is found, the caller's factory supplies a plain white material
        // instead.
        vmat = lit != null ? new Material(lit) : makeMaterial(Color.white);
        look = follower != null ? MainLook : Look.Python;
        // Main character: apply the signed-in user's saved model.
        if (follower != null) UserStore.ApplyLook(UserStore.CurrentOrLast(), this);
        BuildLook();
        // Set after the build, so the Update calls at the end of BuildBaked and Build return early
        // here. The first pose therefore happens on the next frame.
        ready = true;
    }

    /// <summary>
    /// Ignored before Init. After it, the build's trailing Update call poses the new limbs at once.
    /// </summary>
    public void Rebuild()
    {
        if (ready) BuildLook();
    }

    /// <summary>
    /// Every part is a direct child of the model root (or of this transform when there is none), so
    /// the rider-local coordinates computed in Update can be written straight to localPosition.
    /// </summary>
    Transform MakePart(string n, Mesh m, Transform parent = null)
    {
        var go = new GameObject(n);
        go.transform.SetParent(parent != null ? parent : (modelRoot != null ? modelRoot : transform), false);
        go.AddComponent<MeshFilter>().sharedMesh = m;
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = vmat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        mr.receiveShadows = true;
        return go.transform;
    }

    // local-offset helpers
    static void Aim(Transform t, Vector3 a, Vector3 b)
    {
        // Limb meshes run along +Y from their origin, so rotating +Y onto a→b puts the part's far
        // end at b. When a and b coincide the previous rotation is kept.
        Vector3 d = b - a;
        t.localPosition = a;
        if (d.sqrMagnitude > 1e-8f) t.localRotation = Quaternion.FromToRotation(Vector3.up, d.normalized);
    }

    /// <summary>Two-bone inverse kinematics: the elbow or knee lies out towards
    /// <paramref name="hint"/> in the plane through both ends. Returns the middle joint;
    /// <paramref name="end"/> is the reachable hand or foot.</summary>
    static Vector3 Joint(Vector3 a, Vector3 b, float l1, float l2, Vector3 hint, out Vector3 end)
    {
        Vector3 ab = b - a;
        float d = ab.magnitude;
        float reach = (l1 + l2) * 0.999f;        // always a gentle bend, never straight
        // Out-of-reach targets are pulled back along the same line. The returned end is then short
        // of b and the limb stays slightly bent.
        if (d > reach) { ab = ab / d * reach; d = reach; }
        if (d < 0.05f) d = 0.05f;
        end = a + ab;
        Vector3 ax = ab / d;
        // Law of cosines: proj is how far along a→b the middle joint lies, and hh is its distance
        // off that line. Example: d = 0.6 with thigh 0.44 and shin 0.43 gives proj = (0.1936 −
        // 0.1849 + 0.36) / 1.2 ≈ 0.307 and hh = √(0.1936 − 0.0944) ≈ 0.315.
        float proj = (l1 * l1 - l2 * l2 + d * d) / (2f * d);
        float hh = Mathf.Sqrt(Mathf.Max(0f, l1 * l1 - proj * proj));
        Vector3 perp = hint - Vector3.Dot(hint, ax) * ax;      // out to that side
        // If the hint lies along the bone, world up is used so that the joint still gets a
        // direction.
        perp = perp.sqrMagnitude < 1e-6f ? Vector3.up : perp.normalized;
        return a + ax * proj + perp * hh;
    }

    /// <summary>Like <see cref="Aim"/>, but also turns the part about its own axis so its
    /// forward faces <paramref name="hint"/>.</summary>
    static void Aim2(Transform t, Vector3 a, Vector3 b, Vector3 hint)
    {
        Vector3 d = b - a;
        t.localPosition = a;
        if (d.sqrMagnitude < 1e-8f) return;
        d.Normalize();
        // The hint is projected off the bone axis, so only its sideways part decides the part's
        // twist.
        Vector3 fwd = hint - Vector3.Dot(hint, d) * d;
        // Fallback for a hint parallel to the bone, so that LookRotation still gets a forward
        // direction that is not along its up.
        if (fwd.sqrMagnitude < 1e-6f) fwd = Vector3.Cross(d, Vector3.right);
        // LookRotation with up = d puts the part's +Y along the bone, as Aim does, and its +Z
        // towards the hint.
        t.localRotation = Quaternion.LookRotation(fwd.normalized, d);
    }

    /// <summary>Builds the figure from the baked voxel parts, recoloured with this rider's colours.</summary>
    private void BuildBaked()
    {
        // Indexed by the slot byte of each palette entry. Slot 0 entries keep their palette
        // colour, so index 0 is a placeholder. Slot 4 (frame colour) is also the fallback for
        // lettering with no neighbour.
        Color[] slots = { Color.white, jerseyColor, jersey2Color, helmetColor, frameColor, shortsColor, hairColor };
        // Falls back to the plain name whenever the "_k" variant is missing, so a model without
        // variants still builds for either setting.
        System.Func<string, string> variant = n => female && Baked.parts.ContainsKey(n + "_k") ? n + "_k" : n;
        bool noName = !showBikeName;
        // A single combined "stel" part replaces separate bike and body parts. Only that combined
        // mesh and the bike part get the lettering treatment.
        if (Baked.parts.ContainsKey("stel"))
        {
            MakePart("RytterOgStel", Baked.MeshFor("stel", slots, noName));
        }
        else
        {
            MakePart("Cykel", Baked.MeshFor("cykel", slots, noName));
            MakePart("Krop", Baked.MeshFor(variant("krop"), slots));
        }
        // One mesh serves both wheels; MeshFor caches it, so the second use adds no meshing cost.
        Mesh wheel = Baked.MeshFor("hjul", slots);
        rearWheel = MakePart("Baghjul", wheel);
        rearWheel.localPosition = BkRw;
        frontWheel = MakePart("Forhjul", wheel);
        frontWheel.localPosition = BkFw;
        chainring = MakePart("Kaedeblad", Baked.MeshFor("kaedeblad", slots));
        // Offset 0.05 in x to the same side as the chain, matching the runtime build's chain line.
        chainring.localPosition = BB + new Vector3(0.05f, 0f, 0f);
        for (int i = 0; i < 2; i++)
        {
            // The +X side uses the "_h" arm parts and the −X side the "_v" ones. Legs, shoes and
            // cranks use one mesh for both sides.
            var side = new Side { sign = i == 0 ? 1f : -1f };
            string suffix = i == 0 ? "_h" : "_v";
            side.thigh = MakePart("Laar", Baked.MeshFor(variant("laar"), slots));
            side.shin = MakePart("Underben", Baked.MeshFor(variant("underben"), slots));
            side.shoe = MakePart("Sko", Baked.MeshFor("sko", slots));
            side.crankArm = MakePart("Krank", Baked.MeshFor("krank", slots));
            side.upper = MakePart("Overarm", Baked.MeshFor(variant("overarm" + suffix), slots));
            side.fore = MakePart("Underarm", Baked.MeshFor(variant("underarm" + suffix), slots));
            sides[i] = side;
        }
        Update();
    }

    /// <summary>Builds bike and rider from voxel primitives: one mesh for frame, torso and
    /// head, separate meshes for wheels, chainring and each limb.</summary>
    private void Build()
    {
        Color frame = frameColor;
        // Multiplying a Color by a float also scales alpha, so alpha is set back to 1.
        Color frameDark = frameColor * 0.86f;
        frameDark.a = 1f;
        Color black = new Color(0.09f, 0.09f, 0.1f);
        Color metal = new Color(0.45f, 0.45f, 0.48f);
        Color jersey = jerseyColor;
        Color jersey2 = jersey2Color;
        Color skin = new Color(0.93f, 0.74f, 0.6f);
        Color helmet = helmetColor;
        Color shorts = shortsColor;
        Color glove = new Color(0.13f, 0.13f, 0.16f);
        Color white = new Color(0.95f, 0.95f, 0.95f);
        // Both axles sit wheelRadius above the ground line GroundY, so the tyres touch the ground for
        // any radius.
        float axleY = GroundY + wheelRadius;
        Vector3 rearAxle = new Vector3(0f, axleY, -0.46f);
        Vector3 frontAxle = new Vector3(0f, axleY, 0.56f);
        Vector3 seatTop = new Vector3(0f, 0.14f, -0.22f);
        Vector3 headTop = new Vector3(0f, 0.1f, 0.4f);
        Vector3 headBottom = new Vector3(0f, -0.03f, 0.43f);

        // frame
        var body = new Vox();
        // Seat tube, top tube, a thicker tapered down tube and the head tube, all meeting at BB
        // and the two head points.
        body.Capsule(BB, seatTop, 0.018f, frame);
        body.Capsule(seatTop, headTop, 0.017f, frame);
        body.Capsule(BB, headBottom, 0.024f, 0.022f, frameDark, frameDark);
        body.Capsule(headBottom, headTop, 0.021f, frame);
        // Runs for side = −1 and 1 to add the mirrored chainstays, seatstays and fork blades, each
        // ending 0.04 off-centre at the axles.
        for (int side = -1; side <= 1; side += 2)
        {
            body.Capsule(new Vector3(side * 0.03f, BB.y, BB.z), new Vector3(side * 0.04f, rearAxle.y, rearAxle.z), 0.011f, frameDark);
            body.Capsule(new Vector3(0f, seatTop.y - 0.03f, seatTop.z - 0.01f), new Vector3(side * 0.04f, rearAxle.y, rearAxle.z), 0.009f, frameDark);
            body.Capsule(new Vector3(side * 0.012f, headBottom.y, headBottom.z), new Vector3(side * 0.04f, frontAxle.y, frontAxle.z + 0.01f), 0.014f, 0.01f, black, black);
        }

        // seat post, saddle, stem and bar
        body.Capsule(seatTop, new Vector3(0f, 0.25f, -0.255f), 0.013f, black);
        body.Box(new Vector3(0f, 0.265f, -0.22f), new Vector3(0.035f, 0.016f, 0.13f), black);
        body.Ellipsoid(new Vector3(0f, 0.27f, -0.31f), new Vector3(0.065f, 0.022f, 0.06f), black);
        // Stem from the head tube to the bar centre, then a straight bar spanning x = ±0.2. The
        // loop below bends a drop down from each bar end.
        body.Capsule(headTop + new Vector3(0f, 0.02f, 0f), new Vector3(0f, 0.075f, 0.52f), 0.016f, black);
        body.Capsule(new Vector3(-0.2f, 0.075f, 0.52f), new Vector3(0.2f, 0.075f, 0.52f), 0.013f, black);
        for (int side = -1; side <= 1; side += 2)
        {
            float x = side * 0.2f;
            Vector3 d0 = new Vector3(x, 0.075f, 0.52f);
            Vector3 d1 = new Vector3(x, 0.085f, 0.6f);
            Vector3 d2 = new Vector3(x, -0.02f, 0.625f);
            Vector3 d3 = new Vector3(x, -0.07f, 0.54f);
            body.Capsule(d0, d1, 0.013f, black);
            body.Capsule(d1, d2, 0.013f, black);
            body.Capsule(d2, d3, 0.013f, black);
            body.Box(new Vector3(x, 0.105f, 0.585f), new Vector3(0.019f, 0.03f, 0.038f), black);
            body.Capsule(new Vector3(x, 0.08f, 0.615f), new Vector3(x, -0.01f, 0.635f), 0.008f, metal);
        }

        // bottle, cassette, derailleur and chain
        Vector3 bottleOff = new Vector3(0f, 0.05f, -0.04f);
        // Bottle on the down tube between 30% and 62% of its length, with a cap up to 70%, lifted
        // by bottleOff.
        body.Capsule(Vector3.Lerp(BB, headBottom, 0.3f) + bottleOff, Vector3.Lerp(BB, headBottom, 0.62f) + bottleOff, 0.034f, white);
        body.Capsule(Vector3.Lerp(BB, headBottom, 0.62f) + bottleOff, Vector3.Lerp(BB, headBottom, 0.7f) + bottleOff, 0.018f, new Color(0.15f, 0.4f, 0.9f));
        // Cassette, derailleur and the upper and lower chain runs all sit at x ≈ 0.05, on the same
        // side as the chainring.
        body.Ellipsoid(new Vector3(0.05f, rearAxle.y, rearAxle.z), new Vector3(0.012f, 0.055f, 0.055f), metal);
        body.Box(new Vector3(0.055f, rearAxle.y - 0.07f, rearAxle.z + 0.01f), new Vector3(0.008f, 0.04f, 0.015f), metal);
        body.Capsule(new Vector3(0.05f, BB.y + 0.09f, BB.z), new Vector3(0.05f, rearAxle.y + 0.05f, rearAxle.z), 0.005f, black);
        body.Capsule(new Vector3(0.05f, BB.y - 0.09f, BB.z), new Vector3(0.05f, rearAxle.y - 0.05f, rearAxle.z), 0.005f, black);

        // hips and torso
        body.Ellipsoid(new Vector3(0f, 0.3f, -0.3f), new Vector3(0.15f, 0.095f, 0.13f), shorts);
        // The back runs from just above the hip centre to just below and behind the shoulder
        // centre. Its other measurements are derived from these two points.
        Vector3 hip0 = HipC + new Vector3(0f, 0.01f, 0.02f);
        Vector3 sho0 = ShoC + new Vector3(0f, -0.06f, -0.02f);
        Vector3 along = (sho0 - hip0).normalized;
        // upN is perpendicular to the back axis and to X. It is flipped so its y is positive,
        // making it the normal of the back's upper surface. With the values here, along ≈ (0,
        // 0.47, 0.88) and upN ≈ (0, 0.88, −0.47).
        Vector3 upN = Vector3.Cross(along, Vector3.right).normalized;
        if (upN.y < 0f) upN = -upN;
        float backLen = Vector3.Distance(hip0, sho0);
        // Thirteen overlapping oriented ellipsoids, each backLen/9 long and spaced backLen/12
        // apart, form a smooth torso. The sine term arches the middle up by at most 0.025.
        for (int i = 0; i <= 12; i++)
        {
            float t = i / 12f;
            Vector3 centre = Vector3.Lerp(hip0, sho0, t) + upN * (0.025f * Mathf.Sin(t * Mathf.PI));
            float rx = Mathf.Lerp(0.14f, 0.17f, t);
            float rn = Mathf.Lerp(0.1f, 0.115f, Mathf.Sin(t * Mathf.PI * 0.85f));
            // Only the first two slices (t = 0 and 1/12) are in the shorts colour, which forms the
            // waistband.
            Color col = t < 0.12f ? shorts : jersey;
            body.EllipsoidO(centre, Vector3.right, along, upN, rx, backLen / 9f, rn, col, 0.03f);
        }
        // slanted band in the second jersey colour
        for (int i = 0; i <= 12; i++)
        {
            float t = i / 12f;
            // Skips the same waistband slices. The remaining slices repeat the torso shapes
            // slightly enlarged so Paint reaches their surface voxels.
            if (t < 0.12f) continue;
            Vector3 centre = Vector3.Lerp(hip0, sho0, t) + upN * (0.025f * Mathf.Sin(t * Mathf.PI));
            float rx = Mathf.Lerp(0.14f, 0.17f, t);
            float rn = Mathf.Lerp(0.1f, 0.115f, Mathf.Sin(t * Mathf.PI * 0.85f));
            body.Paint(centre, Vector3.right, along, upN, rx + 0.004f, backLen / 9f + 0.004f, rn + 0.004f, q =>
            {
                // s is the fraction along the back minus a tilt term, so the band slants across
                // the torso. Example: a voxel 40% along on the slice centre gives s = 0.4 and is
                // painted, while one 0.11 further along upN gives s = 0.22 and is not.
                float s = Vector3.Dot(q - hip0, along) / backLen - 0.18f * Vector3.Dot(q - centre, upN) / 0.11f;
                return s > 0.3f && s < 0.47f;
            }, jersey2, 0.03f);
        }
        // back pockets
        for (int i = 0; i < 3; i++)
        {
            // Three boxes 0.075 apart in x, 27% of the way up the back and 0.11 out along upN, in
            // a darker jersey tone.
            Vector3 pocket = Vector3.Lerp(hip0, sho0, 0.27f) + upN * 0.11f + new Vector3(-0.075f + i * 0.075f, 0f, 0f);
            body.Box(pocket, new Vector3(0.03f, 0.02f, 0.035f), Color.Lerp(jersey, Color.black, 0.25f));
        }
        // The shoulder bar is drawn after the torso and overwrites its voxels there. The next
        // lines add a thin light line down the front, a collar and the neck.
        body.Capsule(new Vector3(-0.175f, ShoC.y - 0.01f, ShoC.z - 0.01f), new Vector3(0.175f, ShoC.y - 0.01f, ShoC.z - 0.01f), 0.065f, jersey);
        body.Capsule(ShoC + new Vector3(0f, -0.045f, 0.075f), Vector3.Lerp(hip0, sho0, 0.45f) - upN * 0.105f, 0.005f, new Color(0.8f, 0.8f, 0.84f));
        body.Capsule(ShoC + new Vector3(-0.05f, 0f, 0.05f), ShoC + new Vector3(0.05f, 0f, 0.05f), 0.03f, jersey);
        body.Capsule(ShoC + new Vector3(0f, 0f, 0.04f), ShoC + new Vector3(0f, 0.06f, 0.13f), 0.045f, skin);

        // head, hair, helmet and glasses
        Vector3 head = ShoC + new Vector3(0f, 0.105f, 0.2f);
        body.Ellipsoid(head, new Vector3(0.078f, 0.095f, 0.095f), skin);
        body.Box(head + new Vector3(0f, -0.015f, 0.095f), new Vector3(0.012f, 0.018f, 0.012f), skin);
        body.Box(head + new Vector3(0f, -0.055f, 0.088f), new Vector3(0.022f, 0.005f, 0.005f), new Color(0.6f, 0.36f, 0.32f));
        body.Ellipsoid(head + new Vector3(0f, -0.07f, 0.045f), new Vector3(0.06f, 0.035f, 0.05f), skin);
        body.Ellipsoid(head + new Vector3(-0.078f, -0.01f, -0.005f), new Vector3(0.012f, 0.025f, 0.018f), skin);
        body.Ellipsoid(head + new Vector3(0.078f, -0.01f, -0.005f), new Vector3(0.012f, 0.025f, 0.018f), skin);
        // Later shapes overwrite earlier cells, so this hair ellipsoid replaces the back of the
        // head, and the helmet drawn after it covers most of the hair.
        body.Ellipsoid(head + new Vector3(0f, 0.005f, -0.045f), new Vector3(0.083f, 0.08f, 0.065f), hairColor);
        body.Box(head + new Vector3(-0.07f, 0.005f, 0.035f), new Vector3(0.012f, 0.03f, 0.02f), hairColor);
        body.Box(head + new Vector3(0.07f, 0.005f, 0.035f), new Vector3(0.012f, 0.03f, 0.02f), hairColor);
        body.Ellipsoid(head + new Vector3(0f, 0.04f, -0.025f), new Vector3(0.102f, 0.075f, 0.14f), helmet);
        body.Ellipsoid(head + new Vector3(0f, 0.03f, -0.13f), new Vector3(0.07f, 0.05f, 0.06f), helmet);
        Vector3 helmetC = head + new Vector3(0f, 0.04f, -0.025f);
        // Recolours helmet voxels dark in a grid of rectangles on the top half. Along x, 45% of
        // each 0.03 period is dark; along z, 62% of each 0.065 period. Only voxels where both hold
        // are painted.
        body.Paint(helmetC, Vector3.right, Vector3.forward, Vector3.up, 0.11f, 0.15f, 0.085f, q =>
            q.y > helmetC.y + 0.035f && Mathf.Abs(q.x - helmetC.x) < 0.085f
            && Mathf.Repeat((q.x - helmetC.x) / 0.03f + 0.5f, 1f) > 0.55f
            && Mathf.Repeat((q.z - helmetC.z) / 0.065f, 1f) < 0.62f,
            new Color(0.1f, 0.1f, 0.12f), 0.02f);
        body.Capsule(head + new Vector3(-0.08f, -0.03f, -0.02f), head + new Vector3(-0.07f, -0.1f, 0.05f), 0.006f, black);
        body.Capsule(head + new Vector3(0.08f, -0.03f, -0.02f), head + new Vector3(0.07f, -0.1f, 0.05f), 0.006f, black);
        body.Box(head + new Vector3(0f, 0.012f, 0.09f), new Vector3(0.082f, 0.02f, 0.012f), black);
        Color lens = new Color(0.3f, 0.24f, 0.42f);
        body.Box(head + new Vector3(-0.035f, 0.01f, 0.1f), new Vector3(0.032f, 0.018f, 0.004f), lens);
        body.Box(head + new Vector3(0.035f, 0.01f, 0.1f), new Vector3(0.032f, 0.018f, 0.004f), lens);
        body.Box(head + new Vector3(-0.08f, 0.015f, 0.04f), new Vector3(0.004f, 0.006f, 0.05f), black);
        body.Box(head + new Vector3(0.08f, 0.015f, 0.04f), new Vector3(0.004f, 0.006f, 0.05f), black);
        // Frame, torso and head all end up in one static mesh; only wheels, chainring and limbs
        // move separately.
        MakePart("Krop", body.Build("KropOgStel"));

        // wheels and chainring
        var wheelVox = new Vox();
        // Both runtime wheels share this one mesh; each transform is moved to its axle and spun
        // about X in Update.
        wheelVox.Wheel(wheelRadius, false);
        Mesh wheelMesh = wheelVox.Build("Hjul");
        rearWheel = MakePart("Baghjul", wheelMesh);
        rearWheel.localPosition = rearAxle;
        frontWheel = MakePart("Forhjul", wheelMesh);
        frontWheel.localPosition = frontAxle;
        var ringVox = new Vox();
        // The disc is built around the origin and placed at the crank centre, so rotating about X
        // in Update spins it about its own middle.
        ringVox.Disc(Vector3.zero, 0.1f, black);
        chainring = MakePart("Kaedeblad", ringVox.Build("Kaedeblad"));
        chainring.localPosition = BB + new Vector3(0.05f, 0f, 0f);

        // limbs, each along +Y from its own origin
        var thighVox = new Vox();
        // The split fraction chooses where colour changes along the limb. For example 0.78 means
        // shorts for the first 78% of the thigh's length and skin beyond.
        thighVox.Capsule(Vector3.zero, new Vector3(0f, Thigh, 0f), 0.082f, 0.055f, shorts, skin, 0.78f, 0.03f);
        thighVox.Ellipsoid(new Vector3(0f, Thigh * 0.45f, 0f), new Vector3(0.07f, 0.14f, 0.07f), shorts, 0.03f);
        thighVox.Capsule(new Vector3(0f, Thigh * 0.72f, 0f), new Vector3(0f, Thigh * 0.76f, 0f), 0.066f, shorts * 0.8f);
        thighVox.Ellipsoid(new Vector3(0f, Thigh * 0.92f, 0f), new Vector3(0.05f, 0.045f, 0.055f), skin, 0.03f);
        var shinVox = new Vox();
        // Shin colour changes to white at 68% of the length.
        shinVox.Capsule(Vector3.zero, new Vector3(0f, Shin, 0f), 0.052f, 0.034f, skin, white, 0.68f, 0.03f);
        shinVox.Ellipsoid(new Vector3(0f, Shin * 0.3f, 0f), new Vector3(0.05f, 0.1f, 0.055f), skin, 0.03f);
        var upperVox = new Vox();
        upperVox.Capsule(Vector3.zero, new Vector3(0f, UpArm, 0f), 0.052f, 0.04f, jersey, skin, 0.42f, 0.03f);
        upperVox.Capsule(new Vector3(0f, UpArm * 0.36f, 0f), new Vector3(0f, UpArm * 0.42f, 0f), 0.05f, white);
        upperVox.Ellipsoid(new Vector3(0f, UpArm * 0.75f, 0f), new Vector3(0.042f, 0.07f, 0.042f), skin, 0.03f);
        var foreVox = new Vox();
        foreVox.Capsule(Vector3.zero, new Vector3(0f, ForeArm, 0f), 0.04f, 0.028f, skin, glove, 0.84f, 0.03f);
        foreVox.Ellipsoid(new Vector3(0f, ForeArm * 0.25f, 0f), new Vector3(0.042f, 0.08f, 0.042f), skin, 0.03f);
        foreVox.Ellipsoid(new Vector3(0f, ForeArm, 0f), new Vector3(0.036f, 0.05f, 0.03f), glove);
        foreVox.Ellipsoid(new Vector3(0f, 0.35f, 0f), new Vector3(0.03f, 0.02f, 0.026f), skin);
        var crankVox = new Vox();
        // The crank mesh is 0.17 long, the same as the pedal radius used in Update.
        crankVox.Capsule(Vector3.zero, new Vector3(0f, 0.17f, 0f), 0.012f, black);
        var shoeVox = new Vox();
        shoeVox.Box(Vector3.zero, new Vector3(0.045f, 0.015f, 0.135f), black);
        shoeVox.Box(new Vector3(0f, 0.04f, -0.02f), new Vector3(0.042f, 0.03f, 0.1f), white);
        shoeVox.Ellipsoid(new Vector3(0f, 0.035f, 0.09f), new Vector3(0.04f, 0.03f, 0.06f), white);
        shoeVox.Ellipsoid(new Vector3(0f, 0.075f, -0.035f), new Vector3(0.018f, 0.01f, 0.018f), black);
        shoeVox.Ellipsoid(new Vector3(0f, 0.062f, 0.04f), new Vector3(0.016f, 0.009f, 0.016f), black);
        shoeVox.Box(new Vector3(0f, -0.008f, 0.03f), new Vector3(0.03f, 0.006f, 0.04f), metal);
        // Each limb mesh is created once and shared by both sides; the sides differ only in how
        // Update places them.
        Mesh thighMesh = thighVox.Build("Laar");
        Mesh shinMesh = shinVox.Build("Underben");
        Mesh upperMesh = upperVox.Build("Overarm");
        Mesh foreMesh = foreVox.Build("Underarm");
        Mesh crankMesh = crankVox.Build("Krank");
        Mesh shoeMesh = shoeVox.Build("Sko");
        for (int i = 0; i < 2; i++)
        {
            // Same layout as the baked sides: index 0 at +X with sign 1, index 1 mirrored.
            var part = new Side { sign = i == 0 ? 1f : -1f };
            part.thigh = MakePart("Laar", thighMesh);
            part.shin = MakePart("Underben", shinMesh);
            part.shoe = MakePart("Sko", shoeMesh);
            part.crankArm = MakePart("Krank", crankMesh);
            part.upper = MakePart("Overarm", upperMesh);
            part.fore = MakePart("Underarm", foreMesh);
            sides[i] = part;
        }
        Update();
    }

    /// <summary>
    /// Each frame: wheel spin from speed, crank angle from cadence or speed, then per side the
    /// crank arm, shoe, leg IK to the pedal and arm IK to a fixed grip. Everything is written as
    /// local transforms of the model parts.
    /// </summary>
    private void Update()
    {
        // F8 or M swaps the followed rider's model: Python, ChatGPT, Klods. lookFrame keeps it to one swap per
        // press, also when the build's own Update call comes in the same frame.
        if (ready && follower != null && lookFrame != Time.frameCount && LookKey()) { lookFrame = Time.frameCount; SetLook((Look)(((int)look + 1) % 3)); }
        // With the avatar look only the cadence and animate flag are computed; wheels and limbs
        // belong to VoxelCyclist.
        if (ready && gpt != null)
        {
            float gptSpeed = speedSource != null ? speedSource() : follower != null ? follower.SpeedMs : 0f;
            // Cadence priority: connected BikeLink, then the positive override, then speed divided
            // by wheelRadius·gearRatio converted from rad/s to rpm. Example: 10 m/s gives 10 /
            // 0.952 / 2π × 60 ≈ 100 rpm.
            float rpm = link != null && link.Connected ? link.cadenceRpm
                : cadenceRpmOverride > 0f ? cadenceRpmOverride
                : gptSpeed / (wheelRadius * gearRatio) / (Mathf.PI * 2f) * 60f;
            // Clamped to 0–150 rpm before being handed to the avatar.
            gpt.cadence = Mathf.Clamp(rpm, 0f, 150f);
            // Below 0.3 m/s the avatar is told not to animate.
            gpt.animate = gptSpeed > 0.3f;
            return;
        }
        // Returns until a build has completed. The −X side's thigh is the last limb created, so
        // its presence shows that every part exists.
        if (!ready || (follower == null && speedSource == null) || rearWheel == null || sides[1] == null || sides[1].thigh == null)
            return;

        float speed = speedSource != null ? speedSource() : follower.SpeedMs;
        float dt = Time.deltaTime;
        // speed / wheelRadius is the rolling rate in rad/s, converted to degrees and wrapped so
        // the value never grows without bound.
        wheelDeg = Mathf.Repeat(wheelDeg + speed / wheelRadius * Mathf.Rad2Deg * dt, 360f);
        rearWheel.localRotation = Quaternion.Euler(wheelDeg, 0f, 0f);
        frontWheel.localRotation = Quaternion.Euler(wheelDeg, 0f, 0f);

        float crankRate;
        // Same priority as the avatar branch, in rad/s. Example: 90 rpm gives 90 / 60 × 2π ≈ 9.42
        // rad/s.
        if (link != null && link.Connected) crankRate = link.cadenceRpm / 60f * Mathf.PI * 2f;
        else if (cadenceRpmOverride > 0f) crankRate = cadenceRpmOverride / 60f * Mathf.PI * 2f;
        else crankRate = speed / (wheelRadius * gearRatio);
        crank = Mathf.Repeat(crank + crankRate * dt, Mathf.PI * 2f);
        chainring.localRotation = Quaternion.Euler(crank * Mathf.Rad2Deg, 0f, 0f);

        for (int i = 0; i < 2; i++)
        {
            Side side = sides[i];
            // The −X pedal is half a turn behind, so the pedals are always opposite.
            float angle = crank + (i == 0 ? 0f : Mathf.PI);
            // At angle 0 the pedal is 0.17 below the crank centre, at π/2 0.17 behind it and at π
            // 0.17 above. Pedals sit 0.12 out to each side.
            Vector3 pedal = BB + new Vector3(side.sign * 0.12f, -0.17f * Mathf.Cos(angle), -0.17f * Mathf.Sin(angle));
            Vector3 spindle = BB + new Vector3(side.sign * 0.06f, 0f, 0f);
            // The arm runs from 0.06 out to 0.04 short of the pedal's x, so it ends at x = ±0.08
            // and is about 0.171 long, matching the 0.17 crank mesh.
            Aim(side.crankArm, spindle, pedal - new Vector3(side.sign * 0.04f, 0f, 0f));
            side.shoe.localPosition = pedal + new Vector3(0f, -0.01f, 0.03f);
            // Toe pitch swings between −2° and 18° over each revolution.
            side.shoe.localRotation = Quaternion.Euler(8f + 10f * Mathf.Sin(angle), 0f, 0f);
            if (baked)
            {
                side.crankArm.localPosition = spindle;
                // Aim2 keeps the baked parts' front facing a fixed way; Aim alone would leave
                // their twist about the bone to FromToRotation.
                Aim2(side.crankArm, spindle, pedal - new Vector3(side.sign * 0.04f, 0f, 0f), Vector3.forward);
                Vector3 hip = new Vector3(side.sign * BkHip.x, BkHip.y, BkHip.z);
                // The target sits 0.07 above and 0.02 ahead of the pedal. The shin ends at the
                // reachable ankle, while the shoe always stays on the pedal.
                Vector3 foot = pedal + new Vector3(0f, 0.07f, 0.02f);
                // The hint points forward and up so knees bend forward, slightly out to their own
                // side.
                Vector3 knee = Joint(hip, foot, Thigh, Shin, new Vector3(side.sign * 0.08f, 0.35f, 1f), out Vector3 ankle);
                Aim2(side.thigh, hip, knee, new Vector3(0f, 1f, 0.3f));
                Aim2(side.shin, knee, ankle, Vector3.forward);
                Vector3 shoulder = new Vector3(side.sign * BkSho.x, BkSho.y, BkSho.z);
                Vector3 grip = new Vector3(side.sign * BkGrip.x, BkGrip.y, BkGrip.z);
                // The grip is fixed, so the arms only move if a joint position changes. The hint
                // bends elbows outward, down and back.
                Vector3 elbow = Joint(shoulder, grip, UpArm, BkForeArm, new Vector3(side.sign * 0.7f, -0.5f, -0.3f), out Vector3 hand);
                Aim2(side.upper, shoulder, elbow, new Vector3(-side.sign * 0.7f, 0.6f, 0f));
                Aim2(side.fore, elbow, hand, new Vector3(side.sign * 0.4f, 1f, 0f));
            }
            else
            {
                // Runtime joints are derived from the shared hip and shoulder centres and mirrored
                // by sign. The IK and hints match the baked branch.
                Vector3 hip = new Vector3(side.sign * 0.085f, HipC.y - 0.01f, HipC.z);
                Vector3 foot = pedal + new Vector3(0f, 0.07f, 0.02f);
                Vector3 knee = Joint(hip, foot, Thigh, Shin, new Vector3(side.sign * 0.08f, 0.35f, 1f), out Vector3 ankle);
                // Runtime limb meshes are round, so plain Aim is enough and their twist does not
                // matter.
                Aim(side.thigh, hip, knee);
                Aim(side.shin, knee, ankle);
                Vector3 shoulder = new Vector3(side.sign * 0.18f, ShoC.y - 0.01f, ShoC.z);
                Vector3 grip = new Vector3(side.sign * 0.19f, 0.135f, 0.585f);
                Vector3 elbow = Joint(shoulder, grip, UpArm, ForeArm, new Vector3(side.sign * 0.7f, -0.5f, -0.3f), out Vector3 hand);
                Aim(side.upper, shoulder, elbow);
                Aim(side.fore, elbow, hand);
            }
        }
    }

    /// <summary>
    /// Per-side transforms for one leg, crank and arm. sign (+1 or −1) mirrors every x offset
    /// computed in Update.
    /// </summary>
    private class Side
    {
        public float sign;
        public Transform thigh;
        public Transform shin;
        public Transform shoe;
        public Transform crankArm;
        public Transform upper;
        public Transform fore;
    }

    /// <summary>Sparse voxel grid (cell size <see cref="VS"/>) with simple shapes and a
    /// mesher that emits only exposed faces, with per-corner ambient occlusion in alpha.</summary>
    private class Vox
    {
        /// <summary>
        /// Keyed by integer cell index (position / VS, floored). Writing a cell again replaces its
        /// colour, so the order of shape calls decides which shape shows.
        /// </summary>
        private readonly Dictionary<Vector3Int, Color32> cells = new Dictionary<Vector3Int, Color32>();

        /// <summary>
        /// Integer hash of a cell index, giving a value in [0, 1) that is the same for the same
        /// cell on every build.
        /// </summary>
        private static float H(int x, int y, int z)
        {
            int h = x * 374761393 + y * 668265263 + z * 1274126177;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            return ((h ^ (int)((uint)h >> 16)) & 65535) / 65536f;
        }

        /// <summary>
        /// Scales the colour by 1 ± jit per cell, e.g. jit 0.05 gives 0.95 to 1.05. Alpha is
        /// written as 255 here and replaced by occlusion in Build.
        /// </summary>
        private static Color32 Col(Color c, Vector3Int k, float jit)
        {
            float f = 1f + (H(k.x, k.y, k.z) - 0.5f) * 2f * jit;
            return new Color32(
                (byte)Mathf.Clamp(c.r * f * 255f, 0f, 255f),
                (byte)Mathf.Clamp(c.g * f * 255f, 0f, 255f),
                (byte)Mathf.Clamp(c.b * f * 255f, 0f, 255f),
                255);
        }

        public void Set(Vector3 p, Color c, float jit = 0.05f)
        {
            var k = new Vector3Int(Mathf.FloorToInt(p.x / VS), Mathf.FloorToInt(p.y / VS), Mathf.FloorToInt(p.z / VS));
            cells[k] = Col(c, k, jit);
        }

        /// <summary>
        /// Tapered capsule: a cell is filled when its centre lies within the lerped radius of the
        /// nearest point on segment a→b. Points with t below split get c1, the rest c2.
        /// </summary>
        public void Capsule(Vector3 a, Vector3 b, float r0, float r1, Color c1, Color c2, float split = 1f, float jit = 0.05f)
        {
            // The search box is the segment's bounds grown by the larger radius plus one cell, so
            // no cell that could pass is missed.
            float pad = Mathf.Max(r0, r1) + VS;
            Vector3 lo = Vector3.Min(a, b) - Vector3.one * pad;
            Vector3 hi = Vector3.Max(a, b) + Vector3.one * pad;
            Vector3 ab = b - a;
            float len2 = Mathf.Max(ab.sqrMagnitude, 1e-8f);
            for (int z = Mathf.FloorToInt(lo.z / VS); z <= Mathf.CeilToInt(hi.z / VS); z++)
                for (int y = Mathf.FloorToInt(lo.y / VS); y <= Mathf.CeilToInt(hi.y / VS); y++)
                    for (int x = Mathf.FloorToInt(lo.x / VS); x <= Mathf.CeilToInt(hi.x / VS); x++)
                    {
                        var k = new Vector3Int(x, y, z);
                        Vector3 p = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f) * VS;
                        // t is clamped, so the ends are rounded caps. The len2 floor lets a == b
                        // act as a sphere instead of dividing by zero.
                        float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
                        float r = Mathf.Lerp(r0, r1, t);
                        if ((p - (a + ab * t)).sqrMagnitude <= r * r)
                            cells[k] = Col(t < split ? c1 : c2, k, jit);
                    }
        }

        public void Capsule(Vector3 a, Vector3 b, float r, Color c, float jit = 0.05f)
        {
            Capsule(a, b, r, r, c, c, 1f, jit);
        }

        /// <summary>
        /// Axis-aligned ellipsoid; a cell is filled when its centre satisfies the normalised
        /// ellipsoid equation.
        /// </summary>
        public void Ellipsoid(Vector3 c, Vector3 rad, Color col, float jit = 0.05f)
        {
            for (int z = Mathf.FloorToInt((c.z - rad.z) / VS); z <= Mathf.CeilToInt((c.z + rad.z) / VS); z++)
                for (int y = Mathf.FloorToInt((c.y - rad.y) / VS); y <= Mathf.CeilToInt((c.y + rad.y) / VS); y++)
                    for (int x = Mathf.FloorToInt((c.x - rad.x) / VS); x <= Mathf.CeilToInt((c.x + rad.x) / VS); x++)
                    {
                        Vector3 o = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f) * VS - c;
                        if (o.x * o.x / (rad.x * rad.x) + o.y * o.y / (rad.y * rad.y) + o.z * o.z / (rad.z * rad.z) <= 1f)
                        {
                            var k = new Vector3Int(x, y, z);
                            cells[k] = Col(col, k, jit);
                        }
                    }
        }

        /// <summary>Recolours existing voxels inside an oriented ellipsoid where
        /// <paramref name="where"/> holds.</summary>
        public void Paint(Vector3 c, Vector3 a, Vector3 b, Vector3 n, float ra, float rb, float rn, System.Func<Vector3, bool> where, Color col, float jit = 0.03f)
        {
            // The search cube uses the largest radius, which bounds the ellipsoid for any
            // orientation. Callers pass perpendicular unit axes.
            float e = Mathf.Max(ra, Mathf.Max(rb, rn));
            for (int z = Mathf.FloorToInt((c.z - e) / VS); z <= Mathf.CeilToInt((c.z + e) / VS); z++)
                for (int y = Mathf.FloorToInt((c.y - e) / VS); y <= Mathf.CeilToInt((c.y + e) / VS); y++)
                    for (int x = Mathf.FloorToInt((c.x - e) / VS); x <= Mathf.CeilToInt((c.x + e) / VS); x++)
                    {
                        var k = new Vector3Int(x, y, z);
                        // Only cells that already exist are recoloured; Paint never adds voxels.
                        if (!cells.ContainsKey(k)) continue;
                        Vector3 p = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f) * VS;
                        Vector3 o = p - c;
                        float u = Vector3.Dot(o, a) / ra;
                        float v = Vector3.Dot(o, b) / rb;
                        float w = Vector3.Dot(o, n) / rn;
                        if (u * u + v * v + w * w <= 1f && where(p))
                            cells[k] = Col(col, k, jit);
                    }
        }

        /// <summary>Ellipsoid with its own axes <paramref name="a"/>, <paramref name="b"/>, <paramref name="n"/>.</summary>
        public void EllipsoidO(Vector3 c, Vector3 a, Vector3 b, Vector3 n, float ra, float rb, float rn, Color col, float jit = 0.05f)
        {
            // Same test as Paint, but it fills cells instead of recolouring them.
            float e = Mathf.Max(ra, Mathf.Max(rb, rn));
            for (int z = Mathf.FloorToInt((c.z - e) / VS); z <= Mathf.CeilToInt((c.z + e) / VS); z++)
                for (int y = Mathf.FloorToInt((c.y - e) / VS); y <= Mathf.CeilToInt((c.y + e) / VS); y++)
                    for (int x = Mathf.FloorToInt((c.x - e) / VS); x <= Mathf.CeilToInt((c.x + e) / VS); x++)
                    {
                        Vector3 o = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f) * VS - c;
                        float u = Vector3.Dot(o, a) / ra;
                        float v = Vector3.Dot(o, b) / rb;
                        float w = Vector3.Dot(o, n) / rn;
                        if (u * u + v * v + w * w <= 1f)
                        {
                            var k = new Vector3Int(x, y, z);
                            cells[k] = Col(col, k, jit);
                        }
                    }
        }

        /// <summary>
        /// Fills cells from floor(min) to ceil(max) − 1. Example: centre 0 with half 0.015 fills
        /// cells −1 and 0, which is exactly 0.03 wide.
        /// </summary>
        public void Box(Vector3 c, Vector3 half, Color col, float jit = 0.05f)
        {
            for (int z = Mathf.FloorToInt((c.z - half.z) / VS); z <= Mathf.CeilToInt((c.z + half.z) / VS) - 1; z++)
                for (int y = Mathf.FloorToInt((c.y - half.y) / VS); y <= Mathf.CeilToInt((c.y + half.y) / VS) - 1; y++)
                    for (int x = Mathf.FloorToInt((c.x - half.x) / VS); x <= Mathf.CeilToInt((c.x + half.x) / VS) - 1; x++)
                    {
                        var k = new Vector3Int(x, y, z);
                        cells[k] = Col(col, k, jit);
                    }
        }

        /// <summary>A two-voxel-thick wheel in the YZ plane: treaded tyre, rim, tape, hub and 24 spokes.</summary>
        public void Wheel(float R, bool front)
        {
            Color tyreA = new Color(0.05f, 0.05f, 0.05f);
            Color tyreB = new Color(0.12f, 0.12f, 0.12f);
            Color rim = new Color(0.8f, 0.8f, 0.83f);
            Color hub = new Color(0.25f, 0.25f, 0.27f);
            Color spoke = new Color(0.2f, 0.2f, 0.22f);
            // Grid half-size in cells. Example: R = 0.34 gives ceil(22.67) + 1 = 24, so y and z
            // run from −24 to 24.
            int n = Mathf.CeilToInt(R / VS) + 1;
            // x = −1 and 0 give a two-cell-thick wheel centred on x = 0, matching rotation about X
            // in Update.
            for (int x = -1; x <= 0; x++)
                for (int z = -n; z <= n; z++)
                    for (int y = -n; y <= n; y++)
                    {
                        Vector3 p = new Vector3((x + 0.5f) * VS, (y + 0.5f) * VS, (z + 0.5f) * VS);
                        float r = Mathf.Sqrt(p.y * p.y + p.z * p.z);
                        if (r > R) continue;
                        var k = new Vector3Int(x, y, z);
                        float ang = Mathf.Atan2(p.z, p.y);
                        Color col;
                        bool fill = true;
                        // Radial bands from the outside in: a 0.028 tyre split into 64 alternating
                        // angular segments for tread, a 0.006 rim, a 0.014 dark band and a hub
                        // inside 0.03. Everything between is spokes.
                        if (r > R - 0.028f)
                            col = Mathf.FloorToInt((ang + 3.1416f) / 6.2832f * 64f) % 2 == 0 ? tyreA : tyreB;
                        else if (r > R - 0.034f)
                            col = rim;
                        else if (r > R - 0.048f)
                            col = new Color(0.16f, 0.16f, 0.18f);
                        else if (r < 0.03f)
                            col = hub;
                        else
                        {
                            col = spoke;
                            fill = false;
                            for (int s = 0; s < 24; s++)
                            {
                                // Spokes exist only in the x = 0 layer, so they are one cell
                                // thick.
                                if (x != 0) break;
                                float a = s * Mathf.PI * 2f / 24f;
                                Vector3 dir = new Vector3(0f, Mathf.Cos(a), Mathf.Sin(a));
                                // The dot test keeps the half of each line on the spoke's own side
                                // of the hub. The cross term is the perpendicular distance,
                                // allowing a spoke width of about 0.012.
                                if (p.y * dir.y + p.z * dir.z >= 0f && Mathf.Abs(-p.y * dir.z + p.z * dir.y) < 0.0062f)
                                {
                                    fill = true;
                                    break;
                                }
                            }
                        }
                        if (fill) cells[k] = Col(col, k, 0.04f);
                    }
            // A single red cell 0.07 inside the outer edge on +Y, which traces a circle as the
            // wheel turns.
            Set(new Vector3(0f, R - 0.07f, 0f), new Color(0.9f, 0.25f, 0.2f));
        }

        /// <summary>Chainring: toothed outer edge, a ring inside it and a small centre.</summary>
        public void Disc(Vector3 c, float R, Color col)
        {
            // One cell layer at x = 0. 36 alternating angular segments in the outer 0.012 give 18
            // teeth; below that come a solid band down to R − 0.03 and a small solid centre.
            int n = Mathf.CeilToInt(R / VS) + 1;
            for (int z = -n; z <= n; z++)
                for (int y = -n; y <= n; y++)
                {
                    Vector3 p = new Vector3(0f, (y + 0.5f) * VS, (z + 0.5f) * VS);
                    float r = Mathf.Sqrt(p.y * p.y + p.z * p.z);
                    float ang = Mathf.Atan2(p.z, p.y);
                    bool teeth = r <= R && r > R - 0.012f && Mathf.FloorToInt((ang + 3.1416f) / 6.2832f * 36f) % 2 == 0;
                    bool ring = r <= R - 0.012f && (r > R - 0.03f || r < 0.02f);
                    if (teeth || ring) Set(c + p, col);
                }
        }

        /// <summary>
        /// Counts occupied neighbours at a face corner; when both edge neighbours are filled the
        /// corner counts as fully occluded whatever the diagonal. Values 0–3 give alpha 255, 221,
        /// 188 and 155.
        /// </summary>
        private static byte Ao(bool s1, bool s2, bool c)
        {
            int occ = s1 && s2 ? 3 : (s1 ? 1 : 0) + (s2 ? 1 : 0) + (c ? 1 : 0);
            return (byte)(255f * (1f - 0.13f * occ));
        }

        private bool Has(Vector3Int k)
        {
            return cells.ContainsKey(k);
        }

        /// <summary>
        /// Emits one quad of four unshared vertices for each cell face whose neighbour is empty.
        /// Each vertex carries the cell colour with occlusion in alpha.
        /// </summary>
        public Mesh Build(string name)
        {
            var verts = new List<Vector3>();
            var cols = new List<Color32>();
            var tris = new List<int>();
            foreach (KeyValuePair<Vector3Int, Color32> kv in cells)
            {
                Vector3Int k = kv.Key;
                Color32 col = kv.Value;
                for (int axis = 0; axis < 3; axis++)
                {
                    for (int dir = -1; dir <= 1; dir += 2)
                    {
                        Vector3Int nb = k;
                        nb[axis] += dir;
                        // Faces between two filled cells are never visible, so they are skipped.
                        if (cells.ContainsKey(nb)) continue;
                        int a1 = (axis + 1) % 3;
                        int a2 = (axis + 2) % 3;
                        int start = verts.Count;
                        for (int corner = 0; corner < 4; corner++)
                        {
                            // The corners go (0,0), (1,0), (1,1), (0,1) in the face's two in-plane
                            // axes, which gives the two triangles added below.
                            int s = corner == 1 || corner == 2 ? 1 : 0;
                            int t = corner >= 2 ? 1 : 0;
                            float[] p = { k.x, k.y, k.z };
                            // A face on the positive side lies on the far plane of the cell.
                            if (dir > 0) p[axis]++;
                            p[a1] += s;
                            p[a2] += t;
                            verts.Add(new Vector3(p[0], p[1], p[2]) * VS);
                            // Occlusion samples the layer in front of the face: one step along
                            // each in-plane axis towards this corner, and the diagonal cell
                            // combining both.
                            Vector3Int side1 = nb;
                            side1[a1] += s * 2 - 1;
                            Vector3Int side2 = nb;
                            side2[a2] += t * 2 - 1;
                            Vector3Int diag = side1;
                            diag[a2] += t * 2 - 1;
                            cols.Add(new Color32(col.r, col.g, col.b, Ao(Has(side1), Has(side2), Has(diag))));
                        }
                        tris.Add(start);
                        tris.Add(start + 1);
                        tris.Add(start + 2);
                        tris.Add(start);
                        tris.Add(start + 2);
                        tris.Add(start + 3);
                    }
                }
            }
            var m = new Mesh { name = name };
            // 16-bit indices cannot address more than 65,535 vertices, so larger meshes switch to
            // 32-bit indices.
            if (verts.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(verts);
            m.SetColors(cols);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }
    }

    /// <summary>The baked rider (Resources/Rytter/rytter8mm.bytes): a gzip'd palette with a
    /// colour slot and brightness factor per entry, followed by named voxel parts.</summary>
    private static class Baked
    {
        /// <summary>
        /// Static so the file is read at most once per play session and shared by every rider. vs
        /// is the file-wide voxel size, which parts fall back to when they have no size of their
        /// own.
        /// </summary>
        public static float vs;
        public static Color[] pal;
        /// <summary>
        /// For each palette entry, 0 means keep the palette colour; any other value indexes the
        /// slots array that the caller passes to MeshFor.
        /// </summary>
        public static byte[] slot;
        /// <summary>
        /// Brightness multiplier for slot colours, read as byte / 255 × 2, so from 0 to 2 (128
        /// gives ≈ 1.0).
        /// </summary>
        public static float[] fac;
        public static Dictionary<string, Part> parts;
        public static int logo = -1;   // palette entry of the bike-name lettering
        /// <summary>
        /// Set on the first Load call whatever the outcome, so a missing or bad file is not read
        /// again.
        /// </summary>
        private static bool tried;
        /// <summary>
        /// Meshes keyed by part name, lettering flag and slot colours. They are shared by every
        /// rider that uses the same key.
        /// </summary>
        private static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();

        /// <summary>
        /// One voxel list as parallel arrays: cell coordinates, palette index and the voxel size
        /// used for vertex positions.
        /// </summary>
        public class Part
        {
            public short[] x;
            public short[] y;
            public short[] z;
            public byte[] c;
            public float vs;
        }

        /// <summary>
        /// Runs when play starts, so statics left over from an earlier session in the editor are
        /// cleared and the file is read again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset()
        {
            tried = false;
            parts = null;
            cache.Clear();
        }

        /// <summary>
        /// Reads and decodes the model on the first call and returns the cached result after that.
        /// True only when every part was read without error.
        /// </summary>
        public static bool Load()
        {
            if (tried) return parts != null;
            tried = true;
            var asset = Resources.Load<TextAsset>("Rytter/rytter8mm");
            // Without the resource, parts stays null and every later call returns false.
            if (asset == null) return false;
            try
            {
                using (var ms = new MemoryStream(asset.bytes))
                using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                using (var br = new BinaryReader(gz))
                {
                    // Four-character tag; only version 2 stores a voxel size per part. An unknown
                    // tag returns with parts still null.
                    string magic = new string(br.ReadChars(4));
                    if (magic != "VXR1" && magic != "VXR2") return false;
                    bool perPartSize = magic == "VXR2";
                    vs = br.ReadSingle();
                    // The palette count is a single byte, so at most 255 entries. Each entry is
                    // five bytes: r, g, b, slot, factor.
                    int count = br.ReadByte();
                    pal = new Color[count];
                    slot = new byte[count];
                    fac = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        byte r = br.ReadByte();
                        byte g = br.ReadByte();
                        byte b = br.ReadByte();
                        pal[i] = new Color(r / 255f, g / 255f, b / 255f);
                        slot[i] = br.ReadByte();
                        fac[i] = br.ReadByte() / 255f * 2f;
                    }
                    logo = -1;
                    // A slot-0 entry with exactly this RGB is taken as the lettering colour; if
                    // several match, the last one wins.
                    for (int i = 0; i < count; i++)
                    {
                        if (slot[i] == 0
                            && Mathf.RoundToInt(pal[i].r * 255f) == 214
                            && Mathf.RoundToInt(pal[i].g * 255f) == 219
                            && Mathf.RoundToInt(pal[i].b * 255f) == 209)
                            logo = i;
                    }
                    // Each part: a byte-length UTF-8 name, a float size in version 2, an int32
                    // voxel count, then per voxel three int16 coordinates and a palette byte.
                    int partCount = br.ReadInt32();
                    var dict = new Dictionary<string, Part>();
                    for (int p = 0; p < partCount; p++)
                    {
                        string name = Encoding.UTF8.GetString(br.ReadBytes(br.ReadByte()));
                        float size = perPartSize ? br.ReadSingle() : vs;
                        int n = br.ReadInt32();
                        var part = new Part { x = new short[n], y = new short[n], z = new short[n], c = new byte[n], vs = size };
                        for (int i = 0; i < n; i++)
                        {
                            part.x[i] = br.ReadInt16();
                            part.y[i] = br.ReadInt16();
                            part.z[i] = br.ReadInt16();
                            part.c[i] = br.ReadByte();
                        }
                        // A repeated name replaces the earlier part.
                        dict[name] = part;
                    }
                    parts = dict;
                }
            }
            catch (System.Exception ex)
            {
                // A truncated or corrupt stream lands here. parts is set to null, so the whole
                // model is treated as absent.
                Debug.LogWarning("Rytter: kunne ikke læse rytter8mm.bytes: " + ex.Message);
                parts = null;
            }
            return parts != null;
        }

        /// <summary>
        /// Packs each coordinate plus 4096 into 13 bits, so keys are distinct for coordinates from
        /// −4096 to 4095.
        /// </summary>
        private static long Key(int x, int y, int z)
        {
            return ((long)(x + 4096) << 26) | ((long)(y + 4096) << 13) | (long)(z + 4096);
        }

        /// <summary>
        /// Same hash as Vox.H, giving a per-voxel value in [0, 1) for colour jitter.
        /// </summary>
        private static float Hs(int x, int y, int z)
        {
            int h = x * 374761393 + y * 668265263 + z * 1274126177;
            h = (h ^ (int)((uint)h >> 13)) * 1274126177;
            return ((h ^ (int)((uint)h >> 16)) & 65535) / 65536f;
        }

        /// <summary>Meshes one baked part with the given slot colours; cached per part and
        /// colour set. With <paramref name="noName"/> the bike-name lettering takes the colour
        /// of the nearest other voxel towards the centre line.</summary>
        public static Mesh MeshFor(string name, Color[] slots, bool noName = false)
        {
            // Slot 0 is left out of the key because slot-0 voxels use palette colours. Two riders
            // with equal colours get the same cached mesh.
            string key = name + (noName ? "|u" : "");
            for (int i = 1; i < slots.Length; i++)
                key = key + "|" + ColorUtility.ToHtmlStringRGB(slots[i]);
            // A mesh destroyed by Unity compares equal to null, so it is rebuilt instead of
            // returned.
            if (cache.TryGetValue(key, out Mesh hit) && hit != null) return hit;

            // Load must have succeeded and the part must exist; a missing name throws
            // KeyNotFoundException.
            Part part = parts[name];
            int count = part.x.Length;
            // The set of occupied cells drives both face culling and occlusion for this part.
            var occupied = new HashSet<long>();
            for (int i = 0; i < count; i++)
                occupied.Add(Key(part.x[i], part.y[i], part.z[i]));
            Dictionary<long, byte> colourAt = null;
            // Only when lettering is to be hidden and the model has a lettering entry; otherwise
            // no lookup table is built.
            if (noName && logo >= 0)
            {
                colourAt = new Dictionary<long, byte>(count);
                for (int i = 0; i < count; i++)
                    colourAt[Key(part.x[i], part.y[i], part.z[i])] = part.c[i];
            }

            var verts = new List<Vector3>();
            var cols = new List<Color32>();
            var tris = new List<int>();
            for (int i = 0; i < count; i++)
            {
                int x = part.x[i];
                int y = part.y[i];
                int z = part.z[i];
                int ci = part.c[i];
                if (colourAt != null && ci == logo)
                {
                    int found = -1;
                    // Searches up to 12 cells along x towards the centre line (towards +x when x
                    // is 0 or less). Example: a lettering voxel at x = 5 checks x = 4, 3, 2 and so
                    // on, taking the first non-lettering colour it finds.
                    int step = x > 0 ? -1 : 1;
                    for (int d = 1; d <= 12 && found < 0; d++)
                    {
                        if (colourAt.TryGetValue(Key(x + step * d, y, z), out byte other) && other != logo)
                            found = other;
                    }
                    ci = found >= 0 ? found : ci;
                }
                Color col;
                // Slot-0 entries keep their palette colour; other entries take the rider's slot
                // colour times the factor. Lettering with no neighbour gets the frame colour (slot
                // 4).
                if (colourAt == null || ci != logo)
                    col = slot[ci] == 0 ? pal[ci] : slots[slot[ci]] * fac[ci];
                else
                    col = slots[4];
                // ±3% brightness per voxel. Example: a hash of 0.75 gives 1.015.
                float jit = 1f + (Hs(x, y, z) - 0.5f) * 0.06f;
                byte r = (byte)Mathf.Clamp(col.r * jit * 255f, 0f, 255f);
                byte g = (byte)Mathf.Clamp(col.g * jit * 255f, 0f, 255f);
                byte b = (byte)Mathf.Clamp(col.b * jit * 255f, 0f, 255f);
                for (int axis = 0; axis < 3; axis++)
                {
                    for (int dir = -1; dir <= 1; dir += 2)
                    {
                        int nx = x + (axis == 0 ? dir : 0);
                        int ny = y + (axis == 1 ? dir : 0);
                        int nz = z + (axis == 2 ? dir : 0);
                        // The culling, corner order and occlusion follow Vox.Build, but neighbours
                        // are looked up by packed key.
                        if (occupied.Contains(Key(nx, ny, nz))) continue;
                        int a1 = (axis + 1) % 3;
                        int a2 = (axis + 2) % 3;
                        int start = verts.Count;
                        for (int corner = 0; corner < 4; corner++)
                        {
                            int s = corner == 1 || corner == 2 ? 1 : 0;
                            int t = corner >= 2 ? 1 : 0;
                            float[] p = { x, y, z };
                            if (dir > 0) p[axis]++;
                            p[a1] += s;
                            p[a2] += t;
                            // Scaled by the part's own voxel size, so parts with different sizes
                            // can share one coordinate grid.
                            verts.Add(new Vector3(p[0], p[1], p[2]) * part.vs);
                            int[] nb = { nx, ny, nz };
                            int[] side1 = { nb[0], nb[1], nb[2] };
                            side1[a1] += s * 2 - 1;
                            int[] side2 = { nb[0], nb[1], nb[2] };
                            side2[a2] += t * 2 - 1;
                            int[] diag = { side1[0], side1[1], side1[2] };
                            diag[a2] += t * 2 - 1;
                            bool o1 = occupied.Contains(Key(side1[0], side1[1], side1[2]));
                            bool o2 = occupied.Contains(Key(side2[0], side2[1], side2[2]));
                            bool o3 = occupied.Contains(Key(diag[0], diag[1], diag[2]));
                            // Same occlusion rule as Vox.Ao, giving alpha 255, 221, 188 or 155.
                            int occ = o1 && o2 ? 3 : (o1 ? 1 : 0) + (o2 ? 1 : 0) + (o3 ? 1 : 0);
                            cols.Add(new Color32(r, g, b, (byte)(255f * (1f - 0.13f * occ))));
                        }
                        // Negative faces are wound the other way round, so the normals computed
                        // below point out of the part on every side.
                        tris.Add(start);
                        tris.Add(dir > 0 ? start + 1 : start + 3);
                        tris.Add(start + 2);
                        tris.Add(start);
                        tris.Add(start + 2);
                        tris.Add(dir > 0 ? start + 3 : start + 1);
                    }
                }
            }
            var m = new Mesh { name = "Rytter_" + name };
            if (verts.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(verts);
            m.SetColors(cols);
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            // Unlike the runtime meshes, baked meshes get normals computed here.
            m.RecalculateNormals();
            // The cached mesh is shared by all riders with this key.
            cache[key] = m;
            return m;
        }
    }
}
