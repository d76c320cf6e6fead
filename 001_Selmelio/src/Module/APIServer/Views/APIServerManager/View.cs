/*
 * The API server manager page, in the "apiserver" module. View registers the ResetToken, ViewToken
 * and CreateAPIKey actions. Instance titles the page and adds the key list and log tabs. The
 * APIKeys tab places ResetToken and ViewToken on its rows by type, which relies on their
 * registration here.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.APIServer.Views.APIServerManager.Actions;
using Selmelio.Module.APIServer.Views.APIServerManager.Tabs;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIServerManager
{
    public class View : PluginView
    {
        public View(iWebsite website) : base(website)
        {
        }

        public const string Name = "APIServerManager";

        public override string Module
        {
            get
            {
                return "apiserver";
            }
        }

        public override string Section => Name; 

        public override void Configure()
        {
            this.AddAction(new ResetToken(this));
            this.AddAction(new ViewToken(this));
            // CreateAPIKey is set as a button and needs no row, so it applies to the page as a
            // whole.
            this.AddAction(new CreateAPIKey(this));
            
        }

        /// <summary>
        /// Returns this namespace's Instance, which shares its name with the APIKeyManager one.
        /// </summary>
        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(this, spid, id, field);
        }
    }

    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }

        public override void Configure()
        {
            Title = "API Server Manager";

            this.Tabs.Add(new Tabs.APIKeys(this));
            // Tabs.Logs here is the all-keys log tab from this namespace, not the per-key one.
            this.Tabs.Add(new Tabs.Logs(this));
        }
    }
}
