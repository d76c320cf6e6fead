/*
 * Registers the single-user manager view under the solrivan module with one change-password
 * action. Each request gets an Instance that builds the user's tabs.
 */
using Selmelio.Module.SolriVan.Views.UserManagerView;
using Selmelio.Module.SolriVan.Views.UserManagerView.Actions;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.Views.UserManagerView
{
	public class View : PluginView
	{
		internal const string Name = "solrivan-user-manager";
		
		public View(iWebsite website) : base(website)
		{ 
		}

		public override string Module { get { return "solrivan"; } }

		public override string Section { get { return Name; } }

		public override void Configure()
		{
			AddAction(new ChangePassword(this));
		}

		/// <summary>
		/// Each call creates a new Instance, which finds its user from the AppId when it is
		/// configured.
		/// </summary>
		public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field)
		{
			return new Instance(this, spid, id, field);
		}
	}
}
