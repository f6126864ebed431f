using System;

namespace LitJson
{
	/// <summary>
	/// Saves a field of a class marked Exclude.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class IncludeAttribute : Attribute
	{
	}
}
