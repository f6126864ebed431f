// Stand-in for UnityEngine.GameObject: a named node holding components, active or not.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool active = true, template;
		public Transform transform { get; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			template = Host.building;
			transform = new Transform { go = this };
			comps.Add(transform);
			if (!template) Host.roots.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject => this;
		public Animation animation => GetComponent<Animation>();
		public Collider collider => GetComponent<Collider>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool Live => !destroyed && !transform.root.gameObject.template;

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Host.Refresh(this);
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			Layout.Init(c);
			comps.Add(c);
			if (c is MonoBehaviour mb && Live) Host.Apply(mb, activeInHierarchy);
			return c;
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public Component GetComponent(string type) => comps.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		public Component[] GetComponents(Type type) => comps.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		public T[] GetComponents<T>() where T : Component => GetComponents(typeof(T)).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
			Tree(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component =>
			GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type).FirstOrDefault();
		public T GetComponentInChildren<T>() where T : Component => (T)GetComponentInChildren(typeof(T));

		internal IEnumerable<GameObject> Tree(bool includeInactive = true)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform c in transform)
				foreach (GameObject g in c.gameObject.Tree(includeInactive)) yield return g;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool got = false;
			if (!activeInHierarchy) return;
			foreach (Component c in comps.ToArray())
				if (c is MonoBehaviour mb && !c.destroyed) got |= Host.Call(mb, methodName, value, true);
			// This prints straight to standard output without the Error: prefix, whereas Unity
			// reports a missing receiver through its error log.
			if (!got && options == SendMessageOptions.RequireReceiver)
				Console.WriteLine("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject r in Host.roots.ToArray())
				foreach (GameObject g in r.Tree(false))
				{
					Transform t = g.transform;
					int i = path.Length - 1;
					while (i >= 0 && t != null && t.name == path[i]) { t = t.parent; i--; }
					if (i < 0 && (!name.StartsWith("/") || t == null)) return g;
				}
			return null;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Component c in comps.ToArray()) if (c is MonoBehaviour mb && mb.enableCalled) { mb.enableCalled = false; Host.Send(mb, "OnDisable"); }
			foreach (Transform c in transform) c.gameObject.DestroyNow();
			foreach (Component c in comps.ToArray()) if (c is MonoBehaviour mb && mb.awoken) Host.Send(mb, "OnDestroy");
			foreach (Component c in comps) c.destroyed = true;
			destroyed = true;
			if (transform.parent != null) transform.parent.children.Remove(transform);
			Host.roots.Remove(this);
			Host.kept.Remove(this);
		}
	}
}
