/*
 * The Copenhagen course's side roads in the layout of LA: names and runs per arm, points flattened
 * over all arms. LandSet.UseKbh and the Copenhagen builders read them; this edition has none, so
 * every array is empty.
 */

/// <summary>Københavnerbanens sideveje (tomme i denne udgave).</summary>
public static class KbhArms { public static string[] Names=new string[0], MidArm=new string[0]; public static int[] Start=new int[0], Count=new int[0], Mid=new int[0], MidRuns=new int[0]; public static float[] X=new float[0], Z=new float[0], L=new float[0], R=new float[0], Y=new float[0]; }
