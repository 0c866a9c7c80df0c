/*
 * Holds the fixed geometry and colour tables of VoxelWorld and three shared list buffers.
 * Everything is static, so every VoxelWorld instance reads the same objects, and the initializers
 * run once, in textual order, when the type is first touched. There are no methods here, and the
 * data comes in a few fixed shapes. Segments are Vector4 values (start x, start y, end x, end y)
 * with widths in a parallel float array at the same index. Outlines are Vector2 arrays, either
 * closed rings whose last point repeats the first or open polylines, and flat float arrays pack
 * records in fixed-size groups. Readonly fixes only the references: array elements and list
 * contents stay writable, and a change made at run time is seen by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class VoxelWorld : MonoBehaviour
{
    /// <summary>
    /// One static List of Vector3 shared by every VoxelWorld instance. The readonly reference never
    /// changes, but its contents persist between uses, so entries from an earlier fill stay unless
    /// the list is cleared first. With Unity's domain reload turned off, they even carry over from
    /// one play session to the next.
    /// </summary>
    static readonly List<Vector3> V = new List<Vector3>();
    /// <summary>
    /// Follows the same sharing and lifetime rules as V. Its Color32 values hold one byte per
    /// channel, four bytes in all, against sixteen for a float Color.
    /// </summary>
    static readonly List<Color32> Cc = new List<Color32>();
    /// <summary>
    /// Follows the same static sharing rules as V and Cc. A List&lt;int&gt; gives no protection
    /// against concurrent writers, so two fills running at once would interleave their entries.
    /// </summary>
    static readonly List<int> I = new List<int>();

    /// <summary>
    /// Fully opaque brown given as byte channels: 112, 76 and 46 out of 255 come to about (0.44,
    /// 0.30, 0.18, 1) as a float Color.
    /// </summary>
    static readonly Color32 Dirt = new Color32(112, 76, 46, 255);

    // ---------------- Søndermarken: Plaza og stier ----------------
    static readonly Vector2 SmPlaza   = new Vector2(-42f, -444.5f);
    /// <summary>
    /// A single map point that is not part of any segment below. Its x of -67.5 falls between the
    /// two long southward segments at x = -81 and x = -31, 13.5 units from the first and 36.5 from
    /// the second. Its y of -588 lies within their span from -506 to -760.
    /// </summary>
    static readonly Vector2 SmCistern = new Vector2(-67.5f, -588f);

    /// <summary>
    /// Each Vector4 is one straight segment: x and y hold the start, z and w the end. The first
    /// four start at SmPlaza, so SmPlaza must stay declared above this array; static initializers
    /// run in textual order, and if the two were swapped those spokes would start at (0, 0).
    /// Segments 4 to 8 chain end to start, from (-177, -491) through (-120, -499), (-77, -502),
    /// (-19, -506) and (20, -497) to (47, -468). The last two keep x fixed and run 254 units, from
    /// y = -506 to -760. Example: spoke 0 runs from (-42, -444.5) to (-100, -479), length √(58² +
    /// 34.5²) ≈ 67.5.
    /// </summary>
    static readonly Vector4[] SmPaths = new Vector4[] {
        new Vector4(SmPlaza.x, SmPlaza.y, -100f, -479f),
        new Vector4(SmPlaza.x, SmPlaza.y, -48f, -503f),
        new Vector4(SmPlaza.x, SmPlaza.y, -12f, -495f),
        new Vector4(SmPlaza.x, SmPlaza.y, 10f, -460f),
        new Vector4(-177f, -491f, -120f, -499f),
        new Vector4(-120f, -499f, -77f, -502f),
        new Vector4(-77f, -502f, -19f, -506f),
        new Vector4(-19f, -506f, 20f, -497f),
        new Vector4(20f, -497f, 47f, -468f),
        new Vector4(-81f, -506f, -81f, -760f),
        new Vector4(-31f, -506f, -31f, -760f),
    };
    /// <summary>
    /// SmPathW[i] is the width of SmPaths[i]. Both arrays hold 11 entries, so a segment added there
    /// without a width here makes a read at its index throw IndexOutOfRangeException. The four
    /// plaza spokes get 3.5, the five chained segments 4 and the two long straight ones 3.
    /// </summary>
    static readonly float[] SmPathW = new float[] { 3.5f, 3.5f, 3.5f, 3.5f, 4f, 4f, 4f, 4f, 4f, 3f, 3f };

    // ---------------- Kirkegården: nord og syd ----------------
    static readonly Vector2[] KgNord = new Vector2[] { new Vector2(-546.4f, -340.6f), new Vector2(-542.6f, -340.7f), new Vector2(-535.5f, -340.9f), new Vector2(-515.5f, -341.5f), new Vector2(-504.5f, -342.4f), new Vector2(-504.3f, -341.1f), new Vector2(-498.6f, -341.6f), new Vector2(-498.6f, -342.5f), new Vector2(-481.9f, -344.6f), new Vector2(-479.5f, -344.6f), new Vector2(-477.8f, -343.7f), new Vector2(-476.4f, -341.8f), new Vector2(-470.1f, -315.4f), new Vector2(-460.2f, -274.9f), new Vector2(-453.2f, -245.9f), new Vector2(-451.1f, -236.6f), new Vector2(-452.3f, -235.6f), new Vector2(-445.5f, -207f), new Vector2(-436.8f, -172.4f), new Vector2(-427.7f, -134.3f), new Vector2(-427.5f, -133.2f), new Vector2(-422.1f, -110.9f), new Vector2(-421.9f, -109.9f), new Vector2(-421.4f, -107.1f), new Vector2(-414.4f, -71.6f), new Vector2(-413.9f, -68.7f), new Vector2(-413.1f, -65.6f), new Vector2(-427.9f, -40.3f), new Vector2(-442.8f, -30.5f), new Vector2(-458.9f, -29.8f), new Vector2(-461.7f, -29.7f), new Vector2(-483.6f, -30.2f), new Vector2(-483.6f, -30.6f), new Vector2(-493.8f, -30.8f), new Vector2(-493.7f, -30.1f), new Vector2(-499.9f, -28.8f), new Vector2(-504.6f, -28.6f), new Vector2(-534.2f, -27.8f), new Vector2(-534.2f, -28.3f), new Vector2(-538.2f, -28.3f), new Vector2(-538.1f, -27.7f), new Vector2(-556.4f, -27.2f), new Vector2(-556.4f, -28.1f), new Vector2(-561.7f, -27.9f), new Vector2(-561.7f, -27.1f), new Vector2(-572.9f, -26.8f), new Vector2(-574.5f, -26.7f), new Vector2(-576.1f, -26.7f), new Vector2(-577.9f, -26.6f), new Vector2(-581.1f, -26.5f), new Vector2(-589.6f, -26.3f), new Vector2(-590.3f, -26.2f), new Vector2(-593.3f, -26.1f), new Vector2(-594.9f, -26.1f), new Vector2(-610.1f, -25.6f), new Vector2(-612.2f, -25.6f), new Vector2(-613.8f, -25.5f), new Vector2(-632.5f, -24.9f), new Vector2(-644.9f, -24.7f), new Vector2(-644.9f, -24.9f), new Vector2(-647.5f, -24.8f), new Vector2(-647.5f, -24.6f), new Vector2(-649.6f, -24.4f), new Vector2(-652.1f, -24.3f), new Vector2(-656.1f, -24.3f), new Vector2(-667.7f, -24.2f), new Vector2(-667.6f, -24.5f), new Vector2(-672f, -24.5f), new Vector2(-672f, -24.1f), new Vector2(-715.8f, -23.1f), new Vector2(-728.4f, -22.7f), new Vector2(-728.3f, -23.1f), new Vector2(-738f, -22.9f), new Vector2(-738f, -22.4f), new Vector2(-765.3f, -21.9f), new Vector2(-765.4f, -22.6f), new Vector2(-777.9f, -21.6f), new Vector2(-778f, -21.3f), new Vector2(-809f, -20.2f), new Vector2(-812f, -20.2f), new Vector2(-812.3f, -20.2f), new Vector2(-814f, -20.2f), new Vector2(-814.5f, -20.2f), new Vector2(-835.2f, -19.5f), new Vector2(-850.7f, -18.8f), new Vector2(-851.6f, -23.2f), new Vector2(-853.1f, -23.2f), new Vector2(-853.9f, -23.1f), new Vector2(-855.4f, -23.1f), new Vector2(-855.4f, -25.6f), new Vector2(-913.6f, -24f), new Vector2(-923.7f, -23.2f), new Vector2(-929.3f, -23.2f), new Vector2(-947.5f, -50.2f), new Vector2(-973.9f, -88.7f), new Vector2(-973.4f, -89.2f), new Vector2(-972.1f, -90.7f), new Vector2(-970.2f, -92.2f), new Vector2(-968.6f, -93.3f), new Vector2(-964.8f, -96.4f), new Vector2(-964.9f, -140.6f), new Vector2(-965f, -174.7f), new Vector2(-1013.3f, -175.1f), new Vector2(-1013.6f, -161.3f), new Vector2(-1013.2f, -157.8f), new Vector2(-1013.9f, -157f), new Vector2(-1015.6f, -155f), new Vector2(-1017.3f, -153.5f), new Vector2(-1018.1f, -152.6f), new Vector2(-1020.7f, -156.4f), new Vector2(-1021f, -164.7f), new Vector2(-1024.7f, -167.6f), new Vector2(-1024.1f, -221.8f), new Vector2(-1023.6f, -321.2f), new Vector2(-1019.2f, -321.3f), new Vector2(-1014.4f, -321.4f), new Vector2(-1012.8f, -321.4f), new Vector2(-953.8f, -323.8f), new Vector2(-938.6f, -324.3f), new Vector2(-930.4f, -324.6f), new Vector2(-927.5f, -324.8f), new Vector2(-911f, -325.1f), new Vector2(-909.4f, -325.2f), new Vector2(-906.4f, -325.2f), new Vector2(-900.8f, -325.2f), new Vector2(-854.8f, -326.6f), new Vector2(-853f, -264.1f), new Vector2(-787f, -265.8f), new Vector2(-769.3f, -266.3f), new Vector2(-769.9f, -290f), new Vector2(-745.6f, -291f), new Vector2(-727.2f, -291.8f), new Vector2(-727.5f, -332.8f), new Vector2(-714.4f, -335.4f), new Vector2(-686.5f, -336.4f), new Vector2(-664.2f, -337.1f), new Vector2(-660.3f, -337.2f), new Vector2(-605.4f, -339f), new Vector2(-546.4f, -340.6f) };

    /// <summary>
    /// Closed ring of 53 points whose last point repeats the first, (-884.7, -364.5), so walking it
    /// as a wrap-around ring adds one zero-length closing edge; KgNord above is closed the same way
    /// at (-546.4, -340.6). This ring's y values run from -346.5 to -618.2, while KgNord never goes
    /// below y = -344.6. The two outlines therefore share no y range, and no point can lie inside
    /// both. In x this one spans -881.5 to -1170.
    /// </summary>
    static readonly Vector2[] KgSyd = new Vector2[] { new Vector2(-884.7f, -364.5f), new Vector2(-882.2f, -353.9f), new Vector2(-881.5f, -351.3f), new Vector2(-910f, -350.5f), new Vector2(-946.3f, -349.4f), new Vector2(-991.9f, -348f), new Vector2(-1013.9f, -347.5f), new Vector2(-1021.6f, -347.2f), new Vector2(-1043.2f, -346.5f), new Vector2(-1043.2f, -349.2f), new Vector2(-1043.7f, -369f), new Vector2(-1035.3f, -369.4f), new Vector2(-1035.6f, -398.1f), new Vector2(-1037.7f, -453.6f), new Vector2(-1043.8f, -453.5f), new Vector2(-1046.1f, -455.3f), new Vector2(-1099.1f, -453.8f), new Vector2(-1160.5f, -452.2f), new Vector2(-1160.4f, -466.5f), new Vector2(-1160.3f, -485.4f), new Vector2(-1163.8f, -510.9f), new Vector2(-1163.9f, -511.4f), new Vector2(-1164.3f, -511.4f), new Vector2(-1164.7f, -514.9f), new Vector2(-1166.3f, -531.2f), new Vector2(-1164.2f, -531.5f), new Vector2(-1165.3f, -539.9f), new Vector2(-1167.5f, -539.6f), new Vector2(-1167.4f, -542.3f), new Vector2(-1168.1f, -548f), new Vector2(-1168.2f, -548.2f), new Vector2(-1170f, -561.7f), new Vector2(-1145.3f, -562.7f), new Vector2(-1146.8f, -618.2f), new Vector2(-1135.5f, -617.2f), new Vector2(-1134.1f, -617f), new Vector2(-1121f, -615.7f), new Vector2(-1118f, -617.8f), new Vector2(-1068.6f, -613.6f), new Vector2(-1025f, -609.7f), new Vector2(-979f, -605.7f), new Vector2(-934.2f, -602f), new Vector2(-932.5f, -601.8f), new Vector2(-921.6f, -600.6f), new Vector2(-915f, -555.4f), new Vector2(-906.2f, -499.8f), new Vector2(-903.3f, -480.7f), new Vector2(-900.7f, -462.5f), new Vector2(-897.9f, -444.7f), new Vector2(-895f, -425.8f), new Vector2(-894.2f, -425.7f), new Vector2(-891.9f, -410.8f), new Vector2(-884.7f, -364.5f) };

    // ---------------- Damhus ----------------
    static readonly Vector2[] Damhus = new Vector2[] { new Vector2(-3029.5f, 419f), new Vector2(-3035.8f, 425.8f), new Vector2(-3040f, 431f), new Vector2(-3045.7f, 442f), new Vector2(-3057.6f, 462.9f), new Vector2(-3073.2f, 491.2f), new Vector2(-3082.3f, 507f), new Vector2(-3087.3f, 516.3f), new Vector2(-3090.5f, 521.6f), new Vector2(-3097.4f, 534.7f), new Vector2(-3103.7f, 545.6f), new Vector2(-3107.5f, 552.6f), new Vector2(-3110.8f, 557.6f), new Vector2(-3114.9f, 562.8f), new Vector2(-3117.8f, 565.8f), new Vector2(-3122.9f, 570f), new Vector2(-3136.2f, 580f), new Vector2(-3148f, 589.3f), new Vector2(-3162.9f, 600.1f), new Vector2(-3175.1f, 609.7f), new Vector2(-3197.1f, 625.5f), new Vector2(-3207.1f, 633.3f), new Vector2(-3213.8f, 638.1f), new Vector2(-3217.7f, 641.8f), new Vector2(-3225.8f, 650.4f), new Vector2(-3232.9f, 657.1f), new Vector2(-3242.7f, 667.3f), new Vector2(-3246.9f, 671.8f), new Vector2(-3248.6f, 673.3f), new Vector2(-3249.6f, 673.9f), new Vector2(-3250.7f, 674.1f), new Vector2(-3251.7f, 674.2f), new Vector2(-3252.8f, 674.1f), new Vector2(-3254.1f, 673.9f), new Vector2(-3258.6f, 672.6f), new Vector2(-3265.4f, 670.3f), new Vector2(-3280f, 665f), new Vector2(-3280.9f, 664.8f), new Vector2(-3283.1f, 664.1f), new Vector2(-3284.6f, 663.6f), new Vector2(-3298.5f, 658.7f), new Vector2(-3304.1f, 656.7f), new Vector2(-3312.6f, 653.8f), new Vector2(-3328.1f, 648.3f), new Vector2(-3335.8f, 645.4f), new Vector2(-3343.5f, 642.3f), new Vector2(-3366.3f, 634f), new Vector2(-3376.4f, 630.4f), new Vector2(-3384.3f, 627.9f), new Vector2(-3385.2f, 627.6f), new Vector2(-3392.4f, 624.9f), new Vector2(-3401.7f, 621.3f), new Vector2(-3421.2f, 614.2f), new Vector2(-3439.6f, 607.2f), new Vector2(-3446.7f, 604.9f), new Vector2(-3451.6f, 602.8f), new Vector2(-3460.7f, 599.8f), new Vector2(-3460.9f, 599.7f), new Vector2(-3467.3f, 597.4f), new Vector2(-3470.2f, 596.3f), new Vector2(-3486.7f, 589.3f), new Vector2(-3491.8f, 587.3f), new Vector2(-3496.2f, 585.8f), new Vector2(-3498.8f, 584.6f), new Vector2(-3500.2f, 583.8f), new Vector2(-3501.3f, 582.9f), new Vector2(-3502.7f, 580.9f), new Vector2(-3503.1f, 580.5f), new Vector2(-3503.6f, 579.6f), new Vector2(-3504.2f, 578f), new Vector2(-3504f, 576.7f), new Vector2(-3503.1f, 572.6f), new Vector2(-3502.3f, 569.2f), new Vector2(-3500.3f, 562.1f), new Vector2(-3497.8f, 555f), new Vector2(-3494f, 545.5f), new Vector2(-3476.7f, 504.3f), new Vector2(-3471.3f, 490.1f), new Vector2(-3458.5f, 453.4f), new Vector2(-3454.4f, 441.3f), new Vector2(-3450.5f, 428.9f), new Vector2(-3448.7f, 424.4f), new Vector2(-3443.3f, 416.8f), new Vector2(-3425.5f, 395.3f), new Vector2(-3400.3f, 365.7f), new Vector2(-3392.2f, 355.3f), new Vector2(-3369.6f, 322.5f), new Vector2(-3357.2f, 305.5f), new Vector2(-3348.2f, 292.7f), new Vector2(-3341f, 282f), new Vector2(-3336.9f, 275.2f), new Vector2(-3335.5f, 271.3f), new Vector2(-3334.1f, 259.1f), new Vector2(-3332.9f, 245.1f), new Vector2(-3330.7f, 224f), new Vector2(-3328.9f, 201.7f), new Vector2(-3328.2f, 196f), new Vector2(-3326.1f, 186.9f), new Vector2(-3323.2f, 178.8f), new Vector2(-3317f, 163.1f), new Vector2(-3311.5f, 150.3f), new Vector2(-3305f, 133.5f), new Vector2(-3296.4f, 109.2f), new Vector2(-3292.8f, 103.3f), new Vector2(-3289.8f, 80.9f), new Vector2(-3289f, 71.5f), new Vector2(-3287.3f, 35.5f), new Vector2(-3286.3f, 24.4f), new Vector2(-3285.6f, 13.2f), new Vector2(-3282.5f, -15.8f), new Vector2(-3277.2f, -56.3f), new Vector2(-3276.1f, -62.7f), new Vector2(-3274.1f, -69f), new Vector2(-3271.6f, -74.5f), new Vector2(-3267.2f, -82.5f), new Vector2(-3253.7f, -103.9f), new Vector2(-3249.6f, -111.1f), new Vector2(-3244.9f, -118.6f), new Vector2(-3241.1f, -125.1f), new Vector2(-3238.4f, -131f), new Vector2(-3235.4f, -138.9f), new Vector2(-3232.1f, -149.5f), new Vector2(-3226.5f, -167.1f), new Vector2(-3225.5f, -170.2f), new Vector2(-3220.6f, -184.5f), new Vector2(-3219.2f, -187.9f), new Vector2(-3217.3f, -191.8f), new Vector2(-3216f, -193.8f), new Vector2(-3209.8f, -200.8f), new Vector2(-3198.8f, -212.6f), new Vector2(-3193.5f, -217.7f), new Vector2(-3187.8f, -222.4f), new Vector2(-3184.9f, -224.3f), new Vector2(-3177.1f, -229.6f), new Vector2(-3169.9f, -233.4f), new Vector2(-3166.6f, -234.9f), new Vector2(-3151.5f, -239.9f), new Vector2(-3122.5f, -249.1f), new Vector2(-3109.1f, -253f), new Vector2(-3108.3f, -253.1f), new Vector2(-3091.2f, -253.9f), new Vector2(-3080.5f, -254.5f), new Vector2(-3059.1f, -254.9f), new Vector2(-3048.9f, -255.2f), new Vector2(-3013f, -256.9f), new Vector2(-2991.6f, -257.4f), new Vector2(-2968.8f, -258.2f), new Vector2(-2955.6f, -258.4f), new Vector2(-2909.2f, -259.7f), new Vector2(-2873.5f, -261f), new Vector2(-2844.1f, -261.9f), new Vector2(-2827.6f, -262.5f), new Vector2(-2817.8f, -263.2f), new Vector2(-2816.6f, -263.2f), new Vector2(-2808.2f, -261.7f), new Vector2(-2787.1f, -255.1f), new Vector2(-2777f, -251.4f), new Vector2(-2770.8f, -248.7f), new Vector2(-2765.3f, -246.5f), new Vector2(-2760.9f, -244.3f), new Vector2(-2757.7f, -243.4f), new Vector2(-2747.1f, -236.1f), new Vector2(-2743.3f, -232.4f), new Vector2(-2738f, -227.8f), new Vector2(-2730.6f, -220.4f), new Vector2(-2711.1f, -198.9f), new Vector2(-2703.9f, -193.8f), new Vector2(-2693.8f, -187.4f), new Vector2(-2671.5f, -175.7f), new Vector2(-2659.2f, -170.3f), new Vector2(-2648.4f, -164.6f), new Vector2(-2640.9f, -159.5f), new Vector2(-2632.5f, -151.8f), new Vector2(-2628.7f, -146.6f), new Vector2(-2628f, -145.4f), new Vector2(-2626.3f, -142.6f), new Vector2(-2625.5f, -140.6f), new Vector2(-2625f, -138.3f), new Vector2(-2624.6f, -136.7f), new Vector2(-2623.8f, -133.2f), new Vector2(-2622f, -120.7f), new Vector2(-2618f, -90.2f), new Vector2(-2608.9f, -12.5f), new Vector2(-2606.8f, 4.4f), new Vector2(-2600.9f, 57.5f), new Vector2(-2600.2f, 62f), new Vector2(-2598.3f, 67.2f), new Vector2(-2595.8f, 72f), new Vector2(-2587.5f, 85.3f), new Vector2(-2578.6f, 95.9f), new Vector2(-2565.8f, 109.7f), new Vector2(-2548.3f, 127.7f), new Vector2(-2533.5f, 143.4f), new Vector2(-2495.2f, 182.8f), new Vector2(-2486.8f, 191.7f), new Vector2(-2474.7f, 202.2f), new Vector2(-2466.7f, 208.1f), new Vector2(-2466.2f, 208.6f), new Vector2(-2465.9f, 209.4f), new Vector2(-2465.8f, 210.1f), new Vector2(-2466.2f, 211.2f), new Vector2(-2470.8f, 216.6f), new Vector2(-2472.2f, 218.1f), new Vector2(-2473.3f, 219.3f), new Vector2(-2478.3f, 224.6f), new Vector2(-2491.7f, 238.2f), new Vector2(-2500.9f, 247.6f), new Vector2(-2527.5f, 274.1f), new Vector2(-2530.5f, 276.8f), new Vector2(-2531.1f, 277.1f), new Vector2(-2532.6f, 277.4f), new Vector2(-2533.6f, 277.4f), new Vector2(-2534.5f, 277.2f), new Vector2(-2543.1f, 274f), new Vector2(-2543.4f, 273.9f), new Vector2(-2563.1f, 266.1f), new Vector2(-2580.7f, 258.7f), new Vector2(-2590.4f, 255f), new Vector2(-2599.5f, 251.2f), new Vector2(-2609.5f, 246.5f), new Vector2(-2618.7f, 242.8f), new Vector2(-2630.2f, 237.9f), new Vector2(-2647.8f, 227.1f), new Vector2(-2661.5f, 219f), new Vector2(-2677.4f, 208.9f), new Vector2(-2686.4f, 203.6f), new Vector2(-2706.2f, 191.4f), new Vector2(-2722.2f, 181.8f), new Vector2(-2724.2f, 180.3f), new Vector2(-2728f, 176f), new Vector2(-2732.9f, 169.6f), new Vector2(-2739.1f, 160.6f), new Vector2(-2743.9f, 153.1f), new Vector2(-2749.2f, 146.9f), new Vector2(-2753.2f, 141.5f), new Vector2(-2757.4f, 136.5f), new Vector2(-2761.5f, 132.3f), new Vector2(-2766.5f, 128.3f), new Vector2(-2774.8f, 122.3f), new Vector2(-2779.5f, 120.3f), new Vector2(-2787f, 117.8f), new Vector2(-2793.1f, 116f), new Vector2(-2802.3f, 114.6f), new Vector2(-2811.1f, 113.9f), new Vector2(-2818f, 113.7f), new Vector2(-2825.9f, 114.2f), new Vector2(-2837.9f, 115.6f), new Vector2(-2852.8f, 119.9f), new Vector2(-2858.9f, 122.3f), new Vector2(-2863.7f, 124.6f), new Vector2(-2870f, 128.3f), new Vector2(-2876.9f, 133.6f), new Vector2(-2883.2f, 138.9f), new Vector2(-2888.3f, 144.2f), new Vector2(-2892.7f, 148.9f), new Vector2(-2898.9f, 156.1f), new Vector2(-2907.4f, 167.8f), new Vector2(-2912.7f, 176.1f), new Vector2(-2915.9f, 182.4f), new Vector2(-2922.4f, 198.3f), new Vector2(-2926.4f, 210.1f), new Vector2(-2937f, 236.6f), new Vector2(-2942.2f, 251.8f), new Vector2(-2950.4f, 274f), new Vector2(-2959.7f, 303.1f), new Vector2(-2963.9f, 318.1f), new Vector2(-2968.1f, 331.2f), new Vector2(-2971.5f, 343.5f), new Vector2(-2973.9f, 350.9f), new Vector2(-2980.4f, 362.2f), new Vector2(-2986.3f, 369.9f), new Vector2(-3007.1f, 393.7f), new Vector2(-3016.3f, 403.6f), new Vector2(-3029.5f, 419f) };

    // ---------------- Zoologisk Museum ----------------
    static readonly Vector2[] ZooP1 = new Vector2[] { new Vector2(-168.31f, -417.9f), new Vector2(-168.09f, -418.33f), new Vector2(-168.14f, -419.24f), new Vector2(-168.48f, -422.08f), new Vector2(-168.69f, -423.62f), new Vector2(-168.89f, -424.97f), new Vector2(-169.8f, -431.31f), new Vector2(-170.19f, -432.38f), new Vector2(-170.69f, -432.93f), new Vector2(-171.48f, -433.51f), new Vector2(-172.19f, -433.56f), new Vector2(-182.01f, -431.23f), new Vector2(-185.78f, -430.63f), new Vector2(-186.15f, -430.41f), new Vector2(-186.26f, -430.27f), new Vector2(-186.18f, -429.72f), new Vector2(-183.15f, -427.78f), new Vector2(-180.07f, -425.81f), new Vector2(-195.72f, -422.39f), new Vector2(-202.97f, -426.99f), new Vector2(-206.44f, -425.99f), new Vector2(-208.08f, -425.52f), new Vector2(-208.42f, -425.42f), new Vector2(-201.43f, -421.02f), new Vector2(-220.48f, -417.01f), new Vector2(-231.1f, -414.85f), new Vector2(-255.52f, -409.15f), new Vector2(-261.2f, -413.1f), new Vector2(-261.81f, -413.83f), new Vector2(-266.82f, -412.57f), new Vector2(-268.29f, -412.2f), new Vector2(-268.96f, -412.03f), new Vector2(-268.53f, -409.66f), new Vector2(-294.11f, -403.75f), new Vector2(-324.72f, -397.16f), new Vector2(-325.72f, -398.97f), new Vector2(-325.93f, -399.08f), new Vector2(-326.66f, -398.59f), new Vector2(-328.12f, -396.44f), new Vector2(-328.14f, -396.11f), new Vector2(-328.26f, -393.71f), new Vector2(-328.08f, -392.66f), new Vector2(-327.88f, -391.46f) };
    /// <summary>
    /// Open polyline: its last point (-337.8, -389.75) differs from its first (-158.21, -419.44),
    /// and the same holds for ZooP1 above. Both run westward, from x ≈ -158/-168 to ≈ -328/-338.
    /// Near x = -268 this one sits at y = -420.86 against ZooP1's -412.57, about 8.3 units lower.
    /// It holds two consecutive points only 0.01 apart, (-143.22, -433.52) and (-143.21, -433.52),
    /// so any step direction taken there comes from a near-zero length.
    /// </summary>
    static readonly Vector2[] ZooP2 = new Vector2[] { new Vector2(-158.21f, -419.44f), new Vector2(-158.5f, -419.64f), new Vector2(-158.57f, -419.88f), new Vector2(-158.92f, -421.75f), new Vector2(-159.33f, -424.49f), new Vector2(-160.58f, -424.34f), new Vector2(-160.97f, -424.48f), new Vector2(-161.73f, -429.09f), new Vector2(-161.6f, -429.65f), new Vector2(-161.21f, -430.3f), new Vector2(-158.03f, -431.02f), new Vector2(-143.22f, -433.52f), new Vector2(-143.21f, -433.52f), new Vector2(-127.85f, -436.13f), new Vector2(-128.94f, -443.45f), new Vector2(-130.17f, -451.75f), new Vector2(-151.11f, -447.31f), new Vector2(-170.25f, -442.97f), new Vector2(-177.99f, -441.22f), new Vector2(-190.85f, -438.08f), new Vector2(-223.4f, -430.79f), new Vector2(-242.98f, -426.46f), new Vector2(-268.11f, -420.86f), new Vector2(-280.33f, -418.26f), new Vector2(-281.78f, -415.82f), new Vector2(-282.69f, -415.53f), new Vector2(-283.28f, -415.67f), new Vector2(-284.35f, -417.25f), new Vector2(-305.72f, -412.65f), new Vector2(-326.58f, -407.8f), new Vector2(-330.52f, -401.91f), new Vector2(-331.58f, -400.13f), new Vector2(-333.89f, -396.54f), new Vector2(-335f, -394.84f), new Vector2(-336.09f, -392.45f), new Vector2(-337.8f, -389.75f) };

    /// <summary>
    /// Small closed ring of 18 points, with its first point (451.5, -66.1) repeated at the end. It
    /// spans x 417.1 to 451.5 and y -73.5 to -63.5, a bounding box of about 34.4 by 10 units.
    /// </summary>
    static readonly Vector2[] KirkeP = new Vector2[] { new Vector2(451.5f, -66.1f), new Vector2(448.7f, -68.7f), new Vector2(446.2f, -70.4f), new Vector2(442.9f, -71.6f), new Vector2(437.3f, -72.7f), new Vector2(432f, -73.3f), new Vector2(423.5f, -73.5f), new Vector2(417.1f, -73.1f), new Vector2(417.4f, -71.1f), new Vector2(418.6f, -64.1f), new Vector2(428.2f, -63.5f), new Vector2(433.2f, -64.2f), new Vector2(433.2f, -66.5f), new Vector2(437.5f, -67.3f), new Vector2(441.1f, -67.1f), new Vector2(443.3f, -65.5f), new Vector2(443.2f, -64.7f), new Vector2(451.5f, -66.1f) };

    // ---------------- Facadefarver på Frederiksberg ----------------
    static readonly Color[] FbWall = new Color[] {
        new Color(.62f, .30f, .22f), new Color(.50f, .24f, .19f), new Color(.88f, .77f, .50f),
        new Color(.84f, .77f, .64f), new Color(.90f, .89f, .85f), new Color(.68f, .68f, .66f),
        new Color(.84f, .63f, .38f), new Color(.64f, .72f, .60f),
    };
    /// <summary>
    /// FbWall above has eight entries (indices 0 to 7) and this one four (0 to 3), so an index has
    /// to stay below the Length of the palette it is read from: 5 is valid for FbWall but throws
    /// here. The three-argument Color constructor sets alpha to 1, so every entry is opaque. This
    /// palette's third entry, (.62, .30, .22), is the same colour as FbWall's first.
    /// </summary>
    static readonly Color[] FbVilla = new Color[] {
        new Color(.93f, .92f, .88f), new Color(.90f, .80f, .55f), new Color(.62f, .30f, .22f), new Color(.86f, .82f, .74f),
    };
    /// <summary>
    /// Two opaque roof colours, a dark grey and a reddish brown, at indices 0 and 1. Converted to
    /// byte channels they come to about (87, 79, 77) and (143, 69, 51).
    /// </summary>
    static readonly Color[] FbRoof = new Color[] { new Color(.34f, .31f, .30f), new Color(.56f, .27f, .20f) };

    /// <summary>
    /// Three identifier strings in a readonly array. The reference cannot be rebound, but each
    /// element can still be reassigned at run time.
    /// </summary>
    static readonly string[] Raadhus7Skjul = new string[] { "Hf_032390", "Hf_032389", "Hf_680014" };
    /// <summary>
    /// Flat array read in triples: indices 3k and 3k+1 are a position, and 3k+2 is 1, 2 or 3. It
    /// holds 57 floats, 19 triples, so its length must stay a multiple of three or the last record
    /// is cut short. Group 1 is two columns of four, 2.5 apart in x and about 3.5 apart along each
    /// column. Group 2 is a row of five about 6 apart, and group 3 is three pairs about 2 apart.
    /// Example: triple 8 starts at index 24 and reads (0.31, 463.49, 2), the first of group 2.
    /// Whole numbers up to 3 are exact in a float, so casting the third value to int gives 1, 2 or
    /// 3 with no rounding error.
    /// </summary>
    static readonly float[] CafeBorde = new float[] {
        -835.11f, 434.09f, 1, -835.26f, 437.58f, 1, -835.42f, 441.08f, 1, -835.58f, 444.58f, 1,
        -832.61f, 434.20f, 1, -832.77f, 437.70f, 1, -832.93f, 441.19f, 1, -833.08f, 444.69f, 1,
        0.31f, 463.49f, 2, 6.25f, 462.55f, 2, 12.20f, 461.65f, 2, 18.16f, 460.75f, 2, 24.10f, 459.82f, 2,
        103.98f, 418.50f, 3, 103.44f, 416.58f, 3, 109.78f, 416.99f, 3, 109.25f, 415.06f, 3,
        115.74f, 416.00f, 3, 115.20f, 414.07f, 3,
    };
    // Hus på Pileallé: navn, husets midte (C), et punkt foran mod vejen (F) og retningen D fra F ind mod C
    class PileHus
    {
        public string Name; public float Cx, Cz, Fx, Fz, Dx, Dz;
        public PileHus(string name, float cx, float cz, float fx, float fz, float dx, float dz)
        { Name = name; Cx = cx; Cz = cz; Fx = fx; Fz = fz; Dx = dx; Dz = dz; }
    }
    /// <summary>
    /// Each constructor call passes a name, two points and a unit vector, and in every row the
    /// vector equals the direction from the second point to the first. Example: row 0 gives (412.75
    /// − 405.84, −133.03 + 131.89) = (6.91, −1.14), length ≈ 7.00, which normalises to (0.987,
    /// −0.163) and matches (.9868, −.1622). Nothing here derives the vector from the points, so
    /// editing a point leaves its vector as it was. In the first twelve rows the first point has
    /// the larger x and the vector points toward +x; the last ten are mirrored, with the vector
    /// toward −x. Within each group the rows run by falling y. Names repeat (PileAlleHaek three
    /// times, PileAlleVilla twice), so a name does not pick out a single row.
    /// </summary>
    static readonly PileHus[] PileHuse = new PileHus[] {
        new PileHus("PileAlle4", 412.75f, -133.03f, 405.84f, -131.89f, .9868f, -.1622f),
        new PileHus("PileAlleMurstenshus", 409.35f, -151.66f, 403.93f, -150.75f, .9862f, -.1654f),
        new PileHus("PileAlle3", 409.66f, -174.85f, 401.28f, -173.44f, .9860f, -.1666f),
        new PileHus("PileAlle6", 403.51f, -215.58f, 394.63f, -214.09f, .9861f, -.1660f),
        new PileHus("PileAlleVilla", 396.58f, -252.00f, 388.69f, -250.67f, .9861f, -.1662f),
        new PileHus("PileAlleVilla", 393.01f, -274.15f, 385.12f, -272.83f, .9861f, -.1660f),
        new PileHus("PileAlleBlok", 404.60f, -299.51f, 381.92f, -295.70f, .9861f, -.1659f),
        new PileHus("PileAlleJacobysHjoerne", 383.25f, -340.85f, 370.59f, -337.89f, .9737f, -.2280f),
        new PileHus("PileAlleRoedBlok", 371.81f, -375.45f, 364.92f, -374.20f, .9838f, -.1793f),
        new PileHus("PileAlleCreme", 366.33f, -409.34f, 359.42f, -408.21f, .9870f, -.1609f),
        new PileHus("PileAlleRoedKarnap", 361.90f, -436.93f, 355.00f, -435.74f, .9854f, -.1704f),
        new PileHus("PileAlleHjoerneSyd", 358.79f, -456.98f, 351.86f, -456.01f, .9904f, -.1381f),
        new PileHus("PileAlle1", 381.29f, -111.42f, 391.16f, -113.05f, -.9866f, .1632f),
        new PileHus("PileAlleHaek", 376.48f, -145.26f, 383.87f, -146.50f, -.9861f, .1660f),
        new PileHus("PileAlleHaek", 369.63f, -185.06f, 377.03f, -186.30f, -.9862f, .1657f),
        new PileHus("PileAlleHaek", 363.06f, -224.85f, 370.46f, -226.10f, -.9861f, .1662f),
        new PileHus("PileAlleRoedhus", 354.65f, -261.47f, 364.51f, -263.13f, -.9861f, .1661f),
        new PileHus("PileAlleHansens", 354.40f, -299.95f, 359.83f, -300.86f, -.9861f, .1660f),
        new PileHus("PileAlleBede", 339.20f, -352.74f, 350.17f, -353.56f, -.9972f, .0748f),
        new PileHus("PileAlleP", 338.01f, -391.50f, 343.93f, -392.48f, -.9866f, .1633f),
        new PileHus("PileAlleRest2", 331.01f, -416.09f, 339.91f, -417.42f, -.9891f, .1472f),
        new PileHus("PileAlleRest3", 327.83f, -445.68f, 335.24f, -446.81f, -.9885f, .1510f),
    };
    /// <summary>
    /// The only public and the only non-readonly field here, so any code can read or overwrite it.
    /// Being static, it holds one value shared by every VoxelWorld instance rather than one per
    /// object. With Unity's domain reload disabled, a value written in one play session is still
    /// there in the next.
    /// </summary>
    public static string FarInfo = "";
}
