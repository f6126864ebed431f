// Stand-in for the Unity player: loads the first scene, runs frames and feeds the game typed input.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Program
{
	static string scene;

	public static int Main(string[] args)
	{
		string data = "playerdata", first = "Shell";
		int seed = 0;
		for (int i = 0; i < args.Length; i += 2)
		{
			if (args[i] == "--development") { Debug.isDebugBuild = true; i--; continue; }
			if (i + 1 == args.Length) break;
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
			else if (args[i] == "--scene") first = args[i + 1];
		}
		if (!File.Exists(Path.Combine(Host.ContentRoot, "Scenes", first + ".layout")))
		{
			Console.Error.WriteLine("no scene '" + first + "' to load");
			return 1;
		}
		Host.Start(Path.GetFullPath(data), seed);
		Application.LoadLevel(first);
		Frames(1);
		return Run(Console.In, Console.Out);
	}

	public static int Run(TextReader input, TextWriter output)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			string rest = line.Trim().Substring(w[0].Length).Trim(); // one path may hold spaces
			try
			{
				switch (w[0])
				{
					case "quit": return 0;
					// Time passes as frames at 30 a second rather than by the clock, so wait 0.5
					// runs 15 frames and wait 0.01 still runs one.
					case "wait": Frames(Mathf.CeilToInt(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture) * 30f)); break;
					case "click": Click(Need(rest)); break;
					case "drag": Drag(w.Skip(1).Select(Need).ToArray()); break;
					// as a drag of the slider's thumb to that value (0 to 1): its onChange runs
					case "slide": Need(rest.Substring(0, rest.LastIndexOf(' '))).GetComponent<UISlider>().value = float.Parse(w[w.Length - 1], System.Globalization.CultureInfo.InvariantCulture); Frames(1); break;
					case "back": Input.PressKey(KeyCode.Escape); Frames(1); break;
					case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); Frames(1); break;
					case "show": Show(output, w.Length > 1 ? Need(rest) : null); break;
					default: output.WriteLine("? " + line); break;
				}
			}
			catch (ArgumentException e) { output.WriteLine("! " + e.Message); }
			if (Host.QuitRequested) return 0;
		}
		return 0;
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Host.Frame();
			if (Application.loadedLevelName != scene)
			{
				scene = Application.loadedLevelName;
				Console.WriteLine("[scene " + scene + "]");
			}
		}
	}

	// A path's part "Name[n]" picks the n-th (from 0) of the active siblings of that name.
	static GameObject Need(string path)
	{
		Transform at = null;
		foreach (string part in path.Split('/'))
		{
			Match m = Regex.Match(part, @"^(.*)\[(\d+)\]$");
			string name = m.Success ? m.Groups[1].Value : part;
			var level = at == null ? Host.Roots.Where(r => r).Select(r => r.transform) : at.Cast<Transform>();
			at = level.Where(t => t.name == name && t.gameObject.activeSelf).Skip(m.Success ? int.Parse(m.Groups[2].Value) : 0).FirstOrDefault();
			if (at == null) throw new ArgumentException("no active object at " + path);
		}
		return at.gameObject;
	}

	static void Click(GameObject go)
	{
		// Unlike NGUI's UICamera, which raycasts for the collider under the touch, the press and
		// click go straight to the named object, collider or not.
		UICamera.hoveredObject = go;
		UICamera.Notify(go, "OnPress", true);
		Frames(1);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
		Frames(1);
	}

	static void Drag(GameObject[] path)
	{
		// As in NGUI, a press where no collider is goes to UICamera.fallThrough.
		GameObject first = path[0].collider || !UICamera.fallThrough ? path[0] : UICamera.fallThrough;
		UICamera.hoveredObject = first;
		UICamera.Notify(first, "OnPress", true);
		Frames(1);
		for (int i = 1; i < path.Length; i++)
		{
			// The drag delta is the difference of the two path objects' world positions, not of
			// screen pixels as NGUI's touches give.
			Vector3 delta = path[i].transform.position - path[i - 1].transform.position;
			UICamera.hoveredObject = path[i];
			UICamera.Notify(first, "OnDrag", new Vector2(delta.x, delta.y));
			Frames(1);
		}
		UICamera.Notify(first, "OnPress", false);
		UICamera.Notify(UICamera.hoveredObject, "OnDrop", first);
		Frames(1);
	}

	public static void Show(TextWriter output, GameObject at)
	{
		if (at != null) Show(output, at.transform, "");
		else foreach (GameObject r in Host.Roots.ToArray()) if (r && r.activeSelf) Show(output, r.transform, "");
	}

	static void Show(TextWriter output, Transform t, string indent)
	{
		string s = indent + t.name;
		UILabel label = t.GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(label.text)) s += " \"" + label.text + "\"";
		UISprite sprite = t.GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) s += " [" + sprite.spriteName + "]";
		output.WriteLine(s);
		foreach (Transform c in t)
			if (c.gameObject.activeSelf) Show(output, c, indent + "  ");
	}
}
