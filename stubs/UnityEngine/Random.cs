// Stand-in for Unity's engine API: UnityEngine.Random (Range with int max exclusive / float max
// inclusive, value, InitState for a fixed seed).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get { return (float)(_random.Next(0, 0x1000001) / (double)0x1000000); }
        }

        /// <summary>An int in [min, max) (min if max &lt;= min).</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return _random.Next(min, max);
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }
    }
}
