/*
 * Builds the manager's notifications tab: a table of every notification, enabled or not, oldest
 * first. It has date, name and runtime type columns plus approve, reject, edit and delete
 * controls.
 */
using System;
using System.Linq;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.Notifications.Views.NotificationsView.Tabs
{
    public class Notifications : Selmelio.Module.SolriVan.PluginViewTab<Notification>
    {
        public const string NAME = "notifications";
        public const string LABEL = "Notifications";


        private API API => WEBSITE.NotificationsAPI();

        public Notifications(Instance<SolriVanRequest> req)
            : base(req, NAME, LABEL)
        {
            Icon = "sticky-note-o";
        }

        public override void Configure()
        {
            // The table reads the collection through a lambda, so its rows come from the
            // collection's contents at the time the lambda runs.
            var table = AddTable(() => API.Notifications.All.Values.OrderBy(pp => pp.Date));
            table.Columns.Add("Date", n => n.Date, true);
            table.Columns.Add("Notification", n => n.Name);
            table.Columns.Add("Type", n => n.GetType().FullName);

            // These actions are looked up in the view, which registers them in its own Configure.
            table.Columns.AddAction(Request.View.FindAction(typeof(Actions.Approve)));
            table.Columns.AddAction(Request.View.FindAction(typeof(Actions.Reject)));
            table.Columns.AddEditButton<Notification>();
            table.Columns.AddDeleteButton();
        }
    }
}
