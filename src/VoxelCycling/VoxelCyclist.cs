/*
 * Builds a bike and rider as separate voxel meshes parented under one generated root, then
 * animates them by rotating and stretching those parts. Each part is drawn by filling a sparse
 * VoxelVolume with tubes, ellipsoids and rings, then converted to a mesh with one submesh per
 * palette colour, so every part shares the same material array. Rebuild must run in a fixed order:
 * clear the old objects and assets, make the palette, build the bike, build the rider, then pose.
 * Each frame, Update advances a crank phase, and Pose turns the crankset, solves each knee by
 * two-bone inverse kinematics and aligns the thighs, shins and shoes to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VoxelCycling
{
    /// <summary>
    /// Builds a voxel road cyclist and bike from code and animates the pedalling.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class VoxelCyclist : MonoBehaviour
    {
        /// <summary>
        /// The inspector Range only limits the slider, so Rebuild clamps voxelSize to the same
        /// 0.005 to 0.025 range before using it.
        /// </summary>
        [Header("1 Unity unit = 1 metre")]
        [Range(0.005f, 0.025f)] public float voxelSize = 0.010f;
        /// <summary>
        /// Both colours are read only in MakePalette, so a change shows up only after the next
        /// Rebuild.
        /// </summary>
        public Color jerseyColour = new Color(0.22f, 0.34f, 0.56f);
        public Color skinColour = new Color(0.76f, 0.49f, 0.31f);
        [Header("Pedalling in Play mode")]
        public bool animate = true;
        /// <summary>
        /// Crank revolutions per minute: Update turns this into radians per second as cadence * 2π
        /// / 60, so 75 gives about 7.85 rad/s.
        /// </summary>
        [Range(0f, 150f)] public float cadence = 75f;
        /// <summary>
        /// Starting crank angle in degrees, converted to radians for phase in both Start and
        /// Rebuild.
        /// </summary>
        [Range(0f, 360f)] public float pedalAngle = 35f;

        /// <summary>
        /// Both counters are zeroed in Rebuild and summed by Part over every part, with four
        /// vertices per exposed voxel face.
        /// </summary>
        public int SolidVoxelCount { get; private set; }
        public int GeneratedVertexCount { get; private set; }

        /// <summary>
        /// Palette indices match the order of the colours array in MakePalette and the submesh
        /// index in ToMesh, so PaletteSize must equal that array's length.
        /// </summary>
        private const int Skin = 0, Jersey = 1, Shorts = 2, White = 3, Rubber = 4;
        private const int Metal = 5, Glass = 6, Hair = 7, PaletteSize = 8;
        /// <summary>
        /// The thigh and shin meshes are drawn to exactly these lengths, which is why Pose passes
        /// the same 0.435 as the rest length to PointLimb.
        /// </summary>
        private const float ThighLength = 0.435f, ShinLength = 0.435f, CrankLength = 0.170f;
        /// <summary>
        /// Bottom-bracket position, in metres in the cyclist's local space: it is the pivot of the
        /// crankset and the base from which Pose places the ankles.
        /// </summary>
        private static readonly Vector3 Crank = new Vector3(0, 0.315f, 0);

        /// <summary>
        /// These references are serialized but hidden, so a cyclist built in edit mode keeps its
        /// parts, and Start then skips rebuilding unless a part's mesh, which is never saved, is gone.
        /// </summary>
        [SerializeField, HideInInspector] private Transform generated;
        [SerializeField, HideInInspector] private Transform crankset;
        [SerializeField, HideInInspector] private Transform[] thighs = new Transform[2];
        [SerializeField, HideInInspector] private Transform[] shins = new Transform[2];
        [SerializeField, HideInInspector] private Transform[] shoes = new Transform[2];
        [SerializeField, HideInInspector] private Transform[] wheels = new Transform[2];
        [SerializeField, HideInInspector] private Material[] palette;
        [SerializeField, HideInInspector] private List<Mesh> ownedMeshes = new List<Mesh>();

        /// <summary>
        /// Crank angle in radians, carried between frames. It grows without wrapping because only
        /// its sine and cosine and derived rotations are used.
        /// </summary>
        private float phase;

        private void Start()
        {
            if (!generated || ownedMeshes.Exists(m => !m)) Rebuild();
            phase = pedalAngle * Mathf.Deg2Rad;
            Pose(phase);
        }

        /// <summary>
        /// Wheel spin is a fixed 2.7 times the crank angle. For example, one crank turn (phase -2π)
        /// gives -972°, about 2.7 wheel turns, applied about each wheel's local z axis.
        /// </summary>
        private void Update()
        {
            if (!generated || !animate) return;
            phase -= cadence * Mathf.PI * 2f / 60f * Time.deltaTime;   // forwards: the front pedal goes down
            Pose(phase);
            var spin = phase * Mathf.Rad2Deg * 2.7f;
            foreach (var w in wheels) if (w) w.localRotation = Quaternion.AngleAxis(spin, Vector3.forward);
        }

        [ContextMenu("Rebuild voxel cyclist")]
        public void Rebuild()
        {
            Clear();
            voxelSize = Mathf.Clamp(voxelSize, 0.005f, 0.025f);
            SolidVoxelCount = GeneratedVertexCount = 0;
            generated = new GameObject("Generated voxel cyclist").transform;
            generated.SetParent(transform, false);
            MakePalette();
            BuildBike();
            BuildRider();
            phase = pedalAngle * Mathf.Deg2Rad;
            Pose(phase);
        }

        /// <summary>
        /// Unity's boolean test catches both null and already-destroyed objects. Destroy is
        /// deferred and works only in play mode, so edit mode uses DestroyImmediate.
        /// </summary>
        private void Release(Object obj)
        {
            if (!obj) return;
            if (Application.isPlaying) Destroy(obj); else DestroyImmediate(obj);
        }

        private void Clear()
        {
            // The root is deactivated first because in play mode Destroy takes effect only at the
            // end of the frame, and the new root would otherwise show alongside it.
            if (generated) { generated.gameObject.SetActive(false); Release(generated.gameObject); }
            ReleaseResources();
        }

        private void OnDestroy() => ReleaseResources();

        /// <summary>
        /// Only assets flagged DontSave are released. Part and MakePalette set that flag on
        /// everything they create. The palette array itself is left as is and is replaced by the
        /// next MakePalette.
        /// </summary>
        private void ReleaseResources()
        {
            foreach (var m in ownedMeshes) if (m && (m.hideFlags & HideFlags.DontSave) != 0) Release(m);
            ownedMeshes.Clear();
            if (palette != null) foreach (var mat in palette) if (mat && (mat.hideFlags & HideFlags.DontSave) != 0) Release(mat);
        }

        private void MakePalette()
        {
            // URP Lit is used only when a render pipeline asset is active. Otherwise, or if it is
            // not found, Standard is used, and Unlit/Color is the last fallback.
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline == null || shader == null)
                shader = Shader.Find("Standard");
            if (!shader) shader = Shader.Find("Unlit/Color");
            var colours = new[] { skinColour, jerseyColour, new Color(.075f,.085f,.12f), new Color(.9f,.91f,.89f), new Color(.035f,.04f,.05f), new Color(.37f,.41f,.46f), new Color(.12f,.1f,.19f), new Color(.16f,.1f,.065f) };
            palette = new Material[PaletteSize];
            for (int i = 0; i < PaletteSize; i++)
            {
                var m = new Material(shader) { name = "Cyclist colour " + i, hideFlags = HideFlags.DontSave };
                m.color = colours[i];
                // URP names its smoothness _Smoothness and Standard names it _Glossiness, so both
                // are set only where present.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", .12f);
                if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", .12f);
                palette[i] = m;
            }
        }

        /// <summary>
        /// detail scales the voxel edge for this part. Bike parts pass 0.5, so the default 0.010
        /// gives 0.005 voxels, but at voxelSize 0.005 the half value 0.0025 is raised to
        /// VoxelVolume's 0.004 floor. Each part gets its own DontSave mesh, recorded for release,
        /// and its position is local to the generated root.
        /// </summary>
        private Transform Part(string name, System.Action<VoxelVolume> draw, Vector3 position, float detail = 1f)
        {
            var v = new VoxelVolume(voxelSize * detail); draw(v);
            SolidVoxelCount += v.Count;
            var mesh = v.ToMesh(name, PaletteSize); mesh.hideFlags = HideFlags.DontSave;
            ownedMeshes.Add(mesh); GeneratedVertexCount += mesh.vertexCount;
            var part = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            part.transform.SetParent(generated, false);
            part.transform.localPosition = position;
            part.GetComponent<MeshFilter>().sharedMesh = mesh;
            part.GetComponent<MeshRenderer>().sharedMaterials = palette;
            return part.transform;
        }

        private static void Tube(VoxelVolume v, Vector3 a, Vector3 b, float r, int colour) => v.Segment(a, b, r, r, colour);

        /// <summary>
        /// Coordinates are metres with x toward the front wheel, y up and z across the bike; loops
        /// over side = -1 and 1 mirror a shape across z.
        /// </summary>
        private void BuildBike()
        {
            var rear = new Vector3(-.52f, .345f, 0); var front = new Vector3(.58f, .345f, 0);
            var seat = new Vector3(-.14f, .810f, 0); var headTop = new Vector3(.405f, .865f, 0); var headBottom = new Vector3(.44f, .72f, 0);
            // The frame is drawn in cyclist space at position zero, whereas wheels and crankset
            // are drawn around their own origin so that rotating their transform turns them about
            // the hub or bottom bracket.
            Part("Frame, saddle and handlebar", v =>
            {
                Tube(v, Crank, seat, .021f, White);
                Tube(v, seat, headTop, .019f, White);
                Tube(v, Crank, headBottom, .025f, White);
                Tube(v, headBottom, headTop, .024f, Rubber);
                for (int side = -1; side <= 1; side += 2)
                {
                    var r = rear + new Vector3(0, 0, side * .036f);
                    Tube(v, Crank + new Vector3(0,0,side*.035f), r, .012f, White);
                    Tube(v, seat, r, .011f, White);
                    Tube(v, headBottom, front + new Vector3(0,0,side*.035f), .014f, Rubber);
                }
                Tube(v, seat, new Vector3(-.17f,.925f,0), .013f, Rubber);
                v.Ellipsoid(new Vector3(-.18f,.942f,0), new Vector3(.125f,.025f,.067f), Rubber);
                Tube(v, headTop, new Vector3(.43f,.975f,0), .015f, Rubber);
                Tube(v, new Vector3(.43f,.975f,0), new Vector3(.540f,.975f,0), .016f, Rubber);
                Tube(v, new Vector3(.540f,.975f,-.190f), new Vector3(.540f,.975f,.190f), .016f, Rubber);
                for (int side=-1; side<=1; side+=2)
                {
                    var z=side*.19f; var p=new Vector3(.540f,.975f,z);
                    // Each drop segment starts where the last one ended (p = q), tracing the
                    // curved bar as a polyline.
                    foreach(var q in new[]{new Vector3(.59f,.96f,z),new Vector3(.615f,.91f,z),new Vector3(.6f,.85f,z),new Vector3(.55f,.82f,z),new Vector3(.49f,.82f,z)}){ Tube(v,p,q,.015f,Rubber); p=q; }
                    Tube(v,new Vector3(.578f,.955f,z),new Vector3(.582f,1.005f,z),.022f,Rubber);
                    Tube(v,new Vector3(.604f,.951f,z),new Vector3(.618f,.891f,z),.009f,Metal);
                }
                v.Ellipsoid(new Vector3(.15f,.54f,0), new Vector3(.034f,.105f,.034f), Jersey, Quaternion.Euler(0,0,-26));
                // These thin metal tubes and the rear ellipsoid lie in the z = -0.065 plane, the
                // same plane as the chainring drawn in the crankset.
                Tube(v, new Vector3(-.02f,.405f,-.065f), new Vector3(-.52f,.393f,-.065f), .006f, Metal);
                Tube(v, new Vector3(-.02f,.225f,-.065f), new Vector3(-.52f,.310f,-.065f), .006f, Metal);
                v.Ellipsoid(rear + new Vector3(0,0,-.065f), new Vector3(.048f,.048f,.02f), Metal);
                Tube(v, rear + new Vector3(0,0,-.065f), new Vector3(-.48f,.245f,-.065f), .013f, Rubber);
            }, Vector3.zero, .5f);

            var wheelCenters = new[] { rear, front };
            for (int w = 0; w < 2; w++) wheels[w] = Part(w == 0 ? "Rear wheel" : "Front wheel", v =>
            {
                // Tyre and rim are tori in the wheel's xy plane. The rim's inner edge sits near
                // 0.30, where the spokes end at 0.302.
                v.Ring(Vector3.zero, .327f, .016f, Rubber);
                v.Ring(Vector3.zero, .307f, .008f, Metal);
                for (int s = 0; s < 20; s++)
                {
                    float a = s * Mathf.PI * 2f / 20f;
                    // Even spokes start at hub z = +0.022 and odd ones at -0.022, alternating the
                    // two hub flanges. For example, spoke 5 is at angle π/2 and starts at z =
                    // -0.022.
                    Tube(v, new Vector3(0,0,s%2==0 ? .022f : -.022f), new Vector3(Mathf.Cos(a)*.302f, Mathf.Sin(a)*.302f,0), .0045f, Metal);
                }
                Tube(v, new Vector3(0,0,-.045f), new Vector3(0,0,.045f), .018f, Metal);
            }, wheelCenters[w], .5f);

            crankset = Part("Cranks, chainring and pedals", v =>
            {
                v.Ring(new Vector3(0,0,-.065f), .089f, .009f, Metal);
                for (int p=0; p<5; p++){ float a=p*2*Mathf.PI/5f; Tube(v,new Vector3(0,0,-.065f),new Vector3(.085f*Mathf.Cos(a),.085f*Mathf.Sin(a),-.065f),.008f,Metal); }
                for (int side=-1; side<=1; side+=2)
                {
                    // Side -1 draws its crank toward -x and side 1 toward +x, 180° apart. Each
                    // pedal runs out in z to ±0.120, the z that Pose gives each ankle.
                    Tube(v,new Vector3(0,0,side*.065f),new Vector3(CrankLength*side,0,side*.065f),.013f,Metal);
                    Tube(v,new Vector3(CrankLength*side,0,side*.065f),new Vector3(CrankLength*side,0,side*.120f),.011f,Rubber);
                }
            }, Crank, .5f);
        }

        private void BuildRider()
        {
            var hip = new Vector3(-.160f, 1.015f, 0); var shoulder = new Vector3(.255f, 1.345f, 0);
            // Maps local up onto the hip-to-shoulder direction, so the torso ellipsoids, tall
            // along y, follow the leaning back.
            var lean = Quaternion.FromToRotation(Vector3.up, (shoulder - hip).normalized);
            Part("Torso, bib shorts and jersey", v =>
            {
                // Fill overwrites cells, so in every part later shapes take the colour where they
                // overlap the earlier ones.
                v.Ellipsoid(hip + new Vector3(.01f,.01f,0), new Vector3(.115f,.115f,.150f), Shorts, lean);
                v.Ellipsoid(Vector3.Lerp(hip, shoulder, .51f), new Vector3(.108f,.265f,.153f), Jersey, lean);
                v.Ellipsoid(Vector3.Lerp(hip, shoulder, .34f), new Vector3(.112f,.031f,.156f), White, lean);
                v.Ellipsoid(shoulder - new Vector3(.02f,.015f,0), new Vector3(.104f,.100f,.177f), Jersey, lean);
                Tube(v, new Vector3(.285f,1.367f,0), new Vector3(.368f,1.462f,0), .047f, Skin);
                Tube(v, new Vector3(.319f,1.310f,0), new Vector3(.108f,1.119f,0), .0055f, Metal);
            }, Vector3.zero);

            Part("Head, vented helmet and glasses", v =>
            {
                v.Ellipsoid(new Vector3(.378f,1.493f,0), new Vector3(.090f,.119f,.078f), Skin, Quaternion.Euler(0,0,15));
                v.Ellipsoid(new Vector3(.319f,1.521f,0), new Vector3(.055f,.091f,.081f), Hair);
                v.Ellipsoid(new Vector3(.462f,1.480f,0), new Vector3(.025f,.025f,.024f), Skin);
                for (int side=-1; side<=1; side+=2)
                {
                    v.Ellipsoid(new Vector3(.370f,1.49f,side*.076f), new Vector3(.022f,.033f,.014f), Skin);
                    Tube(v, new Vector3(.397f,1.565f,side*.078f), new Vector3(.380f,1.413f,side*.048f), .007f, Rubber);
                    Tube(v, new Vector3(.300f,1.557f,side*.067f), new Vector3(.380f,1.413f,side*.048f), .007f, Rubber);
                    v.Ellipsoid(new Vector3(.447f,1.524f,side*.043f), new Vector3(.024f,.033f,.043f), Glass, Quaternion.Euler(0,0,10));
                    Tube(v, new Vector3(.450f,1.545f,side*.066f), new Vector3(.347f,1.529f,side*.083f), .007f, White);
                }
                Tube(v, new Vector3(.463f,1.531f,-.040f), new Vector3(.463f,1.531f,.040f), .006f, White);
                v.Ellipsoid(new Vector3(.369f,1.592f,0), new Vector3(.117f,.070f,.095f), Rubber);
                for (int strip=-3; strip<=3; strip++)
                {
                    // zf = sqrt(1 - z²/0.106²) narrows the vent strips toward the helmet sides.
                    // For the outer strips, z = ±0.081 gives zf ≈ 0.645 and an x radius of about
                    // 0.080. The 0.1 floor keeps the root defined.
                    float z=strip*.027f; float zf=Mathf.Sqrt(Mathf.Max(.1f,1-z*z/(.106f*.106f)));
                    v.Ellipsoid(new Vector3(.368f,1.609f,z),new Vector3(.124f*zf,.066f*zf,.009f),White);
                }
                v.Ellipsoid(new Vector3(.378f,1.572f,0), new Vector3(.123f,.015f,.103f), White);
            }, Vector3.zero);

            for (int side=0; side<2; side++)
            {
                float sz = side==0 ? -1 : 1;
                var shoulderPoint = shoulder + new Vector3(0, -.012f, sz*.157f);
                var elbow = new Vector3(.348f, 1.113f, sz*.177f);
                var hand = new Vector3(.577f, .990f, sz*.190f);
                Part(side==0 ? "Near arm and hand" : "Far arm and hand", v =>
                {
                    // Bare skin is drawn first along the whole arm, then the sleeve and its band
                    // overwrite the upper part because later shapes win.
                    v.Segment(shoulderPoint, elbow, .047f, .033f, Skin);
                    v.Segment(shoulderPoint, Vector3.Lerp(shoulderPoint, elbow, .41f), .058f, .048f, Jersey);
                    v.Segment(Vector3.Lerp(shoulderPoint, elbow, .39f), Vector3.Lerp(shoulderPoint, elbow, .49f), .049f, .045f, White);
                    v.Segment(elbow, hand, .035f, .024f, Skin);
                    v.Ellipsoid(hand, new Vector3(.036f,.024f,.030f), Shorts);
                    Tube(v, hand + new Vector3(.018f,-.014f,-sz*.012f), hand + new Vector3(.016f,-.046f,-sz*.012f), .014f, Skin);
                }, Vector3.zero);

                // Thigh and shin meshes run along +y from their origin with length 0.435, so
                // PointLimb can aim and stretch them by transform alone. Shorts cover the first
                // 0.2436, which is 56% of the thigh.
                thighs[side] = Part("Thigh " + side, v =>
                {
                    v.Segment(Vector3.zero, Vector3.up * ThighLength, .079f, .045f, Skin);
                    v.Segment(Vector3.zero, Vector3.up * .2436f, .084f, .066f, Shorts);
                    v.Segment(Vector3.up * .23925f, Vector3.up * .261f, .067f, .063f, Jersey);
                }, Vector3.zero);
                shins[side] = Part("Shin and sock " + side, v =>
                {
                    v.Segment(Vector3.zero, Vector3.up * ShinLength, .043f, .026f, Skin);
                    // The calf bulge sits at 0.35 of the shin length and the sock covers from 0.76
                    // to the ankle end, because y = 0 is the knee and the ankle is at ShinLength.
                    v.Ellipsoid(Vector3.up * .15225f, new Vector3(.049f,.105f,.045f), Skin);
                    v.Segment(Vector3.up * .3306f, Vector3.up * ShinLength, .03f, .028f, White);
                }, Vector3.zero);
                shoes[side] = Part("Cycling shoe " + side, v =>
                {
                    // Shoes are only moved to the ankle by Pose and never rotated, so their shape
                    // is built around that point.
                    v.Ellipsoid(new Vector3(.035f,-.029f,0), new Vector3(.122f,.040f,.044f), White);
                    v.Ellipsoid(new Vector3(.035f,-.054f,0), new Vector3(.121f,.014f,.044f), Rubber);
                    for (int vent=0; vent<2; vent++) v.Ellipsoid(new Vector3(.015f+vent*.032f,.001f,0), new Vector3(.009f,.010f,.034f), Metal);
                }, Vector3.zero);
            }
        }

        /// <summary>
        /// Two-bone inverse kinematics by the law of cosines. along is the distance from the hip,
        /// along the hip-ankle axis, to the knee's foot point, and up is the knee's offset from
        /// that axis. For example, upper = lower = 0.435 and distance 0.6 give along = 0.3 and up =
        /// 0.315. The distance is clamped so a triangle always exists: an out-of-reach ankle gives
        /// an almost straight leg.
        /// </summary>
        public static Vector3 SolveKnee(Vector3 hip, Vector3 ankle, float upper, float lower)
        {
            var axis = ankle - hip; float distance = axis.magnitude;
            var forward = distance > .0001f ? axis/distance : Vector3.down;
            distance = Mathf.Clamp(distance, Mathf.Abs(upper-lower)+.0001f, upper+lower-.0001f);
            float along = (upper*upper-lower*lower+distance*distance)/(2*distance);
            float up = Mathf.Sqrt(Mathf.Max(0, upper*upper-along*along));
            // The knee bends toward +x, taken perpendicular to the leg axis. If the axis runs
            // nearly along x, it falls back to +y.
            var sideways = Vector3.ProjectOnPlane(Vector3.right, forward).normalized;
            if (sideways.sqrMagnitude < .01f) sideways = Vector3.up;
            return hip + forward*along + sideways*up;
        }

        public void Pose(float radians)
        {
            if (!crankset) return;
            crankset.localRotation = Quaternion.AngleAxis(radians * Mathf.Rad2Deg, Vector3.forward);
            for (int side = 0; side < 2; side++)
            {
                float sz = side == 0 ? -1 : 1;
                // This matches the crank tip after the crankset turns by radians about z:
                // side·CrankLength·(cos, sin) from the bottom bracket. The fixed offset then lifts
                // the ankle above the pedal.
                var ankle = Crank + new Vector3(sz*CrankLength*Mathf.Cos(radians), sz*CrankLength*Mathf.Sin(radians), sz*.12f)
                    + new Vector3(-.035f, .063f, 0);
                var hip = new Vector3(-.16f, 1.015f, sz*.105f);
                var knee = SolveKnee(hip, ankle, ThighLength, ShinLength);
                PointLimb(thighs[side], hip, knee, ThighLength);
                PointLimb(shins[side], knee, ankle, ShinLength);
                shoes[side].localPosition = ankle;
            }
        }

        /// <summary>
        /// The limb's +y is turned onto a→b and scaled by length / restLength. The knee always lies
        /// exactly upper from the hip, so thighs keep scale 1, and shins stretch only when
        /// SolveKnee had to shorten an out-of-reach distance.
        /// </summary>
        private static void PointLimb(Transform limb, Vector3 a, Vector3 b, float restLength)
        {
            limb.localPosition = a;
            limb.localRotation = Quaternion.FromToRotation(Vector3.up, b - a);
            limb.localScale = new Vector3(1, (b-a).magnitude/restLength, 1);
        }
    }

    /// <summary>
    /// A sparse grid from integer cell to palette index. Each shape sets every cell whose centre
    /// passes its inside test, overwriting earlier colours.
    /// </summary>
    public sealed class VoxelVolume
    {
        private readonly float size;
        private readonly Dictionary<Vector3Int, int> cells = new Dictionary<Vector3Int, int>();
        private static readonly Vector3Int[] Directions = { Vector3Int.right, Vector3Int.left, Vector3Int.up, Vector3Int.down, new Vector3Int(0,0,1), new Vector3Int(0,0,-1) };
        public int Count => cells.Count;
        /// <summary>
        /// Voxel edges below 0.004 are raised to 0.004, which also bounds the cell count of small
        /// detail settings.
        /// </summary>
        public VoxelVolume(float voxelSize) => size = Mathf.Max(.004f, voxelSize);

        private void Fill(Vector3 min, Vector3 max, int colour, System.Func<Vector3,bool> inside)
        {
            // The scanned box is rounded outward and includes both ends. For example, with size
            // 0.01, min.x = -0.025 starts at cell -3, whose centre is -0.025.
            var a = Vector3Int.FloorToInt(min / size); var b = Vector3Int.CeilToInt(max / size);
            for (int x=a.x; x<=b.x; x++) for (int y=a.y; y<=b.y; y++) for (int z=a.z; z<=b.z; z++)
            {
                var cell = new Vector3Int(x,y,z); var center=((Vector3)cell+Vector3.one*.5f)*size;
                if (inside(center)) cells[cell]=colour;
            }
        }
        public void Ellipsoid(Vector3 center, Vector3 radius, int colour, Quaternion rotation)
        {
            // The largest radius bounds the ellipsoid under any rotation. Points are turned back
            // into its frame and divided per axis, reducing the test to the unit sphere.
            var inv=Quaternion.Inverse(rotation); float limit=Mathf.Max(radius.x,Mathf.Max(radius.y,radius.z));
            Fill(center-Vector3.one*limit, center+Vector3.one*limit, colour, p=>{ var q=inv*(p-center); q=new Vector3(q.x/radius.x,q.y/radius.y,q.z/radius.z); return q.sqrMagnitude<=1; });
        }
        public void Ellipsoid(Vector3 center, Vector3 radius, int colour) => Ellipsoid(center,radius,colour,Quaternion.identity);
        public void Segment(Vector3 a, Vector3 b, float rA, float rB, int colour)
        {
            float m=Mathf.Max(rA,rB); var d=b-a; float len2=d.sqrMagnitude;
            // Tapered capsule: t is the clamped projection onto a→b, the radius is interpolated
            // along it, and the clamping gives rounded end caps. A near-zero segment becomes a
            // sphere of radius rA at a.
            Fill(Vector3.Min(a,b)-Vector3.one*m, Vector3.Max(a,b)+Vector3.one*m, colour, p=>{ float t=len2<1e-6f?0:Mathf.Clamp01(Vector3.Dot(p-a,d)/len2); float r=Mathf.Lerp(rA,rB,t); return (p-a-t*d).sqrMagnitude<=r*r; });
        }
        public void Ring(Vector3 center, float radius, float thickness, int colour)
        {
            var limit=new Vector3(radius+thickness,radius+thickness,thickness);
            // Torus around the z axis: r is the in-plane distance from the centre circle, and the
            // point is inside when its distance to that circle is within thickness.
            Fill(center-limit,center+limit,colour,p=>{ var q=p-center; float r=Mathf.Sqrt(q.x*q.x+q.y*q.y)-radius; return r*r+q.z*q.z<=thickness*thickness; });
        }
        public Mesh ToMesh(string name, int paletteSize)
        {
            var vertices=new List<Vector3>(); var normals=new List<Vector3>(); var triangles=new List<int>[paletteSize];
            for (int m=0;m<paletteSize;m++) triangles[m]=new List<int>();
            foreach (var cell in cells)
            {
                foreach (var d in Directions)
                {
                    if (cells.ContainsKey(cell.Key+d)) continue;
                    // Faces with a y normal use x as their first tangent and all others use y, so
                    // the cross product never collapses to zero.
                    var n=(Vector3)d; var side=Mathf.Abs(n.y)>.5f ? Vector3.right : Vector3.up; var up=Vector3.Cross(n,side);
                    var center=((Vector3)cell.Key+Vector3.one*.5f+n*.5f)*size; side*=size*.5f; up*=size*.5f;
                    int start=vertices.Count;
                    vertices.Add(center-side-up); vertices.Add(center+side-up); vertices.Add(center+side+up); vertices.Add(center-side+up);
                    for (int i=0;i<4;i++) normals.Add(n);
                    var t=triangles[cell.Value];
                    t.Add(start); t.Add(start+1); t.Add(start+2); t.Add(start); t.Add(start+2); t.Add(start+3);
                }
            }
            // 32-bit indices are needed because fine voxel sizes easily pass the 65,535-vertex
            // limit of 16-bit meshes.
            var mesh=new Mesh { name=name, indexFormat=UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(vertices); mesh.SetNormals(normals); mesh.subMeshCount=paletteSize;
            for (int m=0;m<paletteSize;m++) mesh.SetTriangles(triangles[m],m);
            mesh.RecalculateBounds(); return mesh;
        }
    }
}
