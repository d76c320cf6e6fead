/*
 * Lists every role sorted by name, with its Id, name and type, plus edit and delete buttons.
 * Unlike the per-user roles tab, it has no add/remove toggle.
 */
using Selmelio.Core;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Tabs
{
	public class Roles : PluginViewTab<Role>
	{
		public const string NAME = "roles";
		public const string LABEL = "Roles";

		public Roles(Instance req) : base(req, NAME, LABEL) 
		{
			Icon = "hand-rock-o";
		}

		public override void Configure()
		{
			Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table<SolriVanRequest,Role> table = AddTable(() => WEBSITE.SolriVanAPI().Roles.All.Values.OrderBy(p => p.Name));

			table.Columns.Add("Id", (r) => r.Id);
			table.Columns.Add("Role", (r) => r.Name);
			table.Columns.Add("Type", (r) => r.Type);
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
		}
	}
}
