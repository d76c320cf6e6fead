/*
 * Registers the PLC server manager view under the section plcserverManager, takes its module name
 * from the plugin API, and creates an Instance for each request.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace PlcServer.Manager
{
    public class View : PluginView
    {
        public const string Name = "plcserverManager";

        private API API => WEBSITE.PlcServerAPI();

        public View(Selmelio.Sitepages.CMS.iWebsite website) : base(website) { }

        public override string Module => API.Module;
        public override string Section => Name;

        public override void Configure()
        {
        }

        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            // The view passes itself in as the request argument.
            return new Instance(this, spid, id, field);
        }
    }
}
