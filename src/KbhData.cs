/*
 * The Copenhagen course's road tables, in the nineteen arrays LandSet.UseKbh copies into LD. This
 * edition has no Copenhagen data, so every array is empty.
 */

/// <summary>Københavnerbanens vejtabeller (tomme i denne udgave).</summary>
public static class KbhData { public static float[] X=new float[0],Z=new float[0],H=new float[0],EL=new float[0],ER=new float[0],PLA=new float[0],PLB=new float[0],PRA=new float[0],PRB=new float[0],CB=new float[0],KL=new float[0],MS=new float[0],NR=new float[0],NRO=new float[0],PK=new float[0],ZB=new float[0],BA=new float[0],MA=new float[0],HT=new float[0]; }
