// Stand-in for UnityEngine.Random (UnityEngine.CoreModule): a seedable xorshift128 generator with Unity's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { internal uint s0, s1, s2, s3; }

        static State st = Seeded(Environment.TickCount ^ (int)DateTime.Now.Ticks);
        static int lastSeed;

        static State Seeded(int seed)
        {
            lastSeed = seed;
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            return s;
        }
        static uint Next()
        {
            uint t = st.s0 ^ (st.s0 << 11);
            st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
            st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
            return st.s3;
        }
        static float NextFloat() => (Next() & 0x7FFFFF) / 8388607f; // [0, 1] inclusive

        public static void InitState(int seed) { st = Seeded(seed); }

        public static float value => NextFloat();
        public static float Range(float min, float max) => min + (max - min) * NextFloat();
        // max is exclusive; with min > max the result lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            long span = (long)max - min;
            long off = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? min + off : min - off);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = NextFloat() * 2f * Mathf.PI, r = Mathf.Sqrt(NextFloat());
                return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = NextFloat() * 2f - 1f, a = NextFloat() * 2f * Mathf.PI, r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(NextFloat(), 1.0 / 3.0);
    }
}
