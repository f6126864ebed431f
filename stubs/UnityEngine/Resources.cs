// Stand-in for UnityEngine.Resources: prefabs from Resources/<path>.layout, TextAssets from data files, blank art placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
		static readonly string[] dataExt = { ".xml", ".json", ".txt", ".bytes", "" };
		static readonly Type[] notArt = { typeof(GameObject), typeof(TextAsset), typeof(Component), typeof(ScriptableObject) };

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (cache.TryGetValue((path, type), out Object o) && o) return o;
			string file = Path.Combine(Host.ContentRoot, "Resources", path);
			if ((type == typeof(Object) || type == typeof(GameObject) || type.IsSubclassOf(typeof(Component))) && System.IO.File.Exists(file + ".layout"))
			{
				GameObject go = Layout.Build(file + ".layout")[0];
				o = type.IsSubclassOf(typeof(Component)) ? go.GetComponent(type) : go;
			}
			else if ((type == typeof(Object) || type == typeof(TextAsset)) && dataExt.Any(e => System.IO.File.Exists(file + e)))
				o = new TextAsset { name = Path.GetFileName(path), bytes = System.IO.File.ReadAllBytes(file + dataExt.First(e => System.IO.File.Exists(file + e))) };
			else if (type != typeof(Object) && !notArt.Any(t => t.IsAssignableFrom(type)) && !type.IsAbstract)
			{
				// Any art type reaches this point whether or not a file exists, so a missing asset
				// still gives a blank instance, where Unity returns null.
				o = (Object)Activator.CreateInstance(type, true);
				o.name = Path.GetFileName(path);
			}
			else return null;
			return cache[(path, type)] = o;
		}

		/// <summary>
		/// Nothing is unloaded here, unlike in Unity.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
	}
}
