/*
 * Shows a user's rights by name, with an add/remove toggle on that same rights collection and an
 * edit button.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.UserManagerView.Tabs
{
	public class Rights : PluginViewTab<Right>
	{
		public const string NAME = "rights";
		public const string LABEL = "Rights";

		public Rights(Instance req) : base(req, NAME, LABEL) 
		{
			Icon = "users";
		}

		public override void Configure()
		{
			// The user comes from the instance's AppId. If none matches, the tab stays without a
			// table.
			if (!WEBSITE.SolriVanAPI().Users.Get(this.Instance.AppId, out User? user))
				return;

			Table<SolriVanRequest,Right> table = this.AddTable(() => user.Rights.All.OrderBy(p => p.Name));

			table.Columns.Add("Right", (i) => i.Name);
			table.Columns.AddToggleButton("Add/Remove", user.Rights);
			table.Columns.AddEditButton();
		}
	}
}
