/*
 * Builds one user's manager page. It looks up the user by the request's AppId, uses the name as
 * the title, and adds tabs for roles, emails, logins and sessions, each given that user.
 */
using Selmelio.Module.SolriVan.Views.UserManagerView;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Module.SolriVan.Views.UserManagerView.Tabs;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.Views.UserManagerView
{
	public class Instance : PluginViewInstance
	{
		public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
		{
		}

		public override void Configure()
		{
			// If no user matches, only an error title with the id is set and no tabs are added.
			if (!WEBSITE.SolriVanAPI().Users.Get(this.AppId, out User? user))
			{
				this.Title = "Error: User not found. id="+this.AppId;
				return;
			}

			this.Title = user.Name;
			SubTitles.Add("User Manager");
			Tabs.Add(new Tabs.Roles(this, user));
			Tabs.Add(new Tabs.Emails(this, user));
			Tabs.AddGroup("Logins", new Tab<SolriVanRequest>[] { new Logins(this, user), new FailedLogins(this, user) });
			Tabs.Add(new Sessions(this, user));
		}
	}
}
