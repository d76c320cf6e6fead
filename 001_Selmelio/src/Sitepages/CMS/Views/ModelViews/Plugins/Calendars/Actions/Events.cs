/*
 * Serves the calendar-events action: after resolving the tab from the "tab" value and taking its
 * first calendar, it reads a start date, an end date and a timezone from the request and stores
 * the calendar's events for that range in "data".
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Newtonsoft.Json;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Actions {
    public class Events<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest {
        public const string ACTION = "calendar-events";

        public Events(Sitepages.CMS.Views.ModelViews.View<TRequest> view)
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
            // Unlike the event actions, "data" is not preset here, so on failure it keeps whatever
            // value it already had.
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

            // The range and timezone come from the inner request, read with QDate and Q, while
            // "tab" is read through req.Q; the timezone string is passed on unchanged.
            var start = req.Request.Request.QDate("starts");
            var end = req.Request.Request.QDate("ends");
            var timeZone = req.Request.Request.Q("timezone");

            req.Request["data"] = calendar.Events(start, end, timeZone);

            return true;
        }
    }
}
