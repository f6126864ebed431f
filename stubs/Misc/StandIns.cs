// Stand-in helper for the outside services: their files in the data folder, and answers on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

internal class StandIns : MonoBehaviour
{
	static StandIns driver;
	static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

	static StandIns() { Host.Resetting += () => { queue.Clear(); driver = null; }; }

	/// <summary>Runs a on a later frame, as the real services answer.</summary>
	public static void Later(Action a)
	{
		if (!driver)
		{
			GameObject go = new GameObject("StandIns");
			DontDestroyOnLoad(go);
			driver = go.AddComponent<StandIns>();
		}
		queue.Add(new KeyValuePair<int, Action>(Time.frameCount, a));
	}

	void Update()
	{
		int now = Time.frameCount;
		List<KeyValuePair<int, Action>> due = queue.FindAll(e => e.Key < now);
		queue.RemoveAll(e => e.Key < now);
		foreach (KeyValuePair<int, Action> e in due)
			try { e.Value(); } catch (Exception x) { Debug.LogError(x); }
	}

	public static JsonData Load(string file)
	{
		string p = Path.Combine(Application.persistentDataPath, file);
		JsonData d = File.Exists(p) ? JsonMapper.ToObject(File.ReadAllText(p)) : null;
		return d != null && d.IsObject ? d : Obj();
	}

	public static void Save(string file, JsonData d)
	{
		JsonWriter w = new JsonWriter { PrettyPrint = true };
		d.ToJson(w);
		File.WriteAllText(Path.Combine(Application.persistentDataPath, file), w.ToString());
	}

	public static JsonData Obj()
	{
		JsonData d = new JsonData();
		d.SetJsonType(JsonType.Object);
		return d;
	}

	public static JsonData Arr()
	{
		JsonData d = new JsonData();
		d.SetJsonType(JsonType.Array);
		return d;
	}

	/// <summary>The member key of d, or null; with make, an empty object (or array) put there when missing.</summary>
	public static JsonData Child(JsonData d, string key, bool make = false, bool array = false)
	{
		if (d != null && d.IsObject && d.ContainsKey(key) && d[key] != null) return d[key];
		if (!make) return null;
		return d[key] = array ? Arr() : Obj();
	}

	public static string Str(JsonData d, string key) { JsonData v = Child(d, key); return v == null ? null : v.ToString(); }
	public static double Num(JsonData d, string key) { double n; return double.TryParse(Str(d, key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out n) ? n : 0; }
	public static bool Flag(JsonData d, string key) { JsonData v = Child(d, key); return v != null && v.IsBoolean && (bool)v; }
}
