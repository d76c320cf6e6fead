/*
 * Table action that approves one notification. It loads the record by id, calls its Approve step
 * and, on success, asks the client to remove that row from the notifications tab.
 */
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Notifications.Views.NotificationsView.Actions
{
    public class Approve : PluginViewActionAsync<Notification>
    {
        public Approve(PluginView view) : base(view)
        {
            Icon = "thumbs-o-up";
            ContainsInput = false;
            IsButton = false;
            // With RefreshAfter false, a successful approval answers with a row removal instead of
            // a table refresh.
            RefreshAfter = false;
        }

        public override string Label => "Approve";

        private API API => WEBSITE.NotificationsAPI();

        protected override Task<AsyncResult<Notification>> GetItem(int id) => API.Notifications.GetAsync(id);

        protected override async Task<AsyncResult> Invoke(InstanceRequest<SolriVanRequest> req, Notification notification)
        {
            var result = await notification.Approve(req.Request);
            // On failure the row stays, and the failed result is returned unchanged.
            if(!result)
                return result;
            req.AddRemoveTableRowResponse(Tabs.Notifications.NAME, req.Request.Id);
            return result;
        }
    }
}
