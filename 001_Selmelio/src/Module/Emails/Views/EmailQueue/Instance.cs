/*
 * Builds the Emails Manager screen for one request. Configure sets the title and adds the failed,
 * sent and templates tabs in that order.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Emails.Views.EmailQueue.Tabs;

using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Emails.Views.EmailQueue
{
    public class Instance : PluginViewInstance
    {
        public Instance(View view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }
        public override void Configure()
        {
            Title = "Emails Manager";
            Tabs.Add(new FailedToSend(this));
            Tabs.Add(new Sent(this));
            // The Tabs prefix picks the Templates tab class from the Tabs namespace.
            Tabs.Add(new Tabs.Templates(this));
        }
    }
}
