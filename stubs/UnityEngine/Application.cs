// Stand-in for UnityEngine.Application: scene loading and data path.
namespace UnityEngine
{
	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static string persistentDataPath => Host.DataPath;
		public static void LoadLevel(string name) { if (Host.inFrame) Host.pendingLevel = name; else Host.Load(name); }
		public static void Quit() { Host.QuitRequested = true; }
	}
}
