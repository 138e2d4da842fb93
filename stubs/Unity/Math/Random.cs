// Stand-in for the Unity engine (UnityEngine.Random): a seedable random source (System.Random reseeded by seed).
namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed = System.Environment.TickCount;
		static System.Random s_Random = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			// Same seed, different sequence from Unity's.
			set { s_Seed = value; s_Random = new System.Random(value); }
		}

		// max is exclusive; min is returned when max <= min.
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }

		// Both ends inclusive.
		public static float Range(float min, float max) { return min + (max - min) * (float)(s_Random.Next(0, 16777217) / 16777216.0); }
	}
}
