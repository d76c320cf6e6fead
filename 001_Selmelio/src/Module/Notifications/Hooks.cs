/*
 * Wires notifications into the website. In production, startup lets every stored notification
 * enable or disable itself. It also adds a manager button to the CMS slider, fills notification
 * editors and answers three SolriVan requests. The action request looks a notification up by id,
 * runs the approve, reject or OK step the request names, and replies with the new count of enabled
 * notifications. The list request refreshes the collection and returns at most 99 enabled entries,
 * newest first.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Module.Notifications
{
    public class Hooks : WebsiteHooks
    {
        private API API => WEBSITE.NotificationsAPI();

        public Hooks(iWebsite website) : base (website)
        {
        }

        [OnStartup]
        public void OnStartup()
        {
            if(WEBSITE.ENVIRONMENT.IsProduction)
                API.Notifications.EnableOrDisable();
        }

        [Hook("cms-slider")]
        public void onCmsSlider(Slider slider)
        {
            slider.AdminSettings.Buttons.AddManagementButton("Notifications Manager", Views.NotificationsView.View.Name, "solrivan-notifications-label", "sticky-note-o");
        }

        [Editor("solrivan-notifications")]
        public void OnNotification(Editor editor)
        {
            API.Notifications.Get(editor.Id)?.AddTo(editor);            
        }

        [SolriVanRequest("housekeeping-action")]
        public async Task Action(SolriVanRequest req)
        {
            if(!API.Notifications.Get(req.Id, out Notification notification))
            {
                req.SetErrorMessage("ERROR: Notification not found.");
                return;
            }

            // Process picks the step from the request's type query value; a falsy result carries
            // the error text shown to the caller.
            var result = await notification.Process(req);
            if(!result)
            {
                req.SetErrorMessage(result.ErrorMessage);
                return;
            }
            req["count"] = API.Notifications.All.Values.Count(n => n.IsEnabled);            
        }

        [SolriVanRequest("housekeeping-count")]
        public void Count(SolriVanRequest req)
        {
            req["data"] = API.Notifications.All.Values.Count(n => n.IsEnabled);
        }


        [SolriVanRequest("notifications-get")]
        public void Get(SolriVanRequest req)
        {
            API.Notifications.Refresh();
            // Example: with 150 enabled notifications, only the 99 with the newest dates are sent.
            req["data"] = API.Notifications.All.Values
                .Where(n => n.IsEnabled).Select(n => n.ToSerializable()).ToArray().OrderByDescending(n => n.Date).ToArray()
                .Take(99)
                .ToArray();
        }

    }
}
