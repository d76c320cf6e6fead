/*
 * Tab listing every API key ordered by id. Each row has an edit link on the name, the ResetToken
 * and ViewToken actions, a delete button, and a toggle bound to the APIKeys collection.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.APIServer.Views.APIServerManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIServerManager.Tabs
{
    public class APIKeys : PluginViewTab<APIKey>
    {
        public APIKeys(Instance req) : base(req, NAME, LABEL)
        {
            Icon = "key";
        }

        public const string NAME = "APIKeys";
        public const string LABEL = "API Keys";


        public override void Configure()
        {
            var table = AddTable(() => 

                WEBSITE.APIServerAPI().APIKeys.All.Values.OrderBy(p => p.Id)
            );

            table.Columns.AddEditLink("Name", i => i.Name);

            // These action types must also be registered on the view, which
            // APIServerManager.View.Configure does.
            table.Columns.AddAction(typeof(ResetToken));
            table.Columns.AddAction(typeof(ViewToken));
            table.Columns.AddDeleteButton();
            // The toggle is given the collection itself rather than a per-row state.
            table.Columns.AddToggleButton(() => WEBSITE.APIServerAPI().APIKeys);

        }
    }
}
