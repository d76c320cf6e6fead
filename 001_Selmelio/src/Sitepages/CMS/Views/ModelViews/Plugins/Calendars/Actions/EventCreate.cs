/*
 * Serves the calendar-event-create action: it looks up the tab named by the request's "tab" value,
 * configures it, takes its first calendar and lets that calendar create events from the request.
 * The created events are written to the request's "data" entry as a list of dictionaries, and
 * Input repeats the same lookup to return the calendar's form for this action.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Newtonsoft.Json;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Actions {
    public class EventCreate<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest {
        public const string ACTION = "calendar-event-create";

        public EventCreate(Sitepages.CMS.Views.ModelViews.View<TRequest> view)
            : base(view) {
            // Not a button, no refresh afterwards, and it carries an input form, which the Input
            // override supplies.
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
            // Preset to false so every failure path below leaves "data" as false.
            req.Request["data"] = false;
            var tabName = req.Q("tab");

            Tab<TRequest> tab;
            if (!req.Instance.Tabs.Get(tabName, out tab)) {
                req.SetErrorMessage("Tab not found. tabname=" + tabName);
                return false;
            }

            tab.EnsureConfigured();

            // Only the first calendar of the tab is used, even when the tab holds several.
            var calendar = tab.Calendars.FirstOrDefault();

            if(calendar == null) {
                req.SetErrorMessage("No calendar found within tab.  tabname=" + tabName);
                return false;
            }

            var events = calendar.Create(req);
            // A null result from Create ends the action with "data" still false.
            if(events == null)
                return false;

            req.Request["data"] = events.ToList().ToDict();
            return true;
        }

        public override Input Input(InstanceRequest<TRequest> req) {
            var tabName = req.Q("tab");

            Tab<TRequest> tab;
            if (!req.Instance.Tabs.Get(tabName, out tab)) {
                req.SetErrorMessage("Tab not found. tabname=" + tabName);
                // On a missing tab or calendar an empty Input is returned with the error message
                // set.
                return new Input();
            }

            tab.EnsureConfigured();

            var calendar = tab.Calendars.FirstOrDefault();

           if(calendar == null) {
                req.SetErrorMessage("No calendar found within tab.  tabname=" + tabName);
                return new Input();
            }

            return calendar.Input(req);
        }
    }
}
