/*
 * Shows all groups by name, with an add/remove toggle tied to the current user's groups and an
 * edit button.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Tabs
{
	public class Groups : PluginViewTab<Group>
	{
		public const string NAME = "groups";
		public const string LABEL = "Groups";

		public Groups(Instance req) : base(req, NAME, LABEL) 
		{
			Icon = "users";
		}

		public override void Configure()
		{
			// This tab looks the user up itself from the instance's AppId. If nothing matches, no
			// table is added.
			if (!WEBSITE.SolriVanAPI().Users.Get(this.Instance.AppId, out User? user))
				return;

			Table<SolriVanRequest,Group> table = this.AddTable(() => WEBSITE.SolriVanAPI().Groups.All.Values.OrderBy(p => p.Name));
			
			table.Columns.Add("Group", (i) => i.Name);
			table.Columns.AddToggleButton("Add/Remove", user.Groups);
			table.Columns.AddEditButton();
		}
	}
}
