/*
 * A plain record class S that keeps a sign's Name, X, Z, NX, NZ, Bottom, Front and Back values,
 * all set together by its single constructor.
 */
using UnityEngine;

public static partial class TierenSigns
{
    public class S
    {
        public string Name;
        public float X, Z;
        public float NX, NZ;
        public float Bottom;
        public string Front;
        public string Back;
        public S(string name, float x, float z, float nx, float nz, float bottom, string front, string back)
        {
            Name = name; X = x; Z = z; NX = nx; NZ = nz;
            Bottom = bottom; Front = front; Back = back;
        }
    }
}
