/*
 * Configures the Datastores Manager page with two tabs over the same datastores. One tab orders
 * them by name and the other by load time, slowest first.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Views.DatastoresView
{
    /// <summary>Represents an instanced use of the Datastore Manager view.</summary>
    public class Instance : PluginViewInstance
    {
        public Instance(PluginView view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }

        public override void Configure()
        {
            Title = "Datastores Manager";

            Tabs.Add(new Tabs.Datastores(this));
            Tabs.Add(new Tabs.DatastoresByLoadTime(this));
        }
    }
}
