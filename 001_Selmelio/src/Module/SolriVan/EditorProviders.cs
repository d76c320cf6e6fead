/*
 * Lets pluggable providers attach editing features to CMS editors for a given item spid.
 * EditorProviders keeps providers as singleton items grouped by spid. When an editor opens, AddTo
 * starts each matching provider once and lets it add to the editor, then runs attribute hooks,
 * per-spid OnEdit callbacks and the site-wide "edit" hook. Once started, the generic provider
 * bases register global Edit and Delete actions, and optionally a manager view, according to flags
 * that subclasses set through the With* helpers. Subclasses supply the item store, and in the
 * two-parameter form also the parent store, which create, delete and list tabs then use.
 */
using Selmelio.Database.Collections;
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Module.Pages3.Responses;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace Selmelio.Module.SolriVan;

/// <summary>
/// Singleton collection of editor providers, stored under EditorProvider.Spid and indexed by the
/// spid each provider edits.
/// </summary>
public class EditorProviders : OfItemsAbstractSingletons<EditorProvider, EditorProvider.Model>
{
    public EditorProviders(ArgyleFox api) : base(api.WEBSITE, EditorProvider.Spid)
    {
        API = api;
        // Groups providers by GetItemSpid with lowercased keys; several providers may share one
        // spid, and all of them are applied to that editor.
        BySpid = Lookups.CreateGroup(x => x.GetItemSpid(), y => y.ToLower());
    }

    private ArgyleFox API { get; }

    internal Database.Collections.OfItems<EditorProvider>.OfItemsLookupGroup<string> BySpid { get; }

    /// <summary>
    /// Wraps the type in a Model so the stored record carries the provider's full type name.
    /// </summary>
    public override EditorProvider Create(Type type)
    {
        return base.Create(new EditorProvider.Model(type));
    }

    /// <summary>
    /// Applies every provider registered for the editor's spid, starting each one first so its
    /// OnStarted work (global actions, manager view) exists before it adds to the editor. Datastore
    /// editors then get the attribute hooks and the OnEdit callbacks for their spid, with null
    /// callbacks skipped. The site-wide "edit" hook runs last, for every editor.
    /// </summary>
    internal async Task AddTo(Editor editor)
    {
        if (BySpid.TryGetValue(editor.Spid, out var items))
        {
            foreach (var item in items)
            {
                item.Start();
                item.AddTo(editor);
            }
        }

        if (editor is DatastoreItemEditor dEditor)
        {
            await EditorAttribute.Hooks.Invoke(dEditor);

            if (Hooks.OnEdit.TryGetValue(editor.Spid, out var hooks))
            {
                foreach (var hook in hooks.Where(x => x != null))
                {
                    hook(dEditor);
                }
            }
        }

        await WEBSITE.HOOKS.Trigger("edit", editor);
    }

    /// <summary>
    /// Starts all providers up front; repeating it has no further effect, because each provider's
    /// Start runs OnStarted only once.
    /// </summary>
    internal void Start()
    {
        foreach (var item in All.Values)
        {
            item.Start();
        }
    }

    /// <summary>
    /// Process-wide registry of callbacks run on datastore item editors, keyed by spid exactly as
    /// given.
    /// </summary>
    public static class Hooks
    {
        internal static ConcurrentDictionary<string, ConcurrentBag<System.Action<DatastoreItemEditor>>> OnEdit { get; } = new();

        /// <summary>
        /// Adds the callback to the existing bag for the spid, or creates a bag holding only this
        /// callback; duplicate subscriptions are kept and each one runs.
        /// </summary>
        public static void Subscribe(string spid, System.Action<DatastoreItemEditor> callback)
        {
            if (OnEdit.TryGetValue(spid, out var callbacks))
            {
                callbacks.Add(callback);
            }
            else
            {
                OnEdit.TryAdd(spid, new(){callback});
            }
        }
    }
}

/// <summary>
/// Base provider stored as a CMS item; subclasses name the spid they edit and add their own fields
/// or actions to editors.
/// </summary>
public abstract class EditorProvider : Selmelio.Sitepages.CMS.OfItem
{
    internal const string Spid = "argylefoxeditorproviders";

    protected EditorProvider(DatastoreItem d) : base(d)
    {

    }

    /// <summary>
    /// Feature flags that OnStarted reads in subclasses. Editing defaults to on; create, delete and
    /// manager default to off, so they must be set before Start.
    /// </summary>
    protected virtual bool IsEditEnabled { get; set; } = true;
    protected virtual bool IsCreateEnabled { get; set; } = false;
    protected virtual bool IsDeleteEnabled { get; set; } = false;
    protected virtual bool IsManagerEnabled { get; set; } = false;

    /// <summary>
    /// Guards OnStarted so it runs at most once per provider instance.
    /// </summary>
    bool IsStarted;

    public abstract string GetItemSpid();
    public abstract void AddTo(Editor editor);
    protected abstract PluginViewActionAsync GetCreateAction(View<ArgyleFoxRequest> view);
    public abstract Tab<ArgyleFoxRequest> GetListTab(PluginViewInstance req);

    internal void Start()
    {
        if(IsStarted)
            return;

        IsStarted = true;
        OnStarted();
    }

    protected virtual void OnStarted() { }

    public virtual void AddListViewFeatures(PluginViewInstance instance) { }

    /// <summary>
    /// Persisted record for a provider, holding the provider type's full name under the JSON key
    /// __typename__.
    /// </summary>
    public class Model : OfItemData<EditorProvider>
    {
        public Model(Type type)
        {
            TypeName = type.FullName;
        }

        [JsonProperty("__typename__")]
        public string TypeName { get; }
    }
}

/// <summary>
/// Provider for items held in one OfItems store, which GetMaster returns; fetching and deleting go
/// through that store unless overridden.
/// </summary>
public abstract class OfItemsEditorProviderBase<T> : EditorProvider where T : Selmelio.Sitepages.CMS.OfItem, IEditable
{
    protected OfItemsEditorProviderBase(DatastoreItem d) : base(d)
    {

    }

    protected abstract Selmelio.Sitepages.CMS.OfItems<T> GetMaster();

    protected virtual Task<AsyncResult<T>> GetAsync(int id)
    {
        return GetMaster().GetAsync(id);
    }

    protected virtual Task<AsyncResult> DeleteAsync(T item)
    {
        return GetMaster().DeleteAsync(item);
    }

    /// <summary>
    /// Registers a global Edit action when editing is enabled and a global Delete action when
    /// deleting is enabled. Because Start runs this only once, changing the flags after starting
    /// has no effect here.
    /// </summary>
    protected override void OnStarted()
    {
        base.OnStarted();

        if (IsEditEnabled)
        {
            WEBSITE.ArgyleFoxAPI().GlobalActions.Add(new GlobalEditorAction(this));
        }

        if (IsDeleteEnabled)
        {
            WEBSITE.ArgyleFoxAPI().GlobalActions.Add(new GlobalDeleteAction(this));
        }
    }

    /// <summary>
    /// Looks up the editor's item by id in the master store and lets the item add its own fields;
    /// an id with no item leaves the editor untouched.
    /// </summary>
    public override void AddTo(Editor editor)
    {
        var item = GetMaster().Get(editor.Id);

        item?.AddTo(editor);
    }

    protected void WithNoEditing()
    {
        IsEditEnabled = false;
    }

    protected void WithDeleting()
    {
        IsDeleteEnabled = true;
    }

    protected void WithCreate()
    {
        IsCreateEnabled = true;
    }

    /// <summary>
    /// Hook for subclasses to add columns or options to the list tab's table; the default returns
    /// the table unchanged.
    /// </summary>
    protected virtual Table<ArgyleFoxRequest, T> ConfigureTable(Table<ArgyleFoxRequest, T> table)
    {
        return table;
    }

    /// <summary>
    /// Global action that takes no input and shows no success toast; it answers with an Edit
    /// response for the item's spid and id.
    /// </summary>
    [ManualStart]
    public sealed class GlobalEditorAction : GlobalAction<T>
    {
        public GlobalEditorAction(OfItemsEditorProviderBase<T> editorProvider) : base(editorProvider.WEBSITE)
        {
            EditorProvider = editorProvider;
            Icon = "pencil-square";
            Label = "Edit";
            ContainsInput = false;
            IsSuccessfulToastEnabled = false;
        }

        private OfItemsEditorProviderBase<T> EditorProvider { get; }

        protected override Task<AsyncResult<T>> GetItem(int id)
        {
            return EditorProvider.GetAsync(id);
        }

        protected override Task<AsyncResult> Invoke(ArgyleFoxRequest req, T item)
        {
            req.Responses.Add(new Responses.Edit(item.GetSpid(), item.Id));

            return Task.FromResult(AsyncResult.Success);
        }
    }
    /// <summary>
    /// Global delete action that asks for input first and carries a large ListOrderWeight.
    /// </summary>
    [ManualStart]
    public sealed class GlobalDeleteAction : GlobalAction<T>
    {
        public GlobalDeleteAction(OfItemsEditorProviderBase<T> editorProvider) : base(editorProvider.WEBSITE)
        {
            EditorProvider = editorProvider;
            Icon = "trash";
            Label = "Delete";
            ContainsInput = true;
            ListOrderWeight = 99999;
        }

        private OfItemsEditorProviderBase<T> EditorProvider { get; }

        protected override Task<AsyncResult<T>> GetItem(int id)
        {
            return EditorProvider.GetAsync(id);
        }

        /// <summary>
        /// After a successful delete, removes the item's markup from the page using two selectors:
        /// for spid "page" and id 7 these are [data-spid="page"][data-id="7"] and
        /// [spid="page"][id="7"]. A failed result is returned as is, with no DOM change.
        /// </summary>
        protected override async Task<AsyncResult> Invoke(ArgyleFoxRequest req, T item)
        {
            var ret = await EditorProvider.DeleteAsync(item);

            if(ret)
            {
                req.Responses.Add(new RemoveDom($"[data-spid=\"{item.GetSpid()}\"][data-id=\"{item.Id}\"]", $"[spid=\"{item.GetSpid()}\"][id=\"{item.Id}\"]"));
            }

            return ret;
        }
    }
}

/// <summary>
/// Provider for top-level items whose create form and create logic come from delegates passed to
/// WithCreate, with an optional manager view configured by WithManager.
/// </summary>
public abstract class OfItemsEditorProvider<T> : OfItemsEditorProviderBase<T> where T : Selmelio.Sitepages.CMS.OfItem, IEditable
{
    protected OfItemsEditorProvider(DatastoreItem d) : base(d)
    {

    }

    /// <summary>
    /// Create delegates; while they are null, both create steps return a failed result saying
    /// "create is not implemented".
    /// </summary>
    protected Func<ArgyleFoxRequest, Task<AsyncResult<Input>>> _CreateInput;
    protected Func<ArgyleFoxRequest, Task<AsyncResult<T>>> _Create;
    View _Manager;

    /// <summary>
    /// Builds and starts the manager view only when WithManager was called before Start.
    /// </summary>
    protected override void OnStarted()
    {
        base.OnStarted();

        if(IsManagerEnabled)
        {
            _Manager = new View(this );
            _Manager.Start();
        }
    }
    /// <summary>
    /// Adds the manager view's management field before the base provider lets the item add its own
    /// fields.
    /// </summary>
    public override void AddTo(Editor editor)
    {
        if(IsManagerEnabled)
        {
            editor.Tabs.Manager.AddManagementField(View.Name );
        }

        base.AddTo(editor);
    }

    /// <summary>
    /// Also sets IsCreateEnabled, which makes AddListViewFeatures offer the create action.
    /// </summary>
    protected void WithCreate(Func<ArgyleFoxRequest, Task<AsyncResult<Input>>> getInput, Func<ArgyleFoxRequest, Task<AsyncResult<T>>> execute)
    {
        WithCreate();

        _CreateInput = getInput;
        _Create = execute;
    }

    protected virtual async Task<AsyncResult<Input>> GetCreateInput(ArgyleFoxRequest req)
    {
        if (_CreateInput == null)
            return new("create is not implemented");

        var ret = await _CreateInput(req);

        return ret;
    }

    protected virtual async Task<AsyncResult<T>> ReceiveCreateInput(ArgyleFoxRequest req )
    {
        if (_Create == null)
            return new("create is not implemented");

        var ret = await _Create(req);

        return ret;
    }

    protected override PluginViewActionAsync GetCreateAction(View<ArgyleFoxRequest> view )
    {
        return new CreateAction(view, this);
    }

    /// <summary>
    /// Create button in the list view: GetInput returns the provider's create form, Invoke passes
    /// the submitted request to the create delegate, and the view refreshes afterwards.
    /// </summary>
    public class CreateAction : PluginViewActionAsync
    {
        public CreateAction(View<ArgyleFoxRequest> view, OfItemsEditorProvider<T> provider) : base(view)
        {
            EditorProvider = provider;
            Icon = "plus";
            ContainsInput = true;
            RefreshAfter = true;
            IsButton = true;
        }

        public override string Label => "Create " + typeof(T).ToLabel();

        private OfItemsEditorProvider<T> EditorProvider { get; }

        protected override async Task<AsyncResult> Invoke(InstanceRequest<ArgyleFoxRequest> req)
        {
            var ret = await EditorProvider.ReceiveCreateInput(req.Request);

            return ret;
        }

        public override Task<AsyncResult<Input>> GetInput(InstanceRequest<ArgyleFoxRequest> req)
        {
            return EditorProvider.GetCreateInput(req.Request);
        }
    }

    protected System.Action<Instance, T> _ConfigureManager { get; private set; }

    /// <summary>
    /// Turns the manager on; the callback later configures each manager Instance with its loaded
    /// item.
    /// </summary>
    protected void WithManager(System.Action<Instance, T> onManager)
    {
        IsManagerEnabled = true;

        _ConfigureManager = onManager;
    }

    public override Tab<ArgyleFoxRequest> GetListTab(PluginViewInstance req)
    {
        return new ListTab(req, this);
    }
    /// <summary>
    /// Adds the list tab to the given view, and adds the create action only when create is enabled.
    /// </summary>
    public override void AddListViewFeatures(PluginViewInstance instance)
    {
        instance.Tabs.Add(GetListTab(instance));

        if (IsCreateEnabled)
        {
            instance.View.AddAction(GetCreateAction(instance.View));
        }
    }

    /// <summary>
    /// Manager view for items of T; constructing it also starts it.
    /// </summary>
    [ManualStart]
    public class View : PluginView
    {
        public View(OfItemsEditorProvider<T> provider) : base(provider.WEBSITE)
        {
            Provider = provider;

            Start();

            System.Console.WriteLine($"[{Name}] View instantiated");
        }

        protected OfItemsEditorProvider<T> Provider { get; }

        public override string Section => Name;

        /// <summary>
        /// Static per closed generic type, so each T gets its own section name: "view" followed by
        /// the ToMD5 form of the view type's full name.
        /// </summary>
        public static readonly string Name = $"view{typeof(View).FullName.ToMD5()}";

        public override void Configure()
        {

        }

        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(Provider, this, spid, id, field);
        }
    }

    /// <summary>
    /// Manager instance for one item: the item is loaded by AppId from the master store and passed
    /// to the WithManager callback.
    /// </summary>
    public class Instance : PluginViewInstance<T>
    {
        public Instance(OfItemsEditorProvider<T> provider, View req, string spid, int id, string field) : base(req, spid, id, field)
        {
            Provider = provider;
        }

        protected OfItemsEditorProvider<T> Provider { get; }

        public override Task Configure(T parent)
        {
            Provider._ConfigureManager.Invoke(this, parent);

            return Task.CompletedTask;
        }

        public override Task<AsyncResult<T>> GetParentItem()
        {
            return Provider.GetAsync(AppId);
        }
    }

    /// <summary>
    /// Tab titled with T's class name plus "s", so "Article" becomes "Articles".
    /// </summary>
    public class ListTab : PluginViewTab<T>
    {
        public ListTab(PluginViewInstance req, OfItemsEditorProvider<T> provider) : base(req, typeof(T).Name + "s")
        {
            Provider = provider;
        }

        OfItemsEditorProvider<T> Provider { get; }

        public override void Configure()
        {
            // Lists every item in the master store, then lets the provider adjust the table.
            var table = AddTable(() => Provider.GetMaster().All.Values);

            Provider.ConfigureTable(table);
        }
    }
}

/// <summary>
/// Provider for child items that belong to a TParent item: create actions resolve the parent first
/// and pass it to the delegates, and deletes go through the parent.
/// </summary>
public abstract class OfItemsEditorProvider<TParent, T> : OfItemsEditorProviderBase<T> where TParent : Selmelio.Sitepages.CMS.OfItem, IEditable where T : Selmelio.Sitepages.CMS.OfItem, IEditable
{
    protected OfItemsEditorProvider(DatastoreItem d) : base(d)
    {

    }

    protected Func<ArgyleFoxRequest, TParent, Task<AsyncResult<Input>>> _CreateInput;
    protected Func<ArgyleFoxRequest, TParent, Task<AsyncResult<T>>> _Create;

    View _Manager;

    protected abstract Selmelio.Sitepages.CMS.OfItems<TParent> GetParentMaster();
    protected abstract Task<AsyncResult<TParent>> GetParent(T item);
    protected abstract Task<AsyncResult> DeleteAsync(TParent parent, T item);


    /// <summary>
    /// Sealed so every delete resolves the item's parent first. A missing parent gives a failed
    /// result without deleting anything; otherwise the parent-aware overload does the work.
    /// </summary>
    protected sealed override async Task<AsyncResult> DeleteAsync(T item)
    {
        var parent = await GetParent(item);

        if (!parent)
        {
            return new("delete item failed because parent not found");
        }
         
        var ret = await DeleteAsync(parent.Data, item);

        return ret;
    }

    protected override void OnStarted()
    {
        base.OnStarted();

        if (IsManagerEnabled)
        {
            // The view is marked for manual start, so it is started here.
            _Manager = new View(this);
            _Manager.Start();
        }
    }
    /// <summary>
    /// Unlike the single-type provider, this adds the item's own fields before the management
    /// field.
    /// </summary>
    public override void AddTo(Editor editor)
    {
        base.AddTo(editor);

        if (IsManagerEnabled)
        {
            editor.Tabs.Manager.AddManagementField(View.Name);
        }
    }

    /// <summary>
    /// Parent-aware form: both delegates also receive the TParent that the create action resolved.
    /// </summary>
    protected void WithCreate(Func<ArgyleFoxRequest, TParent, Task<AsyncResult<Input>>> getInput, Func<ArgyleFoxRequest, TParent, Task<AsyncResult<T>>> execute)
    {
        WithCreate();

        _CreateInput = getInput;
        _Create = execute;
    }

    protected virtual async Task<AsyncResult<Input>> GetCreateInput(ArgyleFoxRequest req, TParent parent)
    {
        if (_CreateInput == null)
            return new("create is not implemented");

        var ret = await _CreateInput(req, parent);

        return ret;
    }

    protected virtual async Task<AsyncResult<T>> ReceiveCreateInput(ArgyleFoxRequest req, TParent parent)
    {
        if (_Create == null)
            return new("create is not implemented");

        var ret = await _Create(req, parent);

        return ret;
    }

    protected override PluginViewActionAsync GetCreateAction(View<ArgyleFoxRequest> view)
    {
        return new CreateAction(view, this);
    }

    /// <summary>
    /// Create action bound to a parent: GetItem loads the TParent by id from the parent store, and
    /// that parent is handed to the form and create steps.
    /// </summary>
    public class CreateAction : PluginViewActionAsync<TParent>
    {
        public CreateAction(View<ArgyleFoxRequest> view, OfItemsEditorProvider<TParent, T> provider) : base(view)
        {
            EditorProvider = provider;
            Icon = "plus";
            ContainsInput = true;
            RefreshAfter = true;
            IsButton = true;
        }

        public override string Label => "Create " + typeof(T).ToLabel();

        private OfItemsEditorProvider<TParent, T> EditorProvider { get; }

        protected override async Task<AsyncResult> Invoke(InstanceRequest<ArgyleFoxRequest> req, TParent parent)
        {
            var ret = await EditorProvider.ReceiveCreateInput(req.Request, parent);

            return ret;
        }

        protected override Task<AsyncResult<Input>> GetInput(InstanceRequest<ArgyleFoxRequest> req, TParent parent)
        {
            return EditorProvider.GetCreateInput(req.Request, parent);
        }

        protected override Task<AsyncResult<TParent>> GetItem(int id)
        {
            return EditorProvider.GetParentMaster().GetAsync(id);
        }
    }

    protected System.Action<Instance, T> _ConfigureManager { get; private set; }

    protected void WithManager(System.Action<Instance, T> onManager)
    {
        IsManagerEnabled = true;

        _ConfigureManager = onManager;
    }

    public override Tab<ArgyleFoxRequest> GetListTab(PluginViewInstance req)
    {
        return new ListTab(req, this);
    }
    public override void AddListViewFeatures(PluginViewInstance instance)
    {
        instance.Tabs.Add(GetListTab(instance));

        if (IsCreateEnabled)
        {
            instance.View.AddAction(GetCreateAction(instance.View));
        }
    }

    /// <summary>
    /// Manager view for child items; unlike the single-type view, its constructor does not start
    /// it, only OnStarted does.
    /// </summary>
    [ManualStart]
    public class View : PluginView
    {
        public View(OfItemsEditorProvider<TParent, T> provider) : base(provider.WEBSITE)
        {
            Provider = provider;
        }

        protected OfItemsEditorProvider<TParent, T> Provider { get; }

        public override string Module => "na";

        public override string Section => Name;

        /// <summary>
        /// The section name is the ToMD5 form of the closed view type's full name, with no prefix,
        /// so it differs for each TParent and T pair.
        /// </summary>
        public static readonly string Name = typeof(View).FullName.ToMD5();

        public override void Configure()
        {

        }

        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            return new Instance(Provider, this, spid, id, field);
        }
    }

    public class Instance : PluginViewInstance<T>
    {
        public Instance(OfItemsEditorProvider<TParent, T> provider, View req, string spid, int id, string field) : base(req, spid, id, field)
        {
            Provider = provider;
        }

        protected OfItemsEditorProvider<TParent, T> Provider { get; }

        public override Task Configure(T parent)
        {
            Provider._ConfigureManager.Invoke(this, parent);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Loads the managed item by AppId from the item's own master store, not from the parent
        /// store.
        /// </summary>
        public override Task<AsyncResult<T>> GetParentItem()
        {
            return Provider.GetAsync(AppId);
        }
    }

    public class ListTab : PluginViewTab<T>
    {
        public ListTab(PluginViewInstance req, OfItemsEditorProvider<TParent, T> provider) : base(req, typeof(T).Name + "s")
        {
            Provider = provider;
        }

        OfItemsEditorProvider<TParent, T> Provider { get; }

        public override void Configure()
        {
            // Lists all items in the master store, across every parent.
            var table = AddTable(() => Provider.GetMaster().All.Values);

            Provider.ConfigureTable(table);
        }
    }
}
