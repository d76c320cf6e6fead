/*
 * Lists every role, not only the user's, with its Id and name. The toggle column is tied to this
 * user's Roles collection, so each role row can be added to or removed from the user.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Tabs
{
	public class Roles : PluginViewTab<Role>
	{
		public const string NAME = "roles";
		public const string LABEL = "Roles";

		public Roles(Instance req, User parent) : base(req, NAME, LABEL) 
		{
			Icon = "users";
			Parent = parent;
		}

		private User Parent { get; }

		public override void Configure()
		{
			Table<SolriVanRequest,Role> table = this.AddTable(() => WEBSITE.SolriVanAPI().Roles.All.Values.OrderBy(p => p.Name));
			
			table.Columns.Add("Id", (u) => u.Id);
			table.Columns.Add("Role", (u) => u.Name);
			table.Columns.AddToggleButton("Add/Remove", Parent.Roles);
			table.Columns.AddEditButton();
		}
	}
}
