/*
 * The API key manager page, in the "apiserver" module. View registers the CreateIPAddress action
 * and builds an Instance for each spid, id and field. Instance.Configure looks up the key by
 * AppId. If it finds the key, it titles the page with the key's name and adds Capabilities, Logs
 * and IP address tabs, each bound to that key. When no key matches, only the title is set and no
 * tabs are added.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.APIServer.Views.APIKeyManager.Actions;
using Selmelio.Module.APIServer.Views.APIKeyManager.Tabs;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIKeyManager
{
    public class View : PluginView
    {
        public View(iWebsite website) : base(website)
        {
        }

        public const string Name = "APIKeyManager";

        public override string Module
        {
            get
            {
                return "apiserver";
            }
        }

        /// <summary>
        /// Section reuses the Name constant, so it matches the view name.
        /// </summary>
        public override string Section => Name;

        public override void Configure()
        {
            this.AddAction(new CreateIPAddress(this));
        }

        /// <summary>
        /// Returns this namespace's Instance, which shares its name with the APIServerManager one.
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

        private API API => WEBSITE.APIServerAPI();

        public override void Configure()
        {
            if (!API.APIKeys.Get(this.AppId, out APIKey? item))
            {
                // The early return leaves the page without tabs or subtitle, since the tabs all
                // need a key.
                Title = "Key not found";
                return;
            }

            Title = item.Name;
            SubTitles.Add("API Key Manager");

            this.Tabs.Add(new Tabs.Capabilities(this, item));
            this.Tabs.Add(new Tabs.Logs(this, item));
            this.Tabs.Add(new IPAddresses(this, item));
        }
    }
}
