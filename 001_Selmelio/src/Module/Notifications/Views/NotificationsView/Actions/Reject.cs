/*
 * Rejects a notification from the admin notifications view: GetItem loads it by id through the
 * module's notifications API, Invoke calls its Reject with the request, and only on success sends
 * a response removing that row from the notifications tab.
 */
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Notifications.Views.NotificationsView.Actions
{
    public class Reject : PluginViewActionAsync<Notification>
    {
        public Reject(PluginView view) : base(view)
        {
            Icon = "thumbs-o-down";
            ContainsInput = false;
            IsButton = false;
            // As with Approve, only the rejected row is removed, not the whole table refreshed.
            RefreshAfter = false;
        }

        public override string Label => "Reject";

        private API API => WEBSITE.NotificationsAPI();

        protected override Task<AsyncResult<Notification>> GetItem(int id) => API.Notifications.GetAsync(id);

        protected override async Task<AsyncResult> Invoke(InstanceRequest<SolriVanRequest> req, Notification notification)
        {
            var result = await notification.Reject(req.Request);
            // A failed rejection is passed back unchanged, so its row stays in the table.
            if(!result)
                return result;
            req.AddRemoveTableRowResponse(Tabs.Notifications.NAME, req.Request.Id);
            return result;
        }
    }
}
