// Stand-in for UnityEngine's Java bridge (AndroidJavaObject, AndroidJavaClass). There is no Java VM here:
// a call answers a blank bridge object when a Java object is asked for, else the type's default (0, false, null).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		protected static T Answer<T>(string of) => typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)) ? (T)(object)new AndroidJavaObject(of) : default;
		public T Call<T>(string methodName, params object[] args) => Answer<T>(className + "." + methodName + "()");
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		readonly string name;
		public AndroidJavaClass(string className) : base(className) { name = className; }
		public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(name + "." + methodName + "()");
		public T GetStatic<T>(string fieldName) => Answer<T>(name + "." + fieldName);
	}
}
