/*
 * Lists a page template's sections in their stored order with edit, delete and toggle buttons. The
 * toggle works through the pages API's template sections, and sorting is enabled against the
 * parent template's section collection.
 */
using Selmelio.Database.Collections;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3.Views.TemplateManager.Tabs
{
	public class Sections : ArgyleFox.PluginViewTab<TemplateSection>
	{
		public const string NAME = "Sections";
		public const string LABEL = "Sections";

		Template Parent { get; }

		public Sections(Instance req , Template parent) : base(req, NAME, LABEL)
		{
			Parent = parent;
			Icon = "chrome";
		}

		API API => WEBSITE.PagesAPI();

		public override void Configure()
		{
			var table = AddTable(() => Parent.Sections.Ordered);
			table.Columns.Add("Section", i => i.Name);
			table.Columns.AddEditButton();

			table.Columns.AddDeleteButton();
			table.Columns.AddToggleButton(() => API.Templates.Sections);
			table.EnableSorting(Parent.Sections);
		}
	}
}
