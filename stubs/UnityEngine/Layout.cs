// Stand-in for Unity's scene and prefab files: reads the plain layout format of design.md.
// `Name: Comp, Comp` per object (2 spaces of indent = child; ` (inactive)` at the end = inactive); `#` starts a comment line.
// `.path = value` sets a member of the object's first component that has it: a serialized field `x` (or `m_X`), else a
// writable property (`.enabled`, `.localPosition`); `.Comp.path` picks the component by type name; paths may go into
// [Serializable] objects and elements: `.a.b[2].c = 5`. Values: numbers, true/false, enum names, raw text for strings,
// space-separated numbers for vectors/colours (`r g b a`), `@Root/Child` references (comma list for arrays/lists),
// `@Path#Method` for an event list/field (built by its (MonoBehaviour, string) constructor), and for assets a Resources
// path (`Prefabs/X` gives that prefab; an art type not there gives a blank placeholder).
// Animation clips (on Animation): `.clips = Name [length] [loop] [Function@time[:param]], Name2 ...` (1 s by default).
// Serialized fields never stay null: strings "", arrays/lists empty, [Serializable] objects new. A game component's reference
// field left unset is bound to the one component/object of its type in the layout, else to a blank child named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	internal static class Layout
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static Dictionary<string, Type> types;

		internal static List<GameObject> Build(string file)
		{
			List<GameObject> roots = new List<GameObject>();
			List<(GameObject go, string line, int no)> sets = new List<(GameObject, string, int)>();
			List<GameObject> stack = new List<GameObject>();
			bool was = Host.building;
			Host.building = true;
			try
			{
				string[] lines = File.ReadAllLines(file);
				for (int no = 1; no <= lines.Length; no++)
				{
					string raw = lines[no - 1], line = raw.Trim();
					if (line.Length == 0 || line.StartsWith("#")) continue;
					if (line.StartsWith(".")) { sets.Add((stack.Last(), line, no)); continue; }
					int depth = (raw.Length - raw.TrimStart(' ').Length) / 2;
					bool inactive = line.EndsWith("(inactive)");
					if (inactive) line = line.Substring(0, line.Length - 10).Trim();
					int colon = line.IndexOf(':');
					GameObject go = new GameObject(colon < 0 ? line : line.Substring(0, colon).Trim()) { active = !inactive };
					if (colon >= 0)
						foreach (string c in line.Substring(colon + 1).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
							go.AddComponent(Find(c) ?? throw new FormatException(file + ":" + no + ": no component " + c));
					stack.RemoveRange(depth, stack.Count - depth);
					if (depth == 0) roots.Add(go);
					else { go.transform._parent = stack[depth - 1].transform; stack[depth - 1].transform.children.Add(go.transform); }
					stack.Add(go);
				}
				foreach (var (go, line, no) in sets)
				{
					try { Set(go, line, roots); }
					catch (Exception e) { throw new FormatException(file + ":" + no + ": " + e.Message, e); }
				}
				Bind(roots);
			}
			finally { Host.building = was; }
			return roots;
		}

		static Type Find(string name)
		{
			if (types == null)
			{
				try { Assembly.Load("Game"); } catch (FileNotFoundException) { }
				types = new Dictionary<string, Type>();
				foreach (Type t in AppDomain.CurrentDomain.GetAssemblies().Where(a => a == typeof(Object).Assembly || a.GetReferencedAssemblies().Any(n => n.Name == "Stubs")).SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Component))))
				{ types.TryAdd(t.Name, t); types.TryAdd(t.FullName.Replace('+', '.'), t); }
			}
			return types.GetValueOrDefault(name);
		}

		static void Set(GameObject go, string line, List<GameObject> roots)
		{
			int eq = line.IndexOf('=');
			string path = line.Substring(1, eq - 1).Trim(), text = line.Substring(eq + 1).Trim();
			List<(string name, int index)> segs = Regex.Matches(path, @"([^.\[\]]+)(?:\[(\d+)\])?")
				.Select(m => (m.Groups[1].Value, m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : -1)).ToList();
			object target = go.comps.FirstOrDefault(c => Member(c.GetType(), segs[0].name, false) != null) ?? go.comps.FirstOrDefault(c => Member(c.GetType(), segs[0].name) != null);
			if (target == null && (target = go.comps.FirstOrDefault(c => c.GetType().Name == segs[0].name)) != null) segs.RemoveAt(0);
			SetPath(target ?? throw new FormatException("no component of " + go.name + " has " + segs[0].name), segs, 0, text, roots);
		}

		static MemberInfo Member(Type t, string name, bool props = true)
		{
			string m = "m_" + char.ToUpper(name[0]) + name.Substring(1);
			for (Type b = t; b != null; b = b.BaseType)
			{
				FieldInfo f = b.GetField(name, All | BindingFlags.DeclaredOnly) ?? b.GetField(m, All | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			return props ? t.GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.Name == name && p.SetMethod?.IsPublic == true) : null;
		}

		static object SetPath(object obj, List<(string name, int index)> segs, int i, string text, List<GameObject> roots)
		{
			MemberInfo m = Member(obj.GetType(), segs[i].name) ?? throw new FormatException(obj.GetType().Name + " has no " + segs[i].name);
			Type mt = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
			object cur = m is FieldInfo f2 ? f2.GetValue(obj) : ((PropertyInfo)m).GetValue(obj);
			bool last = i == segs.Count - 1;
			int idx = segs[i].index;
			if (idx >= 0)
			{
				Type et = Element(mt);
				IList list = (IList)cur ?? (IList)New(mt);
				if (mt.IsArray && list.Count <= idx) { Array a = Array.CreateInstance(et, idx + 1); ((Array)list).CopyTo(a, 0); list = a; }
				while (list.Count <= idx) list.Add(null);
				for (int k = 0; k < list.Count; k++) list[k] ??= New(et);
				list[idx] = last ? Value(text, et, list[idx], roots) : SetPath(list[idx], segs, i + 1, text, roots);
				cur = list;
			}
			else cur = last ? Value(text, mt, cur, roots) : SetPath(cur ?? New(mt), segs, i + 1, text, roots);
			if (m is FieldInfo f3) f3.SetValue(obj, cur); else ((PropertyInfo)m).SetValue(obj, cur);
			return obj;
		}

		internal static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

		static object New(Type t)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsValueType || typeof(Object).IsAssignableFrom(t)) return t.IsValueType ? Activator.CreateInstance(t) : null;
			object o = Make(t);
			Init(o);
			return o;
		}
		internal static object Make(Type t) => t.GetConstructor(All, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		// Unity's serialization leaves no serialized string, array, list or [Serializable] object null.
		internal static void Init(object o, int depth = 0)
		{
			if (depth > 7) return;
			for (Type t = o.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (!Host.Serialized(f) || f.GetValue(o) != null) continue;
					if (ft == typeof(string) || ft.IsArray || Element(ft) != null) f.SetValue(o, New(ft));
					else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft))
					{
						object n = Make(ft);
						f.SetValue(o, n);
						Init(n, depth + 1);
					}
				}
		}

		static object Value(string text, Type t, object cur, List<GameObject> roots)
		{
			Type et = Element(t);
			if (et != null)
			{
				object[] items = text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => Value(s, et, null, roots)).ToArray();
				IList list = (IList)(t.IsArray ? Array.CreateInstance(et, items.Length) : Activator.CreateInstance(t));
				for (int k = 0; k < items.Length; k++) if (t.IsArray) list[k] = items[k]; else list.Add(items[k]);
				return list;
			}
			if (t == typeof(string)) return text;
			if (t.IsEnum) return Enum.Parse(t, text, true);
			if (t == typeof(bool)) return bool.Parse(text);
			if (t.IsPrimitive) return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), t, CultureInfo.InvariantCulture);
			if (t.IsValueType)
			{
				object v = cur ?? Activator.CreateInstance(t);
				string[] nums = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(x => x.FieldType == typeof(float)).ToArray();
				for (int k = 0; k < nums.Length; k++) fs[k].SetValue(v, float.Parse(nums[k], CultureInfo.InvariantCulture));
				return v;
			}
			if (!text.StartsWith("@")) return typeof(Object).IsAssignableFrom(t) ? Resources.Load(text, t) ?? throw new FormatException("no Resources/" + text) : throw new FormatException("cannot read " + text + " as " + t.Name);
			string[] pm = text.Substring(1).Split('#');
			string[] parts = pm[0].Split('/');
			Transform at = roots.FirstOrDefault(r => r.name == parts[0])?.transform;
			if (at != null && parts.Length > 1) at = at.Find(string.Join("/", parts.Skip(1)));
			GameObject go = at != null ? at.gameObject : throw new FormatException("no object at " + text);
			if (pm.Length > 1)
			{
				MonoBehaviour mb = go.comps.OfType<MonoBehaviour>().FirstOrDefault(c => Host.Method(c.GetType(), pm[1]) != null) ?? go.comps.OfType<MonoBehaviour>().First();
				return Activator.CreateInstance(t, mb, pm[1]);
			}
			return t.IsAssignableFrom(typeof(GameObject)) ? go : go.GetComponent(t) ?? throw new FormatException(text + " has no " + t.Name);
		}

		// A game component's unset reference goes to the one object of the layout with its type, else to a blank child named after the field.
		static void Bind(List<GameObject> roots)
		{
			List<GameObject> all = roots.SelectMany(r => r.Tree()).ToList();
			foreach (Component c in all.SelectMany(g => g.comps).ToList())
			{
				if (c.GetType().Assembly == typeof(Object).Assembly) continue;
				for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
					{
						Type ft = f.FieldType;
						if (!Host.Serialized(f) || !typeof(Object).IsAssignableFrom(ft) || (Object)f.GetValue(c)) continue;
						Object v;
						if (ft == typeof(GameObject) || ft.IsSubclassOf(typeof(Component)))
						{
							Object[] of = ft == typeof(GameObject) ? all.ToArray() : all.SelectMany(g => g.GetComponents(ft)).ToArray();
							if (of.Length == 1) v = of[0];
							else
							{
								GameObject child = new GameObject(f.Name);
								child.transform._parent = c.transform;
								c.transform.children.Add(child.transform);
								v = ft == typeof(GameObject) ? child : ft == typeof(Transform) ? child.transform : ft.IsAbstract ? null : child.AddComponent(ft);
							}
						}
						else if (ft == typeof(Object) || ft.IsAbstract) continue;
						else { v = (Object)Activator.CreateInstance(ft, true); v.name = f.Name; Init(v); }
						f.SetValue(c, v);
					}
			}
		}
	}
}
