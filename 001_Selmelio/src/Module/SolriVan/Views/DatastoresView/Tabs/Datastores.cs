/*
 * Tabulates every datastore by name, showing its database table, load count and load time, with
 * edit, export and delete controls on each row.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System.Linq;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.DatastoresView.Tabs
{
    /// <summary>
    /// Represents a tab within the datastores modelview. The tab will list
    /// the datastores, ordered by name. 
    /// </summary>
    public class Datastores : PluginViewObjectTab<Datastore>
    {

        public const string NAME = "datastores";
        public const string LABEL = "Datastores";

        public Datastores(Instance req) : base(req, NAME, LABEL, Sitepages.CMS.Datastore.ModelViewConfiguration) =>
            Icon = "server";

        public override void Configure()
        {
            // Null entries are filtered out before ordering, because d.Name on a null would throw.
            // The delegate reads the collection again each time it runs.
            var table = AddTable(() => WEBSITE.Datastores.All.Values.Where(d => d != null).OrderBy(d => d.Name));
            table.Columns.Add("Datastore", d => d.Name);
            table.Columns.Add("Database Table", d => d.Table);
            table.Columns.Add("Load Count", d => d.Items.LoadCount);
            table.Columns.Add("Load Time", d => d.Items.LoadTime.ToString() + " secs");

            table.Columns.AddEditButton<Datastore>("Edit", "spids", item => item.Id);
            // FindAction returns the instance registered in View.Configure, so the export column
            // depends on that registration.
            table.Columns.AddAction((Actions.ExportDatastore)View.FindAction(typeof(Actions.ExportDatastore)));
            table.Columns.AddDeleteButton();
        }
    }
}
