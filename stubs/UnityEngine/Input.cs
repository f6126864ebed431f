// Stand-in for UnityEngine.Input: the Player and tests feed keys and the pointer; no device is read.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27, Alpha1 = 49, Alpha2, Alpha3
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;

		/// <summary>Stand-in only: GetKeyDown is true for the key during the next frame.</summary>
		public static void PressKey(KeyCode key) => down.Add(key);
		/// <summary>Called by the host at the end of every frame: one-frame key presses end.</summary>
		internal static void EndFrame() => down.Clear();
		internal static void Reset() { down.Clear(); mousePosition = Vector3.zero; }

		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		/// <summary>A digit key by its name ("1").</summary>
		public static bool GetKeyDown(string name) => GetKeyDown((KeyCode)name[0]);
	}
}
