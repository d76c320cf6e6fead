/*
 * Tab showing every API server log entry across all keys, sorted with the highest id first.
 * Columns are date, action, the owning key, IP address and message.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIServerManager.Tabs
{
    public class Logs : PluginViewTab<Log>
    {
        public Logs(Instance req) : base(req, NAME, LABEL)
        {
            Icon = "road";
        }

        API API => WEBSITE.APIServerAPI();

        public const string NAME = "Logs";
        public const string LABEL = "Logs";
        
        public override void Configure()
        {
            var table = AddTable(() =>

                API.Logs.All.Values.OrderByDescending(p => p.Id)
            );

            table.Columns.Add("Date", i => i.Date, true).OrderBy(true);

            table.Columns.Add("Action", i => i.Action);

            // The key column resolves each log's APIKeyId through the APIKeys collection, shows
            // that key's name and links to it for editing.
            table.Columns.AddEditLink("API Key", i => API.APIKeys.Get(i.APIKeyId), (i, p) => p.Name);

            table.Columns.Add("IP Address", i => i.IpAddress);

            table.Columns.Add("Message", i => i.ErrorMessage).SetFontSize(10);
        }
    }
}
