// Stand-in for UnityEngine's rendering types: renderers, materials, meshes, textures, fonts and cameras.
// Nothing is drawn; each keeps the values set on it. Cameras map points with their projection.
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
		public Material sharedMaterial { get => m_Material; set { m_Material = value; own = false; } }
		/// <summary>The renderer's own copy of its material, made on first read, as in the engine.</summary>
		public Material material
		{
			get { if (!own) { m_Material = m_Material != null ? new Material(m_Material) : new Material(); own = true; } return m_Material; }
			set => sharedMaterial = value;
		}
	}
	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		[NonSerialized] internal readonly Dictionary<int, Vector3> points = new Dictionary<int, Vector3>();
		[NonSerialized] internal float startWidth = 1, endWidth = 1;
		public void SetPosition(int index, Vector3 position) => points[index] = position;
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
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

	public class Texture : Object
	{
		[SerializeField] int m_Width = 1, m_Height = 1;
		public int width => m_Width;
		public int height => m_Height;
		internal void Size(int w, int h) { m_Width = w; m_Height = h; }
	}
	public class Texture2D : Texture
	{
		internal byte[] png;
		internal Texture2D() { }
		public Texture2D(int width, int height) { Size(width, height); }
		/// <summary>The PNG bytes this texture was loaded from, or an empty array (no pixels are kept here).</summary>
		public byte[] EncodeToPNG() => png ?? new byte[0];
	}

	public class Font : Object { }

	public class Camera : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 5f, fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
		public int cullingMask = -1;
		public float aspect => (float)pixelWidth / pixelHeight;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;

		float HalfHeight(float dist) => orthographic ? orthographicSize : dist * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			float h = HalfHeight(v.z);
			return transform.TransformPoint(new Vector3((v.x * 2 - 1) * h * aspect, (v.y * 2 - 1) * h, v.z));
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float h = HalfHeight(l.z);
			return h == 0 ? new Vector3(0.5f, 0.5f, l.z) : new Vector3((l.x / (h * aspect) + 1) * 0.5f, (l.y / h + 1) * 0.5f, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z));
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
		public Ray ScreenPointToRay(Vector3 s)
		{
			Vector3 a = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), b = ScreenToWorldPoint(new Vector3(s.x, s.y, farClipPlane));
			return new Ray(a, b - a);
		}
	}
}
