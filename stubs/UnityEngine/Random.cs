// Part of the Unity stand-in: UnityEngine.Random, a seedable deterministic random source (default seed 0).
namespace UnityEngine
{
    public static class Random
    {
        private static int s_seed;
        private static System.Random s_rng = new System.Random(0);

        public static int seed
        {
            get { return s_seed; }
            set { s_seed = value; s_rng = new System.Random(value); }
        }

        // 0..1, both ends included (Next() is 0..int.MaxValue - 1).
        public static float value => (float)(s_rng.Next() / (double)(int.MaxValue - 1));

        // Between min and max; also works with min > max.
        public static float Range(float min, float max) => min + (max - min) * value;

        // max exclusive; min when the range is empty.
        public static int Range(int min, int max) => min >= max ? min : s_rng.Next(min, max);
    }
}
