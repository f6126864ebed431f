// Stand-in for UnityEngine.Application: scene loading, platform and data path.
namespace UnityEngine
{
	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string persistentDataPath => Host.DataPath;
		public static void LoadLevel(string name) { if (Host.inFrame) Host.pendingLevel = name; else Host.Load(name); }
		public static void Quit() { Host.QuitRequested = true; }
	}
}
