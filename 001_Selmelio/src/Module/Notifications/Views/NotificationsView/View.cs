/*
 * Defines the Notifications Manager view. It registers the approve and reject actions, and each
 * opened instance sets its title and adds the notifications tab. Name also serves as the view's
 * section and is the value Hooks passes when it adds the slider button.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Notifications.Views.NotificationsView
{
    public class View : PluginView
    {
        internal const string Name = "notifications-manager";
        public View(iWebsite website) : base(website)
        {
        }

        public override string Module => "Notifications";
        public override string Section => View.Name;

        public override void Configure()
        {
            AddAction(new Actions.Approve(this));
            AddAction(new Actions.Reject(this));
        }

        /// <summary>
        /// Each request gets a new Instance for the given spid, id and field.
        /// </summary>
        public override Instance<SolriVanRequest> CreateInstance(string spid, int id, string field) => new Instance(this, spid, id, field);
    }

    public class Instance : PluginViewInstance
    {
        public Instance(View view, string spid, int id, string field) : base(view, spid, id, field)
        {
        }
        public override void Configure()
        {
            Title = "Notifications Manager";
            Tabs.Add(new Tabs.Notifications(this));
        }
    }
}
