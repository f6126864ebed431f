// Stand-in for UnityEngine's Java bridge (AndroidJavaObject, AndroidJavaClass). There is no Java VM here:
// a call answers a blank bridge object when a Java object is asked for, else the type's default (0, false, null).
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }
		protected static T Answer<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(null) : default;
		public T Call<T>(string methodName, params object[] args) => Answer<T>();
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
		public T CallStatic<T>(string methodName, params object[] args) => Answer<T>();
		public T GetStatic<T>(string fieldName) => Answer<T>();
	}
}
