/*
 * Declares the Datastores Manager under the "solrivan" module, using its internal Name constant as
 * the section. It registers the create, export, de-dupe and assembly download actions.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.DatastoresView
{
    /// <summary>Represents the Datastore Manager view.</summary>
    public class View : PluginView
    {
        internal const string Name = "datastores-manager";

        public View(iWebsite website) : base(website)
        {
        }

        public override string Module => "solrivan";

        public override string Section => Name;

        public override void Configure()
        {
            AddAction(new Actions.CreateDatastore(this));
            // Both datastore tabs look ExportDatastore up by type through FindAction, so their
            // export column relies on this registration.
            AddAction(new Actions.ExportDatastore(this));
            AddAction(new Actions.DeDupe(this));
            AddAction(new Actions.DownloadAssemblyDatastores(this));
        }

        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field)
            => new Instance(this, spid, id, field);
    }
}
