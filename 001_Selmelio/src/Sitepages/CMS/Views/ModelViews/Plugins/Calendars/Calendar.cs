/*
 * Wraps a set of calendar events for a CMS tab and answers the client's update, create, delete and
 * input requests through optional handler delegates. Events come from ItemsGetter and the settings
 * object from DataGetter, each held behind a Cached wrapper that Invalidate replaces. Every
 * handler call that reports success invalidates, so later reads of Items and Data come from fresh
 * wrappers. Requests without a configured handler get an error message or a default form instead.
 */
using Selmelio.Core;
using Do = Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars
{
    public class Calendar<TRequest> : iCalendar<TRequest>, iPlugin<TRequest>
        where TRequest : class, iWebsiteRequest
    {
        private Cached<IEnumerable<Event>> _Items;

        #region CONSTRUCTORS

        /// <summary>
        /// Fields must be assigned before Invalidate, since it wraps ItemsGetter and DataGetter;
        /// the logger is lazy, so WEBSITE.SERVICE is not touched until Logger is first read.
        /// </summary>
        public Calendar(iWebsite website, Func<IEnumerable<Event>> itemsGetter)
        {
            WEBSITE = website;
            ItemsGetter = itemsGetter;
            _Logger = this.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
            Invalidate();
        }

        /// <summary>
        /// Same as the other constructor, with ResourcesGetter set so that DataGetter also fills
        /// Data.Resources.
        /// </summary>
        public Calendar(iWebsite website, Func<IEnumerable<Event>> itemsGetter, Func<IEnumerable<Resource>> resourcesGetter)
        {
            WEBSITE = website;
            ItemsGetter = itemsGetter;
            ResourcesGetter = resourcesGetter;
            _Logger = this.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
            Invalidate();
        }

        #endregion CONSTRUCTORS

        public string ResourceLabelText { get; set; } = string.Empty;

        private Func<IEnumerable<Event>> ItemsGetter { get; }

        public IEnumerable<Event> Items => _Items.Value;

        public bool Weekends { get; set; } = true;

        public DateTime DefaultDate { get; set; } = DateTime.Now;

        const string Template = "<argyleFoxCalendar></argyleFoxCalendar>";

        /// <summary>
        /// Discards both caches by building new Cached wrappers; called from the constructors and
        /// after every successful update, create or delete.
        /// </summary>
        public void Invalidate()
        {
            _Items = new Cached<IEnumerable<Event>>(ItemsGetter);
            _Data = new Cached<Data>(DataGetter);
        }

        public Func<IEnumerable<Resource>> ResourcesGetter { get; set; }

        public Views DefaultView { get; set; }

        public List<Views> AvailableViews { get; set; } = new List<Views>();

        public bool AllDaySlot { get; set; }

        public bool IsResourceGroupingEnabled { get; set; }

        public bool IsDebugEnabled { get; set; }

        public iWebsite WEBSITE { get; }

        /// <summary>
        /// Returns the same fixed element markup for every request; the request is not read.
        /// </summary>
        public string ToHtml(TRequest req)
        {
            return Template;
        }

        public void AddTo(Tab<TRequest> tab)
        {
            tab.AddCalendar(this);
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        private Cached<Data> _Data;

        public ConsoleLogger Logger => _Logger.Value;

        public Data Data => _Data.Value;

        /// <summary>
        /// Copies the current property values into a new Data object, so it reflects the settings
        /// as they stand when it runs.
        /// </summary>
        private Data DataGetter()
        {
            // Adds DefaultView to AvailableViews if absent; the Contains check keeps repeated
            // rebuilds from adding it twice. This changes the public list itself.
            if (!AvailableViews.Contains(DefaultView))
                AvailableViews.Add(DefaultView);

            // IsEditable is true exactly when an UpdateHandler is set; Events is a list copy of
            // Items.
            var data = new Data
            {
                IsEditable = UpdateHandler != null,
                Weekends = Weekends,
                DefaultDate = DefaultDate,
                DefaultView = DefaultView,
                AllDaySlot = AllDaySlot,
                ResourceLabelText = ResourceLabelText,
                IsResourceGroupingEnabled = IsResourceGroupingEnabled,
                Events = Items.ToList()
            };
            // The view list is only sent when there is a choice: if AvailableViews started empty,
            // it now holds just the default view, the count is 1 and data.AvailableViews stays
            // unset.
            if (AvailableViews.Count > 1)
                data.AvailableViews = AvailableViews;

            // Resources are filled only when a ResourcesGetter is set; a null result from it
            // leaves Resources null through the null-conditional call.
            if (ResourcesGetter != null)
                data.Resources = ResourcesGetter.Invoke()?.ToList();

            return data;
        }

        /// <summary>
        /// Keeps the events whose start falls between starts and ends, as decided by IsBetween.
        /// </summary>
        public List<Event> Events(DateTime starts, DateTime ends, string timezone)
        {
            return Items.Where(e => e.Starts.IsBetween(starts, ends)).ToList();
        }

        public Func<InstanceRequest<TRequest>, string, int, Delta, int, bool> UpdateHandler { get; set; }

        /// <summary>
        /// Passes the item spid and id, a Delta read from the request and the resourceid query
        /// value to UpdateHandler; only a true result invalidates the caches.
        /// </summary>
        public bool Update(InstanceRequest<TRequest> req)
        {
            if (UpdateHandler == null)
            {
                req.SetErrorMessage("No update handler has been configured for this calendar.");
                return false;
            }
            if (UpdateHandler(req, req.Request.Request.Spid, req.Request.Id, Delta.From(req.Request.Request), req.Request.QInt("resourceid")))
            {
                Invalidate();
                return true;
            }
            return false;
        }

        public Func<InstanceRequest<TRequest>, int, DateTime, IEnumerable<Event>> CreateHandler { get; set; }

        /// <summary>
        /// Calls CreateHandler with the resourceid and date query values; each returned event is
        /// added to the response for the client, then the caches are invalidated. A null result
        /// adds nothing and is returned as is.
        /// </summary>
        public IEnumerable<Event>? Create(InstanceRequest<TRequest> req)
        {
            if (CreateHandler == null)
            {
                req.SetErrorMessage("No create handler has been configured for this calendar.");
                return null;
            }
            var result = CreateHandler(req, req.Request.QInt("resourceid"), req.Q("date").ToDateTime());
            if (result != null)
            {
                foreach(var r in result)
                {
                    req.AddAddCalendarEventResponse(r);
                }
                Invalidate();
            }
            return result;
        }

        public Func<InstanceRequest<TRequest>, int, DateTime, Do.Input> InputHandler { get; set; }

        /// <summary>
        /// Returns an empty Do.Input when no InputHandler is set; otherwise the handler builds the
        /// form from the resourceid and date query values.
        /// </summary>
        public Do.Input Input(InstanceRequest<TRequest> req)
        {
            if (InputHandler == null)
                return new Do.Input();
            return InputHandler(req, req.Request.QInt("resourceid"), req.Q("date").ToDateTime());
        }

        public Func<InstanceRequest<TRequest>, string, int, bool> DeleteHandler { get; set; }

        public Func<InstanceRequest<TRequest>, string, int, Do.Input> DeleteInputHandler { get; set; }

        /// <summary>
        /// On success the response tells the client to remove the event by spid and id before the
        /// caches are invalidated; a false result from the handler changes nothing here.
        /// </summary>
        public bool Delete(InstanceRequest<TRequest> req)
        {
            if (DeleteHandler == null)
            {
                req.SetErrorMessage("No delete handler has been configured for this calendar.");
                return false;
            }
            if (DeleteHandler(req, req.Request.Request.Spid, req.Request.Id))
            {
                req.AddRemoveCalendarEventResponse(req.Request.Request.Spid, req.Request.Id);
                Invalidate();
                return true;
            }
            return false;
        }

        public Do.Input DeleteInput(InstanceRequest<TRequest> req)
        {
            // Without a DeleteInputHandler, a generic confirmation form is built whose confirm
            // field offers Yes as 1 and No as 0.
            if (DeleteInputHandler == null)
            {
                var input = new Do.Input
                {
                    Title = "Are you sure you want to delete this?"
                };
                var field = input.AddField("Are you sure?", Do.InputFieldTypes.Options, "confirm", "1");
                field.AddOption("Yes", "1");
                field.AddOption("No", "0");
                return input;
            }
                
            return DeleteInputHandler(req, req.Request.Request.Spid, req.Request.Id);
        }
    }
}
