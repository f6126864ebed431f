// Stand-in for the install-attribution plugin: each event prints a line.
using UnityEngine;

public static class Kochava
{
	public static void FireEvent(string eventName, string eventData) { Debug.Log("[attribution] " + eventName + ": " + eventData); }
}
