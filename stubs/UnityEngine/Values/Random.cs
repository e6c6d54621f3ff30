// Part of the stand-in for the UnityEngine engine.
namespace UnityEngine
{
    // The engine's shared random number generator.
    public static class Random
    {
        static int s_seed = System.Environment.TickCount;
        static System.Random s_random = new System.Random(s_seed);

        public static int seed
        {
            get { return s_seed; }
            set { s_seed = value; s_random = new System.Random(value); }
        }

        // 0..1, both ends included.
        public static float value => (float)(s_random.Next() / (double)(int.MaxValue - 1));

        // min..max, both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // min included, max excluded; min when they are equal.
        public static int Range(int min, int max)
        {
            if (min < max) return s_random.Next(min, max);
            return min > max ? min - s_random.Next(min - max) : min;
        }

        // A point in the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
