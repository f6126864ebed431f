// Stand-in for UnityEngine.Component and Behaviour: parts attached to a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get { return go.name; } set { go.name = value; } }
		public Animation animation => GetComponent<Animation>();
		public Camera camera => GetComponent<Camera>();
		public Renderer renderer => GetComponent<Renderer>();
		public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

		public T GetComponent<T>() where T : Component => go.GetComponent<T>();
		public Component GetComponent(string type) => go.GetComponent(type);
		public T[] GetComponents<T>() where T : Component => go.GetComponents<T>();
		public T GetComponentInChildren<T>() where T : Component => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => go.GetComponentsInChildren<T>(includeInactive);

		internal override void DestroyNow()
		{
			// Destroying a Transform is silently ignored here; Unity also refuses it, but logs an
			// error.
			if (destroyed || this is Transform) return;
			if (this is MonoBehaviour mb)
			{
				if (mb.enableCalled) { mb.enableCalled = false; Host.Send(mb, "OnDisable"); }
				if (mb.awoken) Host.Send(mb, "OnDestroy");
			}
			destroyed = true;
			go.comps.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && go != null && go.Live) Host.Apply(mb, go.activeInHierarchy);
			}
		}
	}
}
