// Stand-in for the Unity engine: Random.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int currentSeed = Environment.TickCount;
		static System.Random generator = new System.Random(currentSeed);

		public static int seed
		{
			get { return currentSeed; }
			set {
				currentSeed = value;
				generator = new System.Random(value);
			}
		}

		public static float value { get { return (float)generator.NextDouble(); } }

		public static Vector3 onUnitSphere
		{
			get {
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * (float)Math.PI);
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		/// <summary>
		/// Because NextDouble stays below 1, max itself is never returned here, unlike Unity, where
		/// both ends of the float range are inclusive.
		/// </summary>
		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}

		public static int Range(int min, int max)
		{
			if (max <= min) {
				return min;
			}
			return generator.Next(min, max);
		}
	}
}
