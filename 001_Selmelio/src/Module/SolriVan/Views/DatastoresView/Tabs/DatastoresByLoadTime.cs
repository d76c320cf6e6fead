/*
 * Shows the same columns and row actions as the Datastores tab, but orders the datastores by the
 * load time of their items, largest first.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using System.Linq;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Views.DatastoresView.Tabs
{
    /// <summary>
    /// Represents a tab within the datastores modelview. The tab will list
    /// the datastores, ordered by load time. 
    /// </summary>
    public class DatastoresByLoadTime : PluginViewObjectTab<Datastore>
    {

        public const string NAME = "datastoresbyloadtime";
        public const string LABEL = "Datastores (by LoadTime)";

        public DatastoresByLoadTime(Instance req) : base(req, NAME, LABEL, Sitepages.CMS.Datastore.ModelViewConfiguration) =>
            Icon = "clock-o";

        public override void Configure()
        {
            // OrderByDescending puts the slowest first, so load times of 0.3, 2.5 and 1.1 secs are
            // listed as 2.5, 1.1 and 0.3. Nulls are removed first so that reading LoadTime cannot
            // hit a null.
            var table = AddTable(() => WEBSITE.Datastores.All.Values.Where(d => d != null).OrderByDescending(d => d.Items.LoadTime));
            table.Columns.Add("Datastore", d => d.Name);
            table.Columns.Add("Database Table", d => d.Table);
            table.Columns.Add("Load Count", d => d.Items.LoadCount);
            // LoadTime is shown with its default ToString followed by a " secs" suffix.
            table.Columns.Add("Load Time", d => d.Items.LoadTime.ToString() + " secs");

            table.Columns.AddEditButton<Datastore>("Edit", "spids", item => item.Id);
            table.Columns.AddAction((Actions.ExportDatastore)View.FindAction(typeof(Actions.ExportDatastore)));
            table.Columns.AddDeleteButton();
        }
    }
}
