using System;

namespace LitJson
{
	/// <summary>
	/// Leaves a field out of the saved profile. On a class, every field is left out except those
	/// marked Include.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public class ExcludeAttribute : Attribute
	{
	}
}
