// Test helper: a fresh engine (no objects, time 0) on a new temporary data folder, seed 1.
using System;
using System.IO;
using System.Reflection;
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

	// The persistent objects and a signed-out player; fuseConfig (JSON members) replaces the server's game
	// configuration and levels the game's level list, each when given.
	public static void Boot(string fuseConfig = null, string levels = null)
	{
		Reset();
		if (fuseConfig != null)
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "fuse.json"), "{\"config\":{" + fuseConfig + "}}");
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Persistent"));
		if (levels != null)
			GameMgr.Inst.LevelDefXmlDoc.LoadXml(levels);
		for (int i = 0; i < 300 && WSApp.Inst.WSFuse.GameConfig == null; i++) Host.Frame();
		PlayerProfile.Inst.SetupOnGameStart("DefaultUser");
	}

	// Replaces text in one of the data folder's files.
	public static void Edit(string file, string text, string by)
	{
		string path = Path.Combine(Application.persistentDataPath, file);
		File.WriteAllText(path, File.ReadAllText(path).Replace(text, by));
	}

	// Sets a private serialized field, as a layout would.
	public static void SetField(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

	// Runs frames (1/30 s each) for that long.
	public static void Wait(float seconds) { for (int n = (int)Math.Ceiling(seconds * 30 - 1e-3); n > 0; n--) Host.Frame(); }

	// The Player's commands, one a line.
	public static void Run(string commands) => Program.Run(new StringReader(commands), TextWriter.Null);
}
