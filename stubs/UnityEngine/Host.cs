// Stand-in for the Unity player loop (stand-in only, not a Unity type): frames, lifecycle, coroutines, scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool building, inFrame;
		internal static string pendingLevel;
		static int pass;
		internal static event Action Resetting;

		public static string DataPath { get; private set; }
		public static string ContentRoot { get; set; } = AppContext.BaseDirectory;
		public static IReadOnlyList<GameObject> Roots => roots;
		public static bool QuitRequested { get; internal set; }

		public static void Start(string dataDir, int seed)
		{
			DataPath = dataDir;
			string sample = Path.Combine(ContentRoot, "Data");
			if (!Directory.Exists(dataDir) && Directory.Exists(sample))
				foreach (string f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
				{
					string to = Path.Combine(dataDir, Path.GetRelativePath(sample, f));
					Directory.CreateDirectory(Path.GetDirectoryName(to));
					File.Copy(f, to);
				}
			Directory.CreateDirectory(dataDir);
			PlayerPrefs.Clear();
			Random.seed = seed;
		}

		public static void Reset()
		{
			foreach (GameObject r in roots.ToArray()) foreach (GameObject g in r.Tree()) { g.destroyed = true; g.comps.ForEach(c => c.destroyed = true); }
			roots.Clear(); kept.Clear(); destroyQueue.Clear(); coroutines.Clear(); Resources.cache.Clear();
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0; Time.frameCount = 0; Time.timeScale = 1;
			Application.loadedLevelName = ""; pendingLevel = null; QuitRequested = building = inFrame = false;
			PlayerPrefs.Clear();
			Input.Reset();
			Debug.isDebugBuild = false;
			Resetting?.Invoke();
		}

		public static void Frame()
		{
			inFrame = true;
			Time.frameCount++;
			// Each frame advances game time by the fixed step Time.Frame scaled by timeScale, and
			// real time by the unscaled step, whereas Unity measures elapsed wall time.
			Time.deltaTime = Time.Frame * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += Time.Frame;
			foreach (MonoBehaviour mb in Behaviours()) if (mb.enableCalled && !mb.started) { mb.started = true; Send(mb, "Start"); }
			foreach (MonoBehaviour mb in Behaviours()) if (mb.enableCalled && mb.started) Send(mb, "Update");
			RunCoroutines(false);
			foreach (Component c in Components()) if (c is IFrameTick t && (c is not Behaviour b || b.enabled) && c.go.activeInHierarchy && !c.destroyed) t.FrameTick();
			foreach (MonoBehaviour mb in Behaviours()) if (mb.enableCalled && mb.started) Send(mb, "LateUpdate");
			RunCoroutines(true);
			while (destroyQueue.Count > 0)
			{
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				if (o) o.DestroyNow();
			}
			Input.EndFrame();
			inFrame = false;
			if (pendingLevel != null) { string l = pendingLevel; pendingLevel = null; Load(l); }
		}

		static List<Component> Components() => roots.ToArray().SelectMany(r => r.Tree(false)).SelectMany(g => g.comps).ToList();
		static IEnumerable<MonoBehaviour> Behaviours() => Components().OfType<MonoBehaviour>();

		internal static void Load(string level)
		{
			string file = Path.Combine(ContentRoot, "Scenes", level + ".layout");
			if (!File.Exists(file)) { Debug.LogError("Level '" + level + "' couldn't be loaded because it has not been added to the build settings."); return; }
			foreach (GameObject r in roots.ToArray()) if (!kept.Contains(r)) r.DestroyNow();
			List<GameObject> built = Layout.Build(file);
			Application.loadedLevelName = level;
			foreach (GameObject r in built) MakeLive(r);
			foreach (GameObject r in built) Refresh(r);
		}

		static void MakeLive(GameObject root)
		{
			foreach (GameObject g in root.Tree()) g.template = false;
			roots.Add(root);
		}

		// Lifecycle: Awake once when first active, OnEnable/OnDisable as activity changes.
		internal static void Refresh(GameObject go)
		{
			if (!go.Live) return;
			foreach (GameObject g in go.Tree().ToList())
				foreach (MonoBehaviour mb in g.comps.OfType<MonoBehaviour>().ToList()) Apply(mb, g.activeInHierarchy);
		}

		internal static void Apply(MonoBehaviour mb, bool on)
		{
			if (mb.destroyed) return;
			if (on && !mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
			if (on && mb.enabled && !mb.enableCalled && !mb.destroyed) { mb.enableCalled = true; Send(mb, "OnEnable"); }
			else if ((!on || !mb.enabled) && mb.enableCalled)
			{
				mb.enableCalled = false;
				if (!on) Stop(c => c.owner == mb);
				Send(mb, "OnDisable");
			}
		}

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = m;
		}

		internal static void Send(MonoBehaviour mb, string message) => Call(mb, message, null, false);

		// Calls a message method (none or one parameter); an IEnumerator result runs as a coroutine. Errors are logged, as Unity does.
		internal static bool Call(MonoBehaviour mb, string name, object arg, bool preferArg)
		{
			MethodInfo m = Method(mb.GetType(), name);
			if (m == null) return false;
			if (preferArg && m.GetParameters().Length == 0)
				m = mb.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { arg?.GetType() ?? typeof(object) }, null) ?? m;
			try
			{
				object r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e) StartCoroutine(mb, e);
			}
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
			catch (ArgumentException e) { Debug.LogError(name + ": " + e.Message); }
			return true;
		}

		// Coroutines: null or a number waits a frame; WaitForSeconds scaled time; WaitForEndOfFrame; a nested routine; a WWW until done.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.go.Live || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void Stop(Predicate<Coroutine> which) { foreach (Coroutine c in coroutines) if (which(c)) c.done = true; }

		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogError(e); more = false; }
			if (!more || co.done) { co.done = true; return; }
			object w = co.routine.Current;
			if (w is IEnumerator e2) w = StartCoroutine(co.owner, e2);
			if (w is WaitForSeconds s) co.until = Time.time + s.seconds;
			co.wait = w;
			co.frame = Time.frameCount;
			co.pass = pass;
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			if (co.wait is WaitForEndOfFrame) return endOfFrame && co.pass != pass;
			if (endOfFrame || co.frame >= Time.frameCount) return false;
			if (co.wait is Coroutine c) return c.done;
			if (co.wait is WaitForSeconds) return Time.time >= co.until;
			if (co.wait is WWW w) return w.isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			pass++;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (!co.owner || !co.owner.go.activeInHierarchy) co.done = true;
				else if (Ready(co, endOfFrame)) Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static IEnumerable<Object> Find(Type type)
		{
			IEnumerable<GameObject> all = roots.ToArray().SelectMany(r => r.Tree(false));
			return type == typeof(GameObject) ? all : all.SelectMany(g => g.GetComponents(type));
		}

		// Instantiate: a deep copy of the tree, components and serialized fields; references inside the tree point at the copies.
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map, typeof(Object));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			bool was = building;
			building = true;
			GameObject root = CloneTree(src, null, map);
			building = was;
			foreach (KeyValuePair<object, object> p in map.ToList())
				if (p.Key is Component c && c is not Transform) CopyFields(c, p.Value, map, typeof(Component));
			root.name = src.name + "(Clone)";
			if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
			if (!building) { MakeLive(root); Refresh(root); }
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(src.name) { active = src.active };
			map[src] = g;
			map[src.transform] = g.transform;
			Transform t = g.transform, s = src.transform;
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			if (parent != null) { t._parent = parent; parent.children.Add(t); }
			foreach (Component c in src.comps)
				if (c is not Transform && !c.destroyed)
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.go = g;
					g.comps.Add(n);
					map[c] = n;
				}
			foreach (Transform c in s) CloneTree(c.gameObject, t, map);
			return g;
		}

		internal static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
			&& (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType);
		internal static bool Serializable(Type t)
		{
			Type e = Layout.Element(t);
			if (e != null) return Layout.Element(e) == null && Serializable(e);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType && t.Namespace == "UnityEngine"
				|| t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, Type stop)
		{
			for (Type t = src.GetType(); t != null && t != stop; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f))
					{
						f.SetValue(dst, CopyValue(f.GetValue(src), map));
					}
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A null field of a serializable plain class stays null in the copy, whereas Unity's
			// serializer gives the clone a new instance there.
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Object) return v;
			Type t = v.GetType();
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = n;
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				map[v] = n;
				foreach (object o in (IList)v) n.Add(CopyValue(o, map));
				return n;
			}
			// The map makes a plain object referenced from two fields stay shared in the copy,
			// whereas Unity's default serializer copies each reference separately.
			object c = Layout.Make(t);
			map[v] = c;
			CopyFields(v, c, map, typeof(object));
			return c;
		}
	}
}
