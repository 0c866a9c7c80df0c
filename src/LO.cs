/*
 * Static holders of public arrays and a few scalar settings, each array starting empty rather than
 * null, so reading code sees zero length until data is assigned. Nothing here fills them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.InputSystem;

/// <summary>
/// LD keeps FinishX and FinishZ as scalars beside nineteen float arrays, all initially of length
/// zero.
/// </summary>
public static class LD { public static float FinishX, FinishZ; public static float[] X=new float[0],Z=new float[0],H=new float[0],EL=new float[0],ER=new float[0],PLA=new float[0],PLB=new float[0],PRA=new float[0],PRB=new float[0],CB=new float[0],KL=new float[0],MS=new float[0],NR=new float[0],NRO=new float[0],PK=new float[0],ZB=new float[0],BA=new float[0],MA=new float[0],HT=new float[0]; }

/// <summary>
/// LA pairs string, int and float arrays, each starting empty.
/// </summary>
public static class LA { public static string[] Names=new string[0], MidArm=new string[0]; public static int[] Start=new int[0], Count=new int[0], Mid=new int[0], MidRuns=new int[0]; public static float[] X=new float[0], Z=new float[0], L=new float[0], R=new float[0], Y=new float[0]; }

/// <summary>
/// LX holds arm-name arrays alongside float arrays and OneWay, all initially empty.
/// </summary>
public static class LX { public static string[] IslandArm=new string[0], BumpArm=new string[0], TmoArm=new string[0], MedianArm=new string[0], RailArm=new string[0]; public static float[] Island=new float[0],Bump=new float[0],Tmo=new float[0],Median=new float[0],Rail=new float[0]; public static string[] OneWay=new string[0]; }
public static class LJ { public static TierenJunctions.J[] All=new TierenJunctions.J[0]; }
/// <summary>
/// LM.G starts at 4; Place and Data start empty.
/// </summary>
public static class LM { public static int G=TierenModels.G; public static TierenModels.P[] Place=new TierenModels.P[0]; public static string[] Data=new string[0]; }
public static class LV { public static float[] T=new float[0],H=new float[0]; }
/// <summary>
/// LS.Px starts at 0.025; All starts empty.
/// </summary>
public static class LS { public static float Px=TierenSigns.Px; public static TierenSigns.S[] All=new TierenSigns.S[0]; }
public static class LK { public static float[] Signals=new float[0],Marks=new float[0],Barriers=new float[0],Marshals=new float[0],Island=new float[0]; }
