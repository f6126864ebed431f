// Stand-in for UnityEngine.Object: base of engine objects; destroyed objects compare equal to null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name;
		public virtual string name { get { return _name; } set { _name = value; } }

		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && Dead(this);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) { if (!Dead(obj)) Host.destroyQueue.Add(obj); }
		public static void DestroyImmediate(Object obj) { if (!Dead(obj)) obj.DestroyNow(); }
		internal virtual void DestroyNow() { destroyed = true; }

		/// <summary>
		/// Unlike Unity, which only warns when the object is not a root, this stub keeps the root
		/// of the object's hierarchy.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) Host.kept.Add(go.transform.root.gameObject);
		}

		public static Object Instantiate(Object original) => Host.Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Host.Clone(original, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, null);

		public static Object[] FindObjectsOfType(Type type)
		{
			Object[] found = Host.Find(type).ToArray(), typed = (Object[])Array.CreateInstance(type, found.Length);
			found.CopyTo(typed, 0);
			return typed;
		}
		public static Object FindObjectOfType(Type type) => Host.Find(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
	}

	/// <summary>Base of AnimationState; true when not null.</summary>
	public class TrackedReference
	{
		public static implicit operator bool(TrackedReference r) => r is not null;
	}
}
