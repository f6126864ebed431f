// Test helper: a fresh engine (no objects, time 0) on a new temporary data folder, seed 1.
using System;
using System.IO;
using UnityEngine;

public static class TestEngine
{
	static string dir;

	public static void Reset()
	{
		Host.Reset();
		if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
		dir = Path.Combine(Path.GetTempPath(), "enginetest-" + Guid.NewGuid().ToString("N"));
		Host.Start(dir, 1);
	}
}
