// Stand-in for UnityEngine.TextAsset and ScriptableObject: data assets.
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		/// <summary>
		/// Internal here, where Unity's TextAsset offers bytes as a public property.
		/// </summary>
		internal byte[] bytes = new byte[0];
		public string text => new StreamReader(new MemoryStream(bytes)).ReadToEnd();
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Layout.Init(o);
			return o;
		}
	}
}
