// Stand-in for UnityEngine.Time: every frame is 1/30 s of real time, scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		internal const float Frame = 1f / 30f;
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float fixedTime => time;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
	}
}
