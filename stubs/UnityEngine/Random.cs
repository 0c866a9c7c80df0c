// Stand-in for Unity: UnityEngine.Random, one static seeded xorshift128 generator. The player
// calls InitState with a fixed seed at each start, so runs repeat.
namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static Random() => InitState(0);

        public static void InitState(int seed)
        {
            uint z = (uint)seed;
            s0 = Mix(ref z); s1 = Mix(ref z); s2 = Mix(ref z); s3 = Mix(ref z);
        }
        static uint Mix(ref uint z)
        {
            z += 0x9E3779B9u;
            uint v = z; v = (v ^ v >> 16) * 0x85EBCA6Bu; v = (v ^ v >> 13) * 0xC2B2AE35u; v ^= v >> 16;
            return v == 0 ? 1u : v;
        }
        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>0..1, both ends included.</summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        /// <summary>min..max, both ends included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
