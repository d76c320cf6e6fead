/*
 * Lists all users by name with their email, a change-password action, edit and delete buttons, and
 * a toggle column.
 */
using Selmelio.Module.SolriVan.Views.UsersManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UsersManager.Tabs
{
	public class Users : PluginViewTab<User>
	{
		public const string NAME = "users";
		public const string LABEL = "Users";

		public Users(Instance req) : base(req, NAME, LABEL) 
		{
			Icon = "user";
		}

		public override void Configure()
		{
			Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Table<SolriVanRequest,User> table = AddTable(() => WEBSITE.SolriVanAPI().Users.All.Values.OrderBy(p => p.Name));
	
			table.Columns.Add("User", (i) => i.Name);
			table.Columns.Add("E-mail", (i) => i.Email);
			table.Columns.AddAction(typeof(ChangePassword));
			table.Columns.AddEditButton();
			table.Columns.AddDeleteButton();
			// This toggle takes a delegate, not a fixed set. The user collection is fetched from
			// the API again each time the delegate is called.
			table.Columns.AddToggleButton(() => WEBSITE.SolriVanAPI().Users);
		}
	}
}
