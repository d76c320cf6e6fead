/*
 * Serves the calendar-event-update action: the tab named by the request's "tab" value is resolved
 * and configured, its first calendar applies the update from the request, and the boolean result
 * is returned and stored in "data". Unlike the create and delete actions it sets no ContainsInput
 * flag and has no Input override.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Newtonsoft.Json;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Actions {
    public class EventUpdate<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest {
        public const string ACTION = "calendar-event-update";

        public EventUpdate(Sitepages.CMS.Views.ModelViews.View<TRequest> view)
            : base(view) {
            this.IsButton = false;
            this.RefreshAfter = false;
        }

        public override string Name => ACTION;
        public override string Label { get { return ""; } }
        public override Func<InstanceRequest<TRequest>, bool> Invoke {
            get { return OnRequest; }
        }

        private bool OnRequest(InstanceRequest<TRequest> req) {
            // False by default, so lookup failures leave "data" false.
            req.Request["data"] = false;
            var tabName = req.Q("tab");

            Tab<TRequest> tab;
            if (!req.Instance.Tabs.Get(tabName, out tab)) {
                req.SetErrorMessage("Tab not found. tabname=" + tabName);
                return false;
            }

            tab.EnsureConfigured();

            var calendar = tab.Calendars.FirstOrDefault();

            if(calendar == null) {
                req.SetErrorMessage("No calendar found within tab.  tabname=" + tabName);
                return false;
            }

            // The whole request goes to Update, and its result is echoed into "data" and returned.
            var success = calendar.Update(req);
            req.Request["data"] = success;
            return success;
        }
    }
}
