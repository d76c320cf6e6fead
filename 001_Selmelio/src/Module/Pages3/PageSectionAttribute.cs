/*
 * Marks a class as a page section and carries its module, label, description, icon, display and
 * paging flags, plus optional auto-install and legacy-upgrade names.
 */
namespace Selmelio.Module.Pages3
{
	using System;

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class PageSectionAttribute : Attribute
	{
		/// <summary>
		/// Leaves IsDisplayable and IsPageable false, while the other constructors default both to
		/// true.
		/// </summary>
		public PageSectionAttribute() { }
		public PageSectionAttribute(string module) : this(module, null, true, null) { }
		public PageSectionAttribute(string module, string label) : this(module, label, true, null) { }
		public PageSectionAttribute(string module, string label, bool isDisplayable, string description) : this(module, label, isDisplayable, description, null, true) { }
		/// <summary>
		/// Each shorter constructor chains down to this one, filling omitted text with null and
		/// omitted flags with true.
		/// </summary>
		public PageSectionAttribute(string module, string label, bool isDisplayable, string description, string iconResourcePath, bool isPageable) 
		{
			Module = module;
			Label = label;
			IsDisplayable = isDisplayable;
			Description = description;
			IconResourcePath = iconResourcePath;
			IsPageable = isPageable;
		}



		public string Module { get; set; }
		public string Label { get; set; }
		public string Description { get; set; }
		public bool IsDisplayable { get; set; }
		public string IconResourcePath { get; set; }
		public bool IsPageable { get; set; }
		public string AutoInstallToSlug { get; set; }
		public string UpgradeFromLegacyName { get; set; }
		public string UpgradeFromLegacyModule { get; set; }
	}
}
