/*
 * Serves the calendar-setup action: it resolves the tab named by the "tab" value, configures it,
 * and puts the first calendar's Data object into the request's "data" entry, returning false with
 * an error message if the tab or calendar is missing.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Newtonsoft.Json;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Actions {
    public class Setup<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest {
        public const string ACTION = "calendar-setup";

        public Setup(Sitepages.CMS.Views.ModelViews.View<TRequest> view)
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
            var tabName = req.Q("tab");

            Tab<TRequest> tab;
            if (!req.Instance.Tabs.Get(tabName, out tab)) {
                req.SetErrorMessage("Tab not found. tabname=" + tabName);
                return false;
            }

            // Configured before Calendars is read, as in every other calendar action.
            tab.EnsureConfigured();

            var calendar = tab.Calendars.FirstOrDefault();

            if(calendar == null) {
                req.SetErrorMessage("No calendar found within tab.  tabname=" + tabName);
                return false;
            }
       
            // The Data object itself is stored, not converted to a list or dictionary as the
            // create action does with its events.
            req.Request["data"] = calendar.Data;

            return true;
        }
    }
}
