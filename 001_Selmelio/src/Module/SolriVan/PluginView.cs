using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// A back-office manager view.
    /// </summary>
    public interface IPluginView
    {
        string Module { get; }
        string Section { get; }
        void Configure();
        void Start();
        Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field);
    }

    /// <summary>
    /// A model view of the back office. Each of its actions answers the back-office action named by
    /// its key; the instance an action works on is chosen by the appspid, appid and appfield of the
    /// request.
    /// </summary>
    public abstract class PluginView : View<ArgyleFoxRequest>, IPluginView
    {
        public PluginView(iWebsite website) : base(website)
        {
        }

        /// <summary>
        /// Builds the instance of this view for one item (spid, id) and field.
        /// </summary>
        public abstract Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field);

        /// <summary>
        /// By default there is one instance per spid, id and field, shared by every user.
        /// </summary>
        public override Instances<ArgyleFoxRequest> InstancesGetter()
        {
            return new PluginViewInstances(this);
        }

        /// <summary>
        /// A valid request has its instance configured, and the instance and its footer bar
        /// written into the answer, before the action runs.
        /// </summary>
        public override async Task<InstanceRequest<ArgyleFoxRequest>> GetRequest(ArgyleFoxRequest req)
        {
            InstanceRequest<ArgyleFoxRequest> request = new PluginViewRequest(req, this);

            if (request.IsValid)
                await request._Configure();

            return request;
        }

        /// <summary>
        /// Binds the action's key to a back-office handler that runs the action through this view.
        /// </summary>
        public override void AddActionHook(Selmelio.Sitepages.CMS.Views.ModelViews.Action<ArgyleFoxRequest> action)
        {
            ArgyleFoxRequest.Hooks.AddAsync(new ArgyleFoxRequestAttribute(action.Key), bundle => HandleRequest(action, bundle));
        }
    }

    /// <summary>
    /// One request to a plugin view. Its instance is the view's instance for the app item of the
    /// request.
    /// </summary>
    public class PluginViewRequest : InstanceRequest<ArgyleFoxRequest>
    {
        public PluginViewRequest(ArgyleFoxRequest req, View<ArgyleFoxRequest> view) : base(req, view)
        {
        }

        public override Instance<ArgyleFoxRequest> InstanceGetter()
        {
            return View.Instances.Get(this);
        }

        public override bool IsValid => Instance != null && Request.Session != null;
    }

    /// <summary>
    /// The instances of a plugin view, built once per spid, id and field and kept.
    /// </summary>
    public class PluginViewInstances : Instances<ArgyleFoxRequest>
    {
        public PluginViewInstances(PluginView view)
        {
            View = view;
        }

        public PluginView View { get; }

        private ConcurrentDictionary<string, Instance<ArgyleFoxRequest>> All { get; } = new ConcurrentDictionary<string, Instance<ArgyleFoxRequest>>();

        public Instance<ArgyleFoxRequest> Get(string spid, int id, string field)
        {
            var key = spid + "|" + id + "|" + field;

            if (All.TryGetValue(key, out var instance))
                return instance;

            lock (All)
            {
                if (All.TryGetValue(key, out instance))
                    return instance;

                instance = View.CreateInstance(spid, id, field);

                if (instance != null)
                    All.TryAdd(key, instance);

                return instance;
            }
        }

        public override Instance<ArgyleFoxRequest> Get(InstanceRequest<ArgyleFoxRequest> req)
        {
            return Get(req.AppSpid, req.AppId, req.AppField);
        }
    }

    /// <summary>
    /// The instance of a plugin view for one item and field.
    /// </summary>
    public abstract class PluginViewInstance : Instance<ArgyleFoxRequest>
    {
        public PluginViewInstance(View<ArgyleFoxRequest> view, string appSpid, int appId, string appField) : base(view, appSpid, appId, appField)
        {
        }

        /// <summary>
        /// Adds the tabs that set who may see the item: the security roles it requires and the
        /// users it is given to.
        /// </summary>
        public void AddSecurityTabs(Selmelio.Sitepages.CMS.OfItem item)
        {
            var permission = WEBSITE.ArgyleFoxAPI().Permissions.GetOrCreate(item.DatastoreItem.Spid, item.Id);

            Tabs.Add(new Views.PermissionsManager.Roles(this, permission));
            Tabs.Add(new Views.PermissionsManager.Users(this, permission));
        }
    }

    /// <summary>
    /// The instance of a plugin view that works on one item of type T, loaded by GetParentItem.
    /// </summary>
    public abstract class PluginViewInstance<T> : Instance<ArgyleFoxRequest, T> where T : class
    {
        public PluginViewInstance(View<ArgyleFoxRequest> view, string appSpid, int appId, string appField) : base(view, appSpid, appId, appField)
        {
        }

        /// <summary>
        /// Configuration goes through Configure(T), once the item is loaded.
        /// </summary>
        public override void Configure()
        {
        }
    }

    /// <summary>
    /// A synchronous action of a plugin view: Invoke does the work and Input asks for what it
    /// needs.
    /// </summary>
    public abstract class PluginViewAction : InternalAction<ArgyleFoxRequest>
    {
        public PluginViewAction(View<ArgyleFoxRequest> view) : base(view)
        {
        }
    }

    /// <summary>
    /// A synchronous action of a plugin view that acts on one item of type T.
    /// </summary>
    public abstract class PluginViewAction<T> : InternalAction<ArgyleFoxRequest, T> where T : class, iItem
    {
        public PluginViewAction(View<ArgyleFoxRequest> view) : base(view)
        {
        }
    }

    /// <summary>
    /// An asynchronous action of a plugin view.
    /// </summary>
    public abstract class PluginViewActionAsync : ActionAsync<ArgyleFoxRequest>
    {
        public PluginViewActionAsync(View<ArgyleFoxRequest> view) : base(view)
        {
        }
    }

    /// <summary>
    /// An asynchronous action of a plugin view on one item of type TParent. The item is loaded by
    /// GetItem from the id the action acts on: the app id for a button, the row id otherwise.
    /// </summary>
    public abstract class PluginViewActionAsync<TParent> : PluginViewActionAsync where TParent : class
    {
        public PluginViewActionAsync(View<ArgyleFoxRequest> view) : base(view)
        {
        }

        protected abstract Task<AsyncResult<TParent>> GetItem(int id);

        protected abstract Task<AsyncResult> Invoke(InstanceRequest<ArgyleFoxRequest> req, TParent parent);

        /// <summary>
        /// By default the action asks for a confirmation.
        /// </summary>
        protected virtual Task<AsyncResult<Input>> GetInput(InstanceRequest<ArgyleFoxRequest> req, TParent parent)
        {
            return base.GetInput(req);
        }

        protected sealed override async Task<AsyncResult> Invoke(InstanceRequest<ArgyleFoxRequest> req)
        {
            var item = await GetItem(req.GetIdFor(this));

            if (!item)
                return item;

            return await Invoke(req, item.Data);
        }

        public sealed override async Task<AsyncResult<Input>> GetInput(InstanceRequest<ArgyleFoxRequest> req)
        {
            var item = await GetItem(req.GetIdFor(this));

            if (!item)
                return new AsyncResult<Input>(item.ErrorMessage);

            return await GetInput(req, item.Data);
        }
    }

    /// <summary>
    /// A tab of a plugin view listing items of type T.
    /// </summary>
    public abstract class PluginViewTab<T> : Tab<ArgyleFoxRequest, T>, iPluginViewTab<T>, iPluginViewTab
        where T : Selmelio.Sitepages.CMS.OfItem
    {
        public PluginViewTab(Instance<ArgyleFoxRequest> instance, string label) : base(instance, label)
        {
        }

        public PluginViewTab(Instance<ArgyleFoxRequest> instance, string name, string label) : base(instance, name, label)
        {
        }

        public Instance<ArgyleFoxRequest> Request => Instance;
    }

    /// <summary>
    /// A tab of a plugin view listing objects of any type T, described by an item configuration.
    /// </summary>
    public abstract class PluginViewObjectTab<T> : ObjectTab<ArgyleFoxRequest, T> where T : class
    {
        public PluginViewObjectTab(Instance<ArgyleFoxRequest> instance, string label, ItemConfiguration<T> itemConfiguration) : base(instance, label, itemConfiguration)
        {
        }

        public PluginViewObjectTab(Instance<ArgyleFoxRequest> instance, string name, string label, ItemConfiguration<T> itemConfiguration) : base(instance, name, label, itemConfiguration)
        {
        }
    }
}
