using System;

namespace LitJson
{
	/// <summary>
	/// Saves a field of a class marked Exclude.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class IncludeAttribute : Attribute
	{
	}
}
