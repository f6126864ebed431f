// Stand-in for UnityEngine.Debug: log messages go to standard output, one line each; this runs as a release build.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get; set; } // a development build: the Player's --development
		public static void Log(object message) => Console.Out.WriteLine(message);
		public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
	}
}
