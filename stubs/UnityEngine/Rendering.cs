// Stand-in for UnityEngine's rendering types: renderers, materials, meshes, textures, fonts and cameras.
// Nothing is drawn; materials keep the values set on them. Cameras map points with their projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material m_Material;
		[NonSerialized] bool own;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		/// <summary>The renderer's own copy of its material, made on first read, as in the engine.</summary>
		public Material material
		{
			get { if (!own) { m_Material = m_Material != null ? new Material(m_Material) : new Material(); own = true; } return m_Material; }
			set { m_Material = value; own = false; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		internal Material() { }
		public Material(Material source) { name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }
		T Get<T>(string n, T def) => props.TryGetValue(n, out object v) ? (T)v : def;
		public bool HasProperty(string propertyName) => props.ContainsKey(propertyName);
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color GetColor(string propertyName) => Get(propertyName, Color.white);
		public void SetColor(string propertyName, Color color) => props[propertyName] = color;
		public void SetFloat(string propertyName, float value) => props[propertyName] = value;
		public Texture GetTexture(string propertyName) => Get<Texture>(propertyName, null);
		public void SetTexture(string propertyName, Texture texture) => props[propertyName] = texture;
		public void SetTextureOffset(string propertyName, Vector2 offset) => props[propertyName + "_ST"] = offset;
	}

	public class Mesh : Object { }
	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Texture : Object { }
	public class Texture2D : Texture
	{
		internal byte[] png;
		internal Texture2D() { }
		public Texture2D(int width, int height) { }
		/// <summary>The PNG bytes this texture was loaded from, or an empty array (no pixels are kept here).</summary>
		public byte[] EncodeToPNG() => png ?? new byte[0];
	}

	public class Font : Object { }

	public class Camera : Behaviour
	{
		// A 60-degree perspective camera over the whole screen.
		static float HalfHeight(float dist) => dist * (float)Math.Tan(30f * Mathf.Deg2Rad);
		static float Aspect => (float)Screen.width / Screen.height;

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			return transform.TransformPoint(new Vector3((v.x * 2 - 1) * h * Aspect, (v.y * 2 - 1) * h, v.z));
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float h = HalfHeight(l.z);
			return h == 0 ? new Vector3(0.5f, 0.5f, l.z) : new Vector3((l.x / (h * Aspect) + 1) * 0.5f, (l.y / h + 1) * 0.5f, l.z);
		}
		public Ray ScreenPointToRay(Vector3 s) => new Ray();
	}
}
