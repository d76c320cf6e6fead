/*
 * Lists all groups by name, with a group-delete action column plus edit and delete buttons.
 */
using Selmelio.Module.SolriVan.Views.UsersManager.Actions;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Tabs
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
			Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table<SolriVanRequest,Group> table = this.AddTable(() => WEBSITE.SolriVanAPI().Groups.All.Values.OrderBy(p => p.Name));

			table.Columns.Add("Group", (i) => i.Name);
			// The action object is looked up on the request's view by its type, instead of the
			// type being passed to the column directly.
			table.Columns.AddAction(this.Request.View.FindAction(typeof(GroupDelete)));
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
		}
	}
}
