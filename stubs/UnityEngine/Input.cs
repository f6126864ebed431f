// Stand-in for UnityEngine.Input: the Player and tests feed keys and the pointer; no device is read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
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
		public static bool GetKeyDown(string name) => GetKeyDown(Key(name));

		static KeyCode Key(string name)
		{
			if (name.Length == 1 && char.IsLetterOrDigit(name[0])) return (KeyCode)(char.IsDigit(name[0]) ? name[0] : char.ToLowerInvariant(name[0]));
			if (Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k)) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
