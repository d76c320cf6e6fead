/*
 * Attribute that tags a class with a type name, repeatable per class and not inherited by
 * subclasses.
 */
using System;

namespace Selmelio.Sitepages.CMS
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public class SameAsAttribute : Attribute
	{
		public SameAsAttribute(string typeName)
		{
			Name = typeName;
		}
		public string Name { get; }
	}
}
