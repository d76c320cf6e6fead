/*
 * Builds the tab list of a datastore item editor, typed field models for datastore columns, and a
 * per-user plugin view whose tabs, tables and buttons come from registered callbacks.
 * DatastoreItemEditorTabs reads up to twelve numbered tab names from the editor's datastore and
 * adds named tabs with fixed indexes as they are first read. The field classes preset the name,
 * label, field type and options. ManagementField stores a configuration callback in a static
 * dictionary keyed by spid, id and field. When a DynamicPluginViewInstance with the same key is
 * configured, it adds a refresh action and runs that callback, which adds tabs, tables and
 * buttons. Instances are cached per user and then per spid, field and id, so repeated requests
 * reach the same instance and the actions it has registered.
 */
using Selmelio.Core; 
using Selmelio.Sitepages.CMS; 
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using static Selmelio.Module.SolriVan.DynamicPluginView;
using static System.Net.Mime.MediaTypeNames;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Holds the tab set of one editor. The full list is built on the first read of All, and each
    /// named tab is resolved on its first access, adding itself to that list if no tab with its
    /// name exists.
    /// </summary>
    public class DatastoreItemEditorTabs
    {
        public Editor Editor { get; }

        public DatastoreItemEditorTabs(Editor editor)
        {
            Editor       = editor;
            // Only the cached list and the lazy getters are set up here; no getter runs yet, so
            // Editor and its Datastore need to be ready only when a property is first read.
            _All         = new Cached<ConcurrentBag<EditorTab>>(AllGetter);
            _Properties  = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(PropertiesGetter);
            _Manager     = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(ManagerGetter);
            _Content     = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(ContentGetter);
            _LargeScreens = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(LargeGetter);
            _MediumScreens = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(MediumGetter);
            _SmallScreens = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(SmallGetter);
            _History     = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy<EditorTab>(HistoryGetter);
        }

        private Cached<ConcurrentBag<EditorTab>> _All { get; }
        public ConcurrentBag<EditorTab> All { get { return _All.Value; } }
        /// <summary>
        /// Reads "tabname1" through "tabname12" and makes a tab for each nonempty name, each with
        /// its own number as index and its fields added. Tab 1 is made even when its name is empty,
        /// so the list never starts out empty. Example: names stored only under 1 and 3 give two
        /// tabs with indexes 1 and 3.
        /// </summary>
        private ConcurrentBag<EditorTab> AllGetter()
        {
            var tabs = new ConcurrentBag<EditorTab>();
            for (int i = 1; i < 13; i++)
            {
                string name = Editor.Datastore.Data.Get("tabname" + i);
                if (name.IsEmpty() == false || i == 1)
                {
                    EditorTab tab = new EditorTab(Editor, Editor.Spid, Editor.Id, i) { Name = name };
                    tab.AddFields();
                    tabs.Add(tab);
                }
            }
            return tabs;
        }
        private Lazy<EditorTab> _Properties { get; }
        public EditorTab Properties { get { return _Properties.Value; } }
        private Lazy<EditorTab> _Manager { get; }
        public EditorTab Manager { get { return _Manager.Value; } }
        private Lazy<EditorTab> _Content { get; }
        public EditorTab Content { get { return _Content.Value; } }
        private Lazy<EditorTab> _LargeScreens { get; }
        public EditorTab LargeScreens { get { return _LargeScreens.Value; } }
        private Lazy<EditorTab> _MediumScreens { get; }
        public EditorTab MediumScreens { get { return _MediumScreens.Value; } }
        private Lazy<EditorTab> _SmallScreens { get; }
        public EditorTab SmallScreens { get { return _SmallScreens.Value; } }
        private Lazy<EditorTab> _History { get; }
        public EditorTab History { get { return _History.Value; } }
        /// <summary>
        /// Takes the lowest Index across All, disabled tabs included, unlike Ordered, which skips
        /// them.
        /// </summary>
        public EditorTab First { get { return All.OrderBy((t) => { return t.Index; }).FirstOrDefault(); } }
        private EditorTab PropertiesGetter()
        {
            // Properties, Manager and Content keep whatever index they already have: the
            // count-based index from Create, or the index of an existing tab with the same name.
            var tab = GetOrCreate("Properties");
            return tab;
        }
        private EditorTab ManagerGetter()
        {
            var tab = GetOrCreate("Manager");
            return tab;
        }
        private EditorTab ContentGetter()
        {
            var tab = GetOrCreate("Content");
            return tab;
        }
        private EditorTab LargeGetter()
        {
            var tab = GetOrCreate("Desktop & Large Screens");
            // The screen-size tabs are pinned to indexes 6, 7 and 8 even when a tab with that name
            // already existed. Because each getter is lazy, this is done once per editor.
            tab.Index = 6;
            return tab;
        }
        private EditorTab MediumGetter()
        {
            var tab = GetOrCreate("Tablets & Medium Sized Screens");
            tab.Index = 7;
            return tab;
        }
        private EditorTab SmallGetter()
        {
            var tab = GetOrCreate("Phones & Small Sized Screens");
            tab.Index = 8;
            return tab;
        }
        private EditorTab HistoryGetter()
        {
            var tab = GetOrCreate("History");
            // Index 99 sorts History after the numbered tabs, which run 1 to 12, in Ordered.
            tab.Index = 99;
            return tab;
        }

        /// <summary>
        /// Leaves out tabs that Remove has disabled, then sorts by Index. Tabs that share an index
        /// keep the bag's enumeration order, which ConcurrentBag does not specify.
        /// </summary>
        public EditorTab[] Ordered()
        {
            return All.Where((t) => { return t.IsEnabled; })
                      .OrderBy((t) => { return t.Index; })
                      .ToArray();
        }
        public EditorTab Get(string name)
        {
            // Compares the lowercased names and returns the first match in the bag's enumeration
            // order, or null when none matches.
            return All.FirstOrDefault((t) => { return t.Name.ToLower() == name.ToLower(); });
        }
        public bool Get(string name, out EditorTab tab)
        {
            tab = Get(name);
            return tab != null;
        }
        /// <summary>
        /// Matches with IsSameAs and creates a tab only when none matches, so repeated calls with
        /// one name return the same tab.
        /// </summary>
        public EditorTab GetOrCreate(string name)
        {
            var tab = All.FirstOrDefault((t) => { return t.Name.IsSameAs(name); });
            if (tab != null) return tab;
            return Create(name);
        }
        public EditorTab Create(string name, int index)
        {
            EditorTab tab = Create(name);
            tab.Index = index;
            return tab;
        }
        /// <summary>
        /// The new tab's Index is the count of All before it is added. Example: with three tabs
        /// present, the new one gets index 3. No name check is done here, so calling Create twice
        /// with one name adds two tabs. Unlike tabs from AllGetter, these get no number passed to
        /// their constructor and no AddFields call.
        /// </summary>
        public EditorTab Create(string name)
        {
            EditorTab tab = new EditorTab(Editor, Editor.Spid, Editor.Id) { Name = name };
            tab.Index = All.Count();
            All.Add(tab);
            return tab;
        }
        public EditorTab Add(string name)
        {
            return GetOrCreate(name);
        }
        /// <summary>
        /// Overwrites the index of an existing tab as well as setting the index of a new one.
        /// </summary>
        public EditorTab Add(string name, int index)
        {
            var tab = GetOrCreate(name);
            tab.Index = index;
            return tab;
        }

        /// <summary>
        /// Only disables the tab. It stays in All, so Get, GetOrCreate and First can still return
        /// it, and only Ordered hides it.
        /// </summary>
        public void Remove(string name)
        {
            EditorTab tab;
            if (Get(name, out tab))
            {
                tab.IsEnabled = false;
            }
        }
    }
    /// <summary>
    /// Presets an image column. The alt-tag flag is nullable and is written to JSON under the name
    /// isalttagenabled.
    /// </summary>
    public class ImageField : DatastoreField.Model
    {
        public ImageField(string columnName, string label)
        {
            Name      = columnName;
            Label     = label;
            FieldType = DatastoreField.Types.image;
        }

        [global::Newtonsoft.Json.JsonProperty("isalttagenabled")]
        public bool? IsAltTagEnabled { get; set; }
    }
    public class HtmlField : DatastoreField.Model
    {
        public HtmlField(string columnName, string label)
        {
            Name       = columnName;
            Label      = label;
            FieldType  = DatastoreField.Types.html_full;
            // CustomData is created here so that the MaximumWords setter can write to it straight
            // away.
            CustomData = new Dictionary<string, string>();
        }
        /// <summary>
        /// Stored as text under "maximumwords" in CustomData and read back through Get&lt;int&gt;.
        /// </summary>
        public int MaximumWords
        {
            get { return CustomData.Get<int>("maximumwords"); }
            set { CustomData["maximumwords"] = value.ToString(); }
        }
    }
    public class TextAreaField : DatastoreField.Model
    {
        /// <summary>
        /// Chains to the two-argument constructor first, so name, label and type are set before
        /// Height.
        /// </summary>
        public TextAreaField(string columnName, string label, int height) : this(columnName, label)
        {
            Height = height;
        }
        public TextAreaField(string columnName, string label)
        {
            Name      = columnName;
            Label     = label;
            FieldType = DatastoreField.Types.textarea;
        }
    }
    public class NumberField : DatastoreField.Model
    {
        public NumberField(string columnName, string label)
        {
            Name      = columnName;
            Label     = label;
            FieldType = DatastoreField.Types.number_selector;
        }
    }
    public class TextField : DatastoreField.Model
    {
        public TextField(string columnName, string label)
        {
            Name      = columnName;
            Label     = label;
            FieldType = DatastoreField.Types.text;
        }
    }
    /// <summary>
    /// Registers the callback under the spid made from the collection's datastore name plus
    /// "-label", with id -1 and field "manager". The instance opened for that exact spid, id and
    /// field runs the callback when it is configured. AddCallback uses TryAdd, so a later
    /// registration for the same key is ignored.
    /// </summary>
    public class ManagementField<T> : ManagementField where T : OfItem
    {
        public ManagementField(OfItems<T> itemsCollection, System.Action<DynamicPluginViewInstance> configureCallback) : base("manager", DynamicPluginView.Name)
        {
            DynamicPluginViewInstance.AddCallback(itemsCollection.Datastore.Name + "-label", -1, this.Name, configureCallback);
        }
    }

    /// <summary>
    /// An app-type field whose Options holds the plugin view name. That name is how the field
    /// points the editor at a view. Fields without their own name use "manager".
    /// </summary>
    public class ManagementField : DatastoreField.Model
    {
        public const String DefaultName = "manager";
        public ManagementField(String pluginViewName) : this(DefaultName, pluginViewName)
        {
        }
        public ManagementField(String fieldName, String pluginViewName)
        {
            this.Name      = fieldName;
            this.Label     = "Manager";
            this.FieldType = DatastoreField.Types.app;
            this.Options   = pluginViewName;
        }
        /// <summary>
        /// Keys the callback by the item's spid and id, so each item gets its own entry. Building
        /// this field again for the same item keeps the first callback.
        /// </summary>
        public ManagementField(iOfItem item, System.Action<DynamicPluginViewInstance> configureCallback) : this(DefaultName, DynamicPluginView.Name)
        {
            DynamicPluginViewInstance.AddCallback(item.GetSpid(), item.Id, this.Name, configureCallback);
        }
    }
    /// <summary>
    /// Options holds the enum's full type name with "+" replaced by ".". Example: the nested enum
    /// Outer+Kind is stored as Outer.Kind.
    /// </summary>
    public class EnumField : DatastoreField.Model
    {
        public EnumField(String fieldName, String label, Type enumType)
        {
            this.Name      = fieldName;
            this.Label     = label;
            this.FieldType = DatastoreField.Types._enum;
            this.Options   = enumType.FullName.DoReplace("+", ".");
        }
    }
    /// <summary>
    /// Options keeps both labels as "trueLabel,falseLabel". With the short constructor the labels
    /// are Enabled and Disabled.
    /// </summary>
    public class ToggleField : DatastoreField.Model
    {
        public ToggleField(String fieldName, String label) : this(fieldName, label, "Enabled", "Disabled")
        {
        }
        public ToggleField(String fieldName, String label, String trueLabel, String falseLabel)
        {
            this.Name      = fieldName;
            this.Label     = label;
            this.FieldType = DatastoreField.Types.toggle;
            this.Options   = trueLabel + "," + falseLabel;
        }

        public String True
        {
            get { return GetOption(0); }
            set { SetOption(0, value); }
        }

        public String False
        {
            get { return GetOption(1); }
            set { SetOption(1, value); }
        }
        /// <summary>
        /// Reading either label repairs Options as a side effect. Empty Options becomes
        /// "Enabled,Disabled", and a single entry gets ",Disabled" appended. Example: "On" becomes
        /// "On,Disabled", so index 1 always exists.
        /// </summary>
        private String[] GetOptions()
        {
            if (this.Options.IsEmpty())
            {
                this.Options = "Enabled,Disabled";
            }
            var options = this.Options.Split(',');
            if (options.Length > 1)
            {
                return options;
            }
            this.Options += ",Disabled";
            return this.Options.Split(',');
        }
        private String GetOption(int index)
        {
            return GetOptions()[index];
        }
        /// <summary>
        /// An empty label is ignored, so neither label can be cleared. Otherwise the entry at the
        /// index is replaced and the list is joined again with commas.
        /// </summary>
        private void SetOption(int index, string label)
        {
            if (label.IsEmpty()) return;
            var options = GetOptions().ToList();
            options[index] = label;
            this.Options = options.Join(",");
        }
    }
}

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Base for actions tied to one DynamicPluginViewInstance. Subclasses supply the label and
    /// OnInvoke, and the framework calls Invoke.
    /// </summary>
    public abstract class DynamicPluginViewInstanceAction : PluginViewAction
    {
        public DynamicPluginViewInstance Instance { get; }
        public DynamicPluginViewInstanceAction(DynamicPluginViewInstance instance) : base(instance.View)
        {
            this.Instance = instance;
        }

        /// <summary>
        /// Name is the same value as Key, so the action is found by its hashed key.
        /// </summary>
        public override String Name { get { return this.Key; } }

        /// <summary>
        /// Hashes the instance key, the concrete type name and the label with MD5. Two actions of
        /// the same type with the same label on one instance get the same key, and AddAction keeps
        /// only the first.
        /// </summary>
        public override String KeyGetter()
        {
            return (this.Instance.Key + "|" + this.GetType().FullName + "|" + this.Label).ToMD5();
        }

        public abstract Boolean OnInvoke(ArgyleFoxRequest req);

        /// <summary>
        /// Adapts the framework's InstanceRequest to OnInvoke by passing on only the inner request.
        /// </summary>
        public override Func<InstanceRequest<ArgyleFoxRequest>, Boolean> Invoke
        {
            get
            {
                return (InstanceRequest<ArgyleFoxRequest> req) =>
                {
                    return this.OnInvoke(req.Request);
                };
            }
        }
    }

    public class DynamicPluginViewButton : DynamicPluginViewInstanceAction
    {
        private Func<ArgyleFoxRequest, Boolean> _OnInvoke { get; }
        private Func<ArgyleFoxRequest, Selmelio.Module.Do.Input> _InputGetter { get; }
        public DynamicPluginViewButton(DynamicPluginViewInstance instance, String label, String icon,  Func<ArgyleFoxRequest, Boolean> onInvoke, Func<ArgyleFoxRequest, Selmelio.Module.Do.Input> inputGetter = null, Boolean refreshAfter = false) : base(instance)
        {
            this._OnInvoke     = onInvoke;
            this._InputGetter  = inputGetter;
            this.Label         = label;
            this.Icon          = icon;
            this.IsButton      = true;
            this.RefreshAfter  = refreshAfter;
            // IsButton is true, so ButtonsGetter lists this action. ContainsInput is true only
            // when an input getter was given.
            this.ContainsInput = (this._InputGetter != null);
        }   

        public override Boolean OnInvoke(ArgyleFoxRequest req)
        {
            return this._OnInvoke(req);
        }

        public override String Label { get; }

        /// <summary>
        /// Returns null when no input getter was supplied. Otherwise the getter builds the input
        /// from the inner request.
        /// </summary>
        public override Selmelio.Module.Do.Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            if(this._InputGetter == null)
            {
                return null;
            }
            return this._InputGetter(req.Request);
        }
    }

    /// <summary>
    /// A per-row table action. IsButton is false, so it stays out of the instance's button bar and
    /// is added to the table columns by DynamicPluginViewTable.AddButton.
    /// </summary>
    public class DynamicPluginViewTableButton<T> : DynamicPluginViewInstanceAction where T: OfItem
    {
        private Func<Int32, T> ItemGetter { get; }
        private Func<ArgyleFoxRequest, T, Boolean> _OnInvoke { get; }
        private Func<ArgyleFoxRequest, T, Selmelio.Module.Do.Input> _InputGetter { get; }
        public DynamicPluginViewTableButton(DynamicPluginViewInstance instance, String label, String icon, Func<Int32, T> itemGetter, Func<ArgyleFoxRequest, T, Boolean> onInvoke, Func<ArgyleFoxRequest, T, Selmelio.Module.Do.Input> inputGetter = null, Boolean refreshAfter = false) : base(instance)
        {
            this.ItemGetter    = itemGetter;
            this._OnInvoke     = onInvoke;
            this._InputGetter  = inputGetter;
            this.Label         = label;
            this.Icon          = icon;
            this.IsButton      = false;
            this.RefreshAfter  = refreshAfter;
            this.ContainsInput = (this._InputGetter != null);
        }

        /// <summary>
        /// Resolves the row item from req.Id. A missing item sets the error "Item not found." and
        /// returns false without calling the handler.
        /// </summary>
        public override Boolean OnInvoke(ArgyleFoxRequest req)
        {
            T item = this.ItemGetter(req.Id);
            if (item == null)
            {
                req.SetErrorMessage("Item not found.");
                return false;
            }
            return this._OnInvoke(req, item);
        }

        public override String Label { get; }

        /// <summary>
        /// Returns null both when no input getter exists and when the item is missing. Only the
        /// second case sets an error message on the request.
        /// </summary>
        public override Selmelio.Module.Do.Input Input(InstanceRequest<ArgyleFoxRequest> req)
        {
            if (this._InputGetter == null)
            {
                return null;
            }
            T item = this.ItemGetter(req.Request.Id);
            if (item == null)
            {
                req.SetErrorMessage("Item not found.");
                return null;
            }
            return this._InputGetter(req.Request, item);
        }
    }


    /// <summary>
    /// The default refresh button: empty label, "refresh" icon, and RefreshAfter set. Its key is
    /// built from the empty label, so each instance holds at most one.
    /// </summary>
    public class DynamicPluginViewInstanceRefresh : DynamicPluginViewInstanceAction
    {
        public DynamicPluginViewInstanceRefresh(DynamicPluginViewInstance instance) : base(instance)
        {
            this.RefreshAfter = true;
            this.IsButton     = true;
            this.Icon         = "refresh";
        }
        public override String Label { get { return ""; } }
        /// <summary>
        /// Calls HardRefresh on the owning instance and always reports success.
        /// </summary>
        public override Boolean OnInvoke(ArgyleFoxRequest req)
        {
            base.Instance.HardRefresh();
            return true;
        }
    }
    /// <summary>
    /// A single view type whose instances are shaped entirely by the callbacks registered in
    /// DynamicPluginViewInstance.
    /// </summary>
    public class DynamicPluginView : UserPluginView
    {
        public DynamicPluginView(iWebsite website) : base(website)
        {
        }
        /// <summary>
        /// The full type name, used as Section and as the Options of ManagementField&lt;T&gt;,
        /// which links those fields to this view.
        /// </summary>
        public static readonly String Name = typeof(DynamicPluginView).FullName;
        public override String Section { get { return DynamicPluginView.Name; } }
        
        /// <summary>
        /// Replaces the UserPluginView instance store with the nested cache in
        /// DynamicPluginViewInstances.
        /// </summary>
        public override Instances<ArgyleFoxRequest> InstancesGetter()
        {
            return new DynamicPluginViewInstances(this);
        }

        /// <summary>
        /// The view adds nothing of its own; each instance is set up in its own Configure.
        /// </summary>
        public override void Configure()
        {
        }

        public override Instance<ArgyleFoxRequest> CreateInstance(User user, string spid, int id, string field)
        {
            return new DynamicPluginViewInstance(this, user, spid, id, field);
        }
    }
    public class DynamicPluginViewInstance : UserPluginViewInstance
    {
        /// <summary>
        /// Static, so it is shared by every view, user and instance in the process. Keys have the
        /// form "spid:id:field", for example "abc:5:manager".
        /// </summary>
        private static ConcurrentDictionary<String, System.Action<DynamicPluginViewInstance>> Callbacks { get; } = new ConcurrentDictionary<String, System.Action<DynamicPluginViewInstance>>();
        public static void AddCallback(String spid, Int32 id, String field,  System.Action<DynamicPluginViewInstance> callback)
        {
            // TryAdd keeps the first callback for a key; later ones are dropped without notice.
            Callbacks.TryAdd(GetKey(spid, id, field), callback);
        }
        private static String GetKey(String spid, Int32 id, String field)
        {
            return String.Format("{0}:{1}:{2}", spid, id, field);
        }
        private static Boolean GetCallback(String spid, Int32 id, String field, out System.Action<DynamicPluginViewInstance> callback)
        {
            if (Callbacks.TryGetValue(GetKey(spid, id, field), out callback))
            {
                return true;
            }
            return false;
        }
        public DynamicPluginViewInstance(DynamicPluginView view, User user, string appSpid, int appId, string appField) : base(view, user, appSpid, appId, appField)
        {
            this.View = view;
        }
        public DynamicPluginView View { get; }

        /// <summary>
        /// Recomputed on each read as the MD5 of type, user id, spid, id and field, so the same app
        /// field gives a different key for each user.
        /// </summary>
        public String Key
        {
            get { return this.KeyGetter(); }
        }

        private String KeyGetter()
        {
            return ($"{this.GetType().FullName}|{this.User.Id}|{this.AppSpid}|{this.AppId}|{this.AppField}").ToMD5();
        }

        /// <summary>
        /// Actions of this instance by key. It is used to skip duplicates and to pick the button
        /// actions.
        /// </summary>
        private ConcurrentDictionary<String, DynamicPluginViewInstanceAction> Actions { get; } = new ConcurrentDictionary<String, DynamicPluginViewInstanceAction>();

        /// <summary>
        /// The default actions go in before the callback lookup, so the refresh button exists even
        /// when no callback is found. Without a callback, the title asks the user to reopen the
        /// editor and IsConfigured is set to false. Otherwise the callback adds the tabs and
        /// buttons.
        /// </summary>
        public override void Configure()
        {
            this.AddDefaultActions();
            System.Action<DynamicPluginViewInstance> callback;
            if(GetCallback(this.AppSpid, this.AppId, this.AppField, out callback) == false)
            {
                this.Title        = "Please close this editor and try again.";
                this.IsConfigured = false;
                return;
            }
            callback(this);
        }

        private void AddDefaultActions()
        {
            this.AddAction(new DynamicPluginViewInstanceRefresh(this));
        }
        /// <summary>
        /// Builds the bar only from actions with IsButton set, so table row buttons do not appear
        /// here.
        /// </summary>
        protected override Buttons<ArgyleFoxRequest> ButtonsGetter()
        {
            var buttons = new Buttons<ArgyleFoxRequest>(this);
            foreach (var action in (Actions.Values.Where(a => a.IsButton)))
            {
                buttons.Add(action);
            }
            return buttons;
        }

        /// <summary>
        /// An action whose key is already present is skipped before it reaches the view. Otherwise
        /// it is registered with the view first and then recorded here.
        /// </summary>
        public void AddAction(DynamicPluginViewInstanceAction action)
        {
            if(this.Actions.ContainsKey(action.Key))
            {
                return;
            }
            base.View.AddAction(action);
            this.Actions.TryAdd(action.Key, action);
        }

        /// <summary>
        /// The tab builds its table later, in its own Configure, where configureTable is called.
        /// </summary>
        public void AddTab<T>(String label, Func<T[]> itemsGetter, System.Action<DynamicPluginViewTable<T>> configureTable) where T : OfItem
        {
            Tabs.Add(new DynamicPluginViewTab<T>(this, label, itemsGetter, configureTable));
        }

        public void AddButton(String label, String icon, Func<ArgyleFoxRequest, Boolean> onInvoke)
        {
            // A plain button with no input and no refresh after it runs.
            this.AddButton(label, icon, onInvoke, null, false);
        }

        public void AddButton(String label, String icon, Func<ArgyleFoxRequest, Boolean> onInvoke, Func<ArgyleFoxRequest, Selmelio.Module.Do.Input> inputGetter, bool refreshAfter)
        {
            this.AddAction(new DynamicPluginViewButton(this, label, icon, onInvoke, inputGetter, refreshAfter));
        }
    }
    /// <summary>
    /// Caches instances in nested levels: user id, then spid, then field, then id. Each level
    /// repeats the same lookup-or-create step.
    /// </summary>
    public class DynamicPluginViewInstances : Instances<ArgyleFoxRequest>
    {
        public DynamicPluginViewInstances(DynamicPluginView view)
        {
            this.View = view;
        }
        public DynamicPluginView View { get; }

        private ConcurrentDictionary<Int32, UserInstances> UsersInstances { get; } = new ConcurrentDictionary<Int32, UserInstances>();
       
        /// <summary>
        /// A user's first request creates their level. Both paths then pass on to that level's Get.
        /// </summary>
        public Instance<ArgyleFoxRequest> Get(User user, string spid, int id, string field)
        {
            UserInstances spids;
            if (this.UsersInstances.TryGetValue(user.Id, out spids))
            {
                return spids.Get(spid, id, field);
            }
            spids = new UserInstances(this.View, user);
            this.UsersInstances.TryAdd(user.Id, spids);
            return spids.Get(spid, id, field);
        }
        public override Instance<ArgyleFoxRequest> Get(InstanceRequest<ArgyleFoxRequest> req)
        {
            return this.Get(req.Request.Session.User, req.AppSpid, req.AppId, req.AppField);
        }

        private class UserInstances
        {
            public UserInstances(DynamicPluginView view, User user)
            {
                this.View = view;
                this.User = user;
            }
            private DynamicPluginView View { get; }
            private User User { get; }

            private ConcurrentDictionary<String, SpidInstances> Spids { get; } = new ConcurrentDictionary<String, SpidInstances>();
            /// <summary>
            /// Looks up or creates the level for one spid, then passes on to it with id and field.
            /// </summary>
            public DynamicPluginViewInstance Get(string spid, int id, string field)
            {
                SpidInstances spids;
                if (this.Spids.TryGetValue(spid, out spids))
                {
                    return spids.Get(id, field);
                }
                spids = new SpidInstances(this.View, this.User, spid);
                this.Spids.TryAdd(spid, spids);
                return spids.Get(id, field);
            }
        }
        private class SpidInstances
        {
            public SpidInstances(DynamicPluginView view, User user, String spid)
            {
                this.View = view;
                this.User = user;
                this.Spid = spid;
            }
            private DynamicPluginView View { get; }
            private User User { get; }
            public String Spid { get; }

            private ConcurrentDictionary<String, FieldInstances> Fields { get; } = new ConcurrentDictionary<String, FieldInstances>();
            /// <summary>
            /// Looks up or creates the level for one field, then resolves the id there.
            /// </summary>
            public DynamicPluginViewInstance Get(int id, string field)
            {
                FieldInstances fields;
                if (this.Fields.TryGetValue(field, out fields))
                {
                    return fields.Get(id);
                }
                fields = new FieldInstances(this.View, this.User, this.Spid, field);
                this.Fields.TryAdd(field, fields);
                return fields.Get(id);
            }


            private class FieldInstances
            {
                public FieldInstances(DynamicPluginView view, User user, String spid, String field)
                {
                    this.View  = view;
                    this.User  = user;
                    this.Spid  = spid;
                    this.Field = field;
                }
                private DynamicPluginView View { get; }
                private User User { get; }
                private String Spid { get; }
                public String Field { get; }
                private ConcurrentDictionary<Int32, DynamicPluginViewInstance> Items { get; } = new ConcurrentDictionary<Int32, DynamicPluginViewInstance>();
                /// <summary>
                /// Creates the instance directly rather than through the view's CreateInstance, and
                /// stores it by id so later requests reuse it and its actions.
                /// </summary>
                public DynamicPluginViewInstance Get(int id)
                {
                    DynamicPluginViewInstance item;
                    if (this.Items.TryGetValue(id, out item))
                    {
                        return item;
                    }
                    item = new DynamicPluginViewInstance(this.View, this.User, this.Spid, id, this.Field);
                    this.Items.TryAdd(id, item);
                    return item;
                }
            }
        }
    }

    /// <summary>
    /// A table over items of type T. The ItemConfiguration takes each row's id, spid and name from
    /// Id, GetSpid and Name.
    /// </summary>
    public class DynamicPluginViewTable<T> : Table<ArgyleFoxRequest, T> where T : OfItem
    {
        private DynamicPluginViewTab<T> _Tab { get { return (DynamicPluginViewTab<T>)this.Tab; } }
        public DynamicPluginViewTable(DynamicPluginViewTab<T> tab, Func<IEnumerable<T>> itemsGetter) : base(tab, itemsGetter, new ItemConfiguration<T>((i) => { return i.Id; }, (i) => { return i.GetSpid(); }, (i) => { return i.Name; }))
        {
        }
        /// <summary>
        /// Registers the action twice: with the instance, so it can be found by key, and as a
        /// column action of the tab's table. _Tab._Table is set before ConfigureTable runs, so
        /// calls made from that callback find it.
        /// </summary>
        public void AddButton(String label, String icon, Func<Int32, T> itemGetter, Func<ArgyleFoxRequest, T, Boolean> onInvoke, Func<ArgyleFoxRequest, T, Selmelio.Module.Do.Input> inputGetter = null, Boolean refreshAfter = false)
        {
            var action = new DynamicPluginViewTableButton<T>(_Tab.Instance, label, icon, itemGetter, onInvoke, inputGetter, refreshAfter);
            this._Tab.Instance.AddAction(action);
            this._Tab._Table.Columns.AddAction(action);
        }
    }

    public class DynamicPluginViewTab<T> : PluginViewTab<T> where T : OfItem
    {
        internal DynamicPluginViewTable<T> _Table;
        private Func<T[]> ItemsGetter { get; }
        private System.Action<DynamicPluginViewTable<T>> ConfigureTable { get; }
        /// <summary>
        /// The tab id is the label lowercased with spaces and dots removed. Example: "Open Items."
        /// becomes "openitems".
        /// </summary>
        public DynamicPluginViewTab(DynamicPluginViewInstance instance, String label, Func<T[]> itemsGetter, System.Action<DynamicPluginViewTable<T>> configureTable) : base(instance, label.ToLower().Strip(" ").Strip("."), label)
        {
            this.ItemsGetter     = itemsGetter;
            this.ConfigureTable  = configureTable;
        }

        /// <summary>
        /// The table is stored before the configure callback runs, because AddButton reaches it
        /// through _Table.
        /// </summary>
        public override void Configure()
        {
            this._Table = this.AddTable();
            this.ConfigureTable(this._Table);
        }

        /// <summary>
        /// Runs the static OnTable hook of ObjectTab for T when one is set, adds each action type
        /// in IncludeActions as a column by finding it on the view, and then attaches the table to
        /// this tab.
        /// </summary>
        private DynamicPluginViewTable<T> AddTable()
        {
            var table = new DynamicPluginViewTable<T>(this, this.ItemsGetter);
            ObjectTab<ArgyleFoxRequest, T>.OnTable?.Invoke(this.Instance, table);
            foreach (var actionType in ObjectTab<ArgyleFoxRequest, T>.IncludeActions)
            {
                table.Columns.AddAction(this.View.FindAction(actionType));
            }
            table.AddTo(this);
            return table;
        }
        /// <summary>
        /// Hides the base property with a typed cast, so that table code can reach AddAction.
        /// </summary>
        public new DynamicPluginViewInstance Instance { get { return (DynamicPluginViewInstance)base.Instance; } }
    }
}
namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Adds the requesting user to a plugin view instance, so that instances can be kept per user.
    /// </summary>
    public abstract class UserPluginViewInstance : PluginViewInstance 
    {
        public User User { get; }
        public PluginView View { get; }
        public UserPluginViewInstance(PluginView view, User user, string appSpid, int appId, string appField) : base(view, appSpid, appId, appField)
        {
            this.View = view;
            this.User = user;
        }
    }

    /// <summary>
    /// Caches instances per user id, then by a "spid|id|field" key.
    /// </summary>
    public class UserPluginViewInstances : Instances<ArgyleFoxRequest>
    {
        public UserPluginView View { get; }
        private ConcurrentDictionary<Int32, ConcurrentDictionary<String, Instance<ArgyleFoxRequest>>> UsersInstances { get; } = new ConcurrentDictionary<Int32, ConcurrentDictionary<String, Instance<ArgyleFoxRequest>>>();
        public UserPluginViewInstances(UserPluginView view)
        {
            this.View = view;
        }
        /// <summary>
        /// The lookup is repeated inside the lock so that two threads asking for the same key do
        /// not both call CreateInstance. A user's first request adds their dictionary before the
        /// key lookup.
        /// </summary>
        private Instance<ArgyleFoxRequest> Get(User user, string spid, int id, string field)
        {
            ConcurrentDictionary<String, Instance<ArgyleFoxRequest>> views;
            if (!this.UsersInstances.TryGetValue(user.Id, out views))
            {
                views = new ConcurrentDictionary<String, Instance<ArgyleFoxRequest>>();
                this.UsersInstances.TryAdd(user.Id, views);
            }

            String key = UserPluginViewInstances.ToKey(spid, id, field);
            Instance<ArgyleFoxRequest> instanceView;
            if (views.TryGetValue(key, out instanceView))
            {
                return instanceView;
            }
            lock (this)
            {
                if (views.TryGetValue(key, out instanceView))
                {
                    return instanceView;
                }
                instanceView = this.View.CreateInstance(user, spid, id, field);
                views.TryAdd(key, instanceView);
                return instanceView;
            }
        }
        /// <summary>
        /// Example: spid "a", id 5, field "manager" gives "a|5|manager".
        /// </summary>
        public static String ToKey(String spid, Int32 id, String field)
        {
            return (spid + "|" + id + "|" + field);
        }

        public override Instance<ArgyleFoxRequest> Get(InstanceRequest<ArgyleFoxRequest> req)
        {
            return this.Get(req.Request.Session.User, req.AppSpid, req.AppId, req.AppField);
        }
    }

    /// <summary>
    /// Base for views whose instances depend on the requesting user. Instances come from the
    /// user-aware CreateInstance.
    /// </summary>
    public abstract class UserPluginView : PluginView
    {
        public UserPluginView(iWebsite website) : base(website)
        {
        }
        public override Instances<ArgyleFoxRequest> InstancesGetter()
        {
            return new UserPluginViewInstances(this);
        }

        public abstract Instance<ArgyleFoxRequest> CreateInstance(User user, string spid, int id, string field);

        /// <summary>
        /// Throws NotSupportedException, so instances must be created through the overload that
        /// takes a User.
        /// </summary>
        public override Instance<ArgyleFoxRequest> CreateInstance(string spid, int id, string field)
        {
            throw new NotSupportedException();
        }
    }
}
