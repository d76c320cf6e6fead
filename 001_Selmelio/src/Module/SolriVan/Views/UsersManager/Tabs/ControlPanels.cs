/*
 * Lists every slider section as a control panel, sorted by name and showing its group name, with
 * edit and delete buttons.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan.Views.UsersManager.Actions;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Tabs
{
	public class ControlPanels : PluginViewTab<SliderSection>
	{
		public const string NAME = "control-panels";
		public const string LABEL = "Control Panels";

		public ControlPanels(Instance req) : base(req, NAME, LABEL)
		{
			Icon = "cogs";
		}

		public override void Configure()
		{
			Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table<SolriVanRequest,SliderSection> ssTable = AddTable(() => WEBSITE.SolriVanAPI().Sliders.Sections.All.Values.OrderBy(s => s.Name));

			ssTable.Columns.Add("Panel Group", (i) => i.GroupName);
			ssTable.Columns.Add("Panel", (i) => i.Name);
			ssTable.Columns.AddEditButton();
			ssTable.Columns.AddDeleteButton();
			// The table is attached to this tab only after all its columns are defined.
			ssTable.AddTo(this);
		}
	}
}
