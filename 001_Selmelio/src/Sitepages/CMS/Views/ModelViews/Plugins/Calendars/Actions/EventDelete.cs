/*
 * Serves the calendar-event-delete action: it resolves the tab named by the request's "tab" value,
 * configures it, takes its first calendar and asks it to delete from the request. The boolean
 * result of Delete becomes both the action result and the "data" entry, and Input does the same
 * lookup to return the calendar's delete form.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Newtonsoft.Json;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Actions {
    public class EventDelete<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest {
        public const string ACTION = "calendar-event-delete";

        public EventDelete(Sitepages.CMS.Views.ModelViews.View<TRequest> view)
            : base(view) {
            // Same flags as the create action: not a button, no refresh afterwards, with input
            // from the Input override.
            this.IsButton = false;
            this.RefreshAfter = false;
            this.ContainsInput = true;
        }

        public override string Name => ACTION;
        public override string Label { get { return ""; } }
        public override Func<InstanceRequest<TRequest>, bool> Invoke {
            get { return OnRequest; }
        }

        private bool OnRequest(InstanceRequest<TRequest> req) {
            // Preset to false so a missing tab or calendar reports false in "data".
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

            var success = calendar.Delete(req);
            // Mirrors the outcome, so "data" is true only when Delete returned true.
            req.Request["data"] = success;
            return success;
        }

        public override Input Input(InstanceRequest<TRequest> req) {
            var tabName = req.Q("tab");

            Tab<TRequest> tab;
            if (!req.Instance.Tabs.Get(tabName, out tab)) {
                req.SetErrorMessage("Tab not found. tabname=" + tabName);
                // Unlike the create action, a failed lookup here returns null rather than an empty
                // Input.
                return null;
            }

            tab.EnsureConfigured();

            var calendar = tab.Calendars.FirstOrDefault();

            if(calendar == null) {
                req.SetErrorMessage("No calendar found within tab.  tabname=" + tabName);
                return null;
            }

            return calendar.DeleteInput(req);
        }
    }
}
