/*
 * Tab showing the parent key's own log entries. Each row has date, action, IP address and message
 * columns, and the table is ordered on the Date column.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIKeyManager.Tabs
{
    public class Logs : PluginViewTab<Log>
    {
        public Logs(Instance req, APIKey parent) : base(req, NAME, LABEL)
        {
            Icon = "road";
            Parent = parent;
        }

        APIKey Parent { get; }

        API API => WEBSITE.APIServerAPI();

        public const string NAME = "Logs";
        public const string LABEL = "Logs";


        public override void Configure()
        {
            var table = AddTable(() => Parent.Logs.Ordered);

            table.Columns.Add("Date", i => i.Date, true).OrderBy(true);

            table.Columns.Add("Action", i => i.Action);

            table.Columns.Add("IP Address", i => i.IpAddress);

            // A smaller font is used because the message column holds the error text of each
            // entry.
            table.Columns.Add("Message", i => i.ErrorMessage).SetFontSize(10);
        }
    }
}
