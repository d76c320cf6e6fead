using System;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// Marks a class-typed property whose JSON properties are merged into the parent's values,
	/// each key prefixed: Prefix "addr_" and the JSON name "city" give "addr_city".
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class MergePropertiesAttribute : Attribute
	{
		public string Prefix { get; }

		public MergePropertiesAttribute(string prefix)
		{
			Prefix = prefix;
		}
	}
}
