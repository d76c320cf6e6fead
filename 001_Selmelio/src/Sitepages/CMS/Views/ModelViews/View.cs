/*
 * Base class for a model view that sends client requests to named actions. Actions live in a
 * concurrent dictionary keyed by Action.Key. They are added by Start, by the Enable methods when
 * tabs add tables or calendars, by the plugin types found for the website, and on demand by
 * GetOrCreateAction. HandleRequest configures the view once and turns the first request of a
 * bundle into an InstanceRequest through GetRequest. It then runs the action and copies its
 * responses and refresh flag back onto the request. Subclasses supply Configure, GetRequest,
 * AddActionHook and the Instances factory.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.SymbolStore;
using System.Net.Sockets;
using Selmelio.Core;

using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using HtmlAgilityPack;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public abstract class View<TRequest> : ModelView
        where TRequest: class, iWebsiteRequest
    {
        bool IsConfigured = false;

        public enum Layouts
        {
            Horizontal,
            Vertical
        }

        public Instances<TRequest> Instances => _Instances.Value;


        public bool IsCollapsible { get; set; } = false;
        public Int32 MaximumHeight { get; set; }

        public Layouts Layout { get; set; } = Layouts.Horizontal;

        public ConsoleLogger Logger { get; }

        private ConcurrentDictionary<String, Action<TRequest>> _Actions { get; } = new ConcurrentDictionary<string, Action<TRequest>>();

        readonly object ConfigureLocker = new object();

        public View(iWebsite website, string section) : base(website, section)
        {
            Logger = WEBSITE.SERVICE.GetLogger(this);

            // Only the InstancesGetter delegate is passed here, so the abstract method is not
            // called while a subclass is still being constructed.
            _Instances = ApplicationExtensions.GetLazy<Instances<TRequest>>(InstancesGetter);
        }

        public View(iWebsite website): base(website)
        {
            Logger = WEBSITE.SERVICE.GetLogger(this);

            _Instances = ApplicationExtensions.GetLazy<Instances<TRequest>>(InstancesGetter);
        }
        



        /// <summary>
        /// Runs after construction, so AddActionHook, which AddAction calls, reaches a fully built
        /// subclass.
        /// </summary>
        public override void Start()
        {
            AddDefaultActions();
            Register();
        }


        private void AddActionPlugins()
        {
            var pluginTypes = this.PluginTypes(WEBSITE);

            foreach (var pluginType in pluginTypes)
            {
                // Each plugin type is tried on its own, with this view as the only constructor
                // argument. A failed construction or cast is logged and skipped, and the remaining
                // types are still added.
                try
                {
                    var plugin = (Action<TRequest>)Activator.CreateInstance(pluginType.Type, this);

                    AddAction(plugin);
                }
                catch (Exception ex)
                {
                    Logger.Important("Error adding PluginViewAction. type=" + pluginType.Type.FullName + ", ex=" + ex.ToString());
                }
            }
        }

        public IEnumerable<Action<TRequest>> Actions => _Actions.Values;

        public bool GetAction(string key, out Action<TRequest> action)
        {
            return _Actions.TryGetValue(key, out action);
        }

        public void Register()
        {
            if (WEBSITE is Website website)
            {
                website.ModelViews.Register(this);
            }
        }


        public void Refresh()
        {
            
        }

        public abstract Instances<TRequest> InstancesGetter();

        
        public void AddAction(Action<TRequest> action)
        {
            // An action without a Name is logged and dropped, even though the dictionary key is
            // Key, not Name.
            if (action.Name.IsEmpty())
            {
                Logger.Important("Error adding action. No name specified. type=" + action.GetType().FullName);
                return;

            }
            // TryAdd keeps the first action for each key. A later action with the same Key is
            // ignored and gets no AddActionHook call.
            if (_Actions.TryAdd(action.Key, action))
            {
                AddActionHook(action);
            }
        }

        public Action<TRequest>? GetOrCreateAction(Type type)
        {
            // The match is on the exact runtime type, so an instance of a subclass of type does
            // not count.
            var action = _Actions.Values.FirstOrDefault(a => a.GetType() == type);

            if (action != null)
            {
                return action;
            }

            try
            {
                // Needs a public constructor that takes this view. The as cast yields null for a
                // type that is not an Action of TRequest.
                action = Activator.CreateInstance(type, this) as Action<TRequest>;

                if (action != null)
                {
                    // The new instance is returned even when AddAction declines it for an empty
                    // Name or an existing Key.
                    AddAction(action);

                    return action;
                }
                else
                {
                    Logger.Important("could not instantiate action " + type.FullName);
                }
            }
            catch (Exception ex)
            {
                Logger.Important("could not instantiate action " + type.FullName + " because " + ex.Message);
            }

            return null;
        }

        public Action<TRequest>? FindAction(Type type)
        {
            return _Actions.Values.FirstOrDefault(a => a.GetType() == type);
        }

        public IEnumerable<Action<TRequest>> FindActions(Type type)
        {
            return _Actions.Values.Where(a => a.GetType() == type);
        }

        public void ConfigureIfNecessary()
        {
            if (IsConfigured)
            {
                return;
            }

            // Same double-checked pattern as Tab. Plugin actions are added before Configure, and
            // the flag is set only after OnConfigured, so a failure leaves the view to be
            // configured again on the next request.
            lock (ConfigureLocker)
            {
                if (IsConfigured)
                {
                    return;
                }

                AddActionPlugins();
                Configure();
                OnConfigured();
                IsConfigured = true;
            }
        }
        public virtual void OnConfigured()
        {

        }

        public virtual async Task<AsyncResult> HandleRequest(Action<TRequest> action, TRequest[] bundle)
        {

            ConfigureIfNecessary();

            // Only the first request of the bundle is used; First throws on an empty bundle.
            var req = bundle.First();

            var request = await GetRequest(req);

            // A null InstanceRequest and an invalid one both set an error message on the request
            // and return an AsyncResult with the same text, without running the action.
            if (request == null)
            {
                req.SetErrorMessage("Unable to process request.");

                return new AsyncResult("Unable to process request.");
            }

            if (!request.IsValid)
            {
                req.SetErrorMessage("Invalid request.");
                return new AsyncResult("Invalid request.");
            }

            try
            {
                var result = await action.Execute(request);

                // The responses and the refresh flag are written onto the original request only
                // after the action succeeds.
                req["responses"] = request.Responses;

                req["refresh"] = action.RefreshAfter;

                // System actions skip AddLogEntry, which does nothing unless overridden.
                if (!action.IsSystem)
                {
                    AddLogEntry(action, request);
                }

                return result;
            }
            catch (Exception ex)
            {
                // An exception from the action itself is logged and returned as an error result
                // with its full text, rather than being thrown to the caller.
                Logger.Important("Error executing action", ex);

                req.SetErrorMessage("Error executing action. details=" + ex.ToString());

                return new AsyncResult("Error executing action. details=" + ex.ToString());
            }
        }

        #region "Del"

        public virtual void AddLogEntry(Action<TRequest> action, InstanceRequest<TRequest> request)
        {

        }


        #endregion

        #region "Action Hooks"
        void AddDefaultActions()
        {
            AddAction(new Actions.Container<TRequest>(this));
            AddAction(new Actions.GetTab<TRequest>(this));
            AddAction(new Actions.Input<TRequest>(this));
            AddAction(new Actions.Refresh<TRequest>(this));
            AddAction(new Actions.TabRefresh<TRequest>(this));
            AddAction(new Actions.TabFilter<TRequest>(this));

            // The table and toggle actions are added by Start. Calendar, text input and page
            // publishing actions come only from their own Enable methods.
            EnableTables();
            EnableToggle();
        }

        bool IsTablesEnabled = false;
        public virtual void EnableTables()
        {
            // Each Enable method has its own flag, so repeated calls, such as one for each
            // AddTable, add the actions only once.
            if (IsTablesEnabled)
            {
                return;
            }

            AddAction(new Plugins.Tables.Actions.Search<TRequest>(this));
            AddAction(new Plugins.Tables.Actions.Page<TRequest>(this));
            AddAction(new Plugins.Tables.Actions.Preview<TRequest>(this));

            IsTablesEnabled = true;
        }

        bool IsCalendarEnabled = false;

        public void EnableCalendar()
        {
            if (IsCalendarEnabled)
            {
                return;
            }

            IsCalendarEnabled = true;

            AddAction(new Plugins.Calendars.Actions.Setup<TRequest>(this));
            AddAction(new Plugins.Calendars.Actions.Events<TRequest>(this));
            AddAction(new Plugins.Calendars.Actions.EventUpdate<TRequest>(this));
            AddAction(new Plugins.Calendars.Actions.EventCreate<TRequest>(this));
            AddAction(new Plugins.Calendars.Actions.EventDelete<TRequest>(this));
        }

        bool IsToggleEnabled = false;
        public void EnableToggle()
        {
            if (IsToggleEnabled) return;
            IsToggleEnabled = true;
            AddAction(new Actions.Toggle<TRequest>(this));
        }

        bool IsTextInputEnabled = false;
        public void EnableTextInput()
        {
            if (IsTextInputEnabled) return;
            IsTextInputEnabled = true;
            AddAction(new Actions.TextInput<TRequest>(this));
        }

        bool IsPagePublishingEnabled = false;
        public void EnablePagePublishing()
        {
            if (IsPagePublishingEnabled) return;

            IsPagePublishingEnabled = true;
            AddAction(new Actions.PublishPage<TRequest>(this));
        }

        #endregion

        private Lazy<Instances<TRequest>> _Instances { get; }

        /// <summary>
        /// Turns a raw request into an InstanceRequest; returning null makes HandleRequest reject
        /// the request.
        /// </summary>
        public abstract Task<InstanceRequest<TRequest>> GetRequest(TRequest req);

        public abstract void Configure();

        /// <summary>
        /// Called once for each action that AddAction newly accepts.
        /// </summary>
        public abstract void AddActionHook(Action<TRequest> action);

        public StorageTypes StorageType { get; set; }
    }


    
}
