// Stand-in for UnityEngine.WWW: file:// URLs read the file; there is no network, so any other URL fails.
// Either way the request is done on the next frame.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class WWW
	{
		readonly int frame = Time.frameCount;
		readonly string _error;
		readonly byte[] _bytes;

		public WWW(string url)
		{
			if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { _error = "no network here"; return; }
			try { _bytes = File.ReadAllBytes(new Uri(url).LocalPath); }
			catch (Exception e) { _error = e.Message; }
		}

		public bool isDone => Time.frameCount > frame;
		public string error => isDone ? _error : null;
		public byte[] bytes => isDone && _bytes != null ? _bytes : new byte[0];
		/// <summary>A texture holding the downloaded image bytes (no pixels are decoded).</summary>
		public Texture2D texture => new Texture2D { png = bytes };
	}
}
