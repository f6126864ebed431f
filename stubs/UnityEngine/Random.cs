// Stand-in for UnityEngine.Random: seeded pseudo-random numbers (the host sets the seed).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);
		public static int seed { set => rng = new System.Random(value); }
		public static float value => (float)rng.NextDouble();
		/// <summary>
		/// NextDouble stays below 1, so max never comes back, while Unity's float Range includes
		/// max.
		/// </summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max) => min < max ? rng.Next(min, max) : min;
		public static Vector3 onUnitSphere
		{
			get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1 || v.sqrMagnitude < 1e-4f); return v.normalized; }
		}
		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1 / 3.0);
	}
}
