// Stand-in for UnityEngine.WWW: file:// URLs read the file; there is no network, so any other URL fails.
// Either way the request is done on the next frame.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class WWW
	{
		readonly int frame = Time.frameCount;
		readonly string _error;
		readonly byte[] _bytes;
		public string url { get; }

		public WWW(string url)
		{
			this.url = url;
			if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { _error = "no network here"; return; }
			try { _bytes = File.ReadAllBytes(new Uri(url).LocalPath); }
			catch (Exception e) { _error = e.Message; }
		}

		public bool isDone => Time.frameCount > frame;
		public string error => isDone ? _error : null;
		public byte[] bytes => isDone && _bytes != null ? _bytes : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		/// <summary>A texture sized from the PNG header of the bytes (no pixels are decoded).</summary>
		public Texture2D texture
		{
			get
			{
				byte[] b = bytes;
				Texture2D t = b.Length >= 24 ? new Texture2D(BE(b, 16), BE(b, 20)) : new Texture2D(8, 8);
				t.png = b;
				return t;
			}
		}
		static int BE(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
	}
}
