/*
 * Models one CMS view window per application context (spid, id, field) and the request that drives
 * it. An Instance holds its title boxes, notes, buttons and tabs in Cached wrappers. Refresh and
 * HardRefresh invalidate those wrappers and clear IsConfigured so configuration can run again. An
 * InstanceRequest reads the context from the query string and gets its Instance from the abstract
 * InstanceGetter. _Configure then stores a serializable snapshot and the footer bar on the
 * request, and action code appends typed Response objects to Responses. The tab classes build
 * typed tables, apply the static OnTable hook and IncludeActions to each table, and invalidate
 * themselves on Models notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Database.Collections;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
   /// <summary>
   /// Subclasses implement Configure to fill the title, notes, tabs and footer. IsConfigured makes
   /// ConfigureIfNecessary run Configure and AddStaticTabs once, until a refresh clears the flag.
   /// </summary>
   public abstract class Instance<TRequest>
   where TRequest : class, iWebsiteRequest
   {
      public abstract void Configure();
      public View<TRequest> View { get; }
      public iWebsite WEBSITE { get { return View.WEBSITE; } }
      #region AppSpid, AppId, AppField
      public string AppSpid { get; }
      public int AppId { get; }
      public string AppField { get; }
      #endregion
      /// <summary>
      /// The tabs collection is created with this instance as its owner. Both refresh methods
      /// invalidate it, so the next read of Tabs gets a new collection.
      /// </summary>
      private Cached<Tabs<TRequest>> _Tabs { get; }
      public Tabs<TRequest> Tabs { get { return _Tabs.Value; } }
      public HtmlContent FooterBar { get; } = new HtmlContent();
      /// <summary>
      /// Create a new instance for this view as requested by a class inheriting from <see cref="Instances{TRequest}"/>.
      /// </summary>
      /// <param name="view"></param>
      /// <param name="appSpid"></param>
      /// <param name="appId"></param>
      /// <param name="appField"></param>
      public Instance(View<TRequest> view, string appSpid, int appId, string appField)
      {
         View = view;
         AppSpid = appSpid;
         AppId = appId;
         AppField = appField;
         // ButtonsGetter is virtual, so an override decides the buttons whenever Buttons is read
         // after construction or after an invalidation.
         _Buttons = new Cached<Buttons<TRequest>>(ButtonsGetter);
         _Tabs = new Cached<Tabs<TRequest>>(() => new Tabs<TRequest>(this));
         _TitleBox = new Cached<TitleBox>(TitleBoxGetter);
         _TitleBoxes = new Cached<List<TitleBox>>(() => new List<TitleBox>());
         _Notes = new Cached<TitleBox>(NotesGetter);
         _UpdateNotes = new Cached<TitleBox>(UpdateNotesGetter);
      }
      private Cached<TitleBox> _TitleBox { get; }
      public TitleBox TitleBox { get { return _TitleBox.Value; } }
      /// <summary>
      /// The main box adds itself to TitleBoxes when it is created, so Title and SubTitles render
      /// as one of the listed boxes. Both refresh methods drop this cache and the list cache
      /// together, so the new main box lands in the new list.
      /// </summary>
      private TitleBox TitleBoxGetter()
      {
         var box = new TitleBox();
         TitleBoxes.Add(box);
         return box;
      }

      private Cached<List<TitleBox>> _TitleBoxes { get; }
      /// <summary>
      /// TitleBoxes will create labels and subtitles at the top of a view.
      /// </summary>
      public List<TitleBox> TitleBoxes { get { return _TitleBoxes.Value; } }
      #region Subtitles, TitleBoxes, Notes and UpdateNotes

      /// <summary>
      /// Subtitles will belong to the main TitleBox. It's the old way. <br />
      /// The "new" visual way is to use <see cref="TitleBoxes"/>.
      /// </summary>
      public HtmlContent SubTitles { get { return TitleBox.SubTitles; } }
      private Cached<TitleBox> _Notes { get; }
      public TitleBox Notes { get { return _Notes.Value; } }

      /// <summary>
      /// The Notes box is appended, so it follows every box that already exists when it is first
      /// touched.
      /// </summary>
      private TitleBox NotesGetter()
      {
         var box = new TitleBox("Notes") { Width = 200 };
         TitleBoxes.Add(box);
         return box;
      }




      private Cached<TitleBox> _UpdateNotes { get; }
      public TitleBox UpdateNotes { get { return _UpdateNotes.Value; } }

      /// <summary>
      /// Inserting at index 0 puts Updates first whatever the order of access. For example, with
      /// [main, Notes] already built, reading UpdateNotes gives [Updates, main, Notes].
      /// </summary>
      private TitleBox UpdateNotesGetter()
      {
         var box = new TitleBox("Updates") { Width = 200 };
         TitleBoxes.Insert(0, box);
         return box;
      }
      #endregion
      /// <summary>
      /// Reading or writing the title creates the main box if it does not exist yet.
      /// </summary>
      public string Title
      {
         get { return TitleBox.Title; }
         set { TitleBox.Title = value; }
      }


      /// <summary>
      /// The first call creates the Notes box and adds it to TitleBoxes. Later calls add to the
      /// same box until a refresh.
      /// </summary>
      public void AddNote(string title, string note)
      {
         Notes.SubTitles.AddNote(title, note);
      }

      /// <summary>
      /// Each call appends a separate box, even when the title repeats, so boxes appear in call
      /// order.
      /// </summary>
      public TitleBox AddContentBox(string title, IEnumerable<string> subTitles, int width)
      {
         var witem = new TitleBox(title, subTitles) { Width = width };
         TitleBoxes.Add(witem);
         return witem;
      }
      /// <summary>
      /// Compares against local DateTime.Now. A note whose time has passed is dropped, and
      /// UpdateNotes is not read, so no Updates box is created for it. For example, an expiresAt of
      /// one hour ago adds nothing.
      /// </summary>
      public void AddExpiringNote(string title, string note, DateTime expiresAt)
      {
         if (expiresAt > DateTime.Now)
            UpdateNotes.SubTitles.AddNote(title, note);

      }
      /// <summary>
      /// The default runs the synchronous Configure and completes at once. Override this to do
      /// asynchronous setup work.
      /// </summary>
      public virtual Task ConfigureAsync()
      {
         Configure();
         return Task.CompletedTask;
      }
      /// <summary>
      /// Refreshes all of the tabs, clears the cached content and configures again.
      /// </summary>
      /// <returns></returns>
      public async Task Refresh()
      {
         // Tabs refresh before the caches are dropped, so each refresh runs on the existing tab
         // objects. The try wraps the whole loop, so an exception from one tab ends the loop for
         // the tabs after it.
         try

         {
            // ToArray takes a snapshot, so a tab refresh that changes Tabs.All cannot break the
            // enumeration.
            foreach (var tab in Tabs.All.ToArray())
            {
               tab.Refresh();
            }
         }
         catch
         { }
         // SubTitles belongs to the current main box, so it is cleared before _TitleBox is
         // invalidated below.
         SubTitles.Clear();
         FooterBar.Clear();
         _Tabs.Invalidate();
         _Buttons.Invalidate();
         _TitleBoxes.Invalidate();
         _TitleBox.Invalidate();
         _Notes.Invalidate();
         _UpdateNotes.Invalidate();
         // Clearing the flag lets ConfigureIfNecessary run Configure and AddStaticTabs again
         // against the fresh caches.
         IsConfigured = false;
         await ConfigureIfNecessary();
      }
      /// <summary>
      /// Will invalidate all tabs and configure will run again.
      /// </summary>
      public void HardRefresh()
      {
         try

         {
            // AllWithChildren also reaches nested tabs. Each tab has its own try, so one failing
            // tab does not stop the others.
            foreach (var tab in Tabs.AllWithChildren.Values.ToArray())
            {
               try { tab.HardRefresh(); }
               catch { }
            }
            // Unlike Refresh, this does not reconfigure; configuration runs on the next
            // ConfigureIfNecessary.
            _TitleBox.Invalidate();
            _TitleBoxes.Invalidate();
            _Notes.Invalidate();
            _UpdateNotes.Invalidate();
            FooterBar.Clear();
            _Tabs.Invalidate();
            _Buttons.Invalidate();
            IsConfigured = false;
         }
         catch
         { }
      }
      /// <summary>
      /// This is public and settable, so outside code can force configuration to run again or be
      /// skipped.
      /// </summary>
      public bool IsConfigured { get; set; }
      private Cached<Buttons<TRequest>> _Buttons { get; }
      public Buttons<TRequest> Buttons { get { return _Buttons.Value; } }
      private object ConfigureLocker = new object();
      /// <summary>
      /// Adds the view's actions that are buttons and valid for this instance, in the order of
      /// View.Actions.
      /// </summary>
      protected virtual Buttons<TRequest> ButtonsGetter()
      {
         var buttons = new Buttons<TRequest>(this);
         foreach (var ai in View.Actions.Where(a => a.IsButton && a.IsValidFor(this)))
         {
            buttons.Add(ai);
         }
         return buttons;
      }
      /// <summary>
      /// The flag is set before the awaits, so a call that re-enters during ConfigureAsync or
      /// AddStaticTabs returns early instead of configuring twice.
      /// </summary>
      public async Task ConfigureIfNecessary()
      {
         if (IsConfigured)
            return;
         if (IsConfigured)
            return;
         IsConfigured = true;
         await ConfigureAsync();
         await AddStaticTabs();
         IsConfigured = true;
      }
      /// <summary>
      /// Override this method with your own container. The default
      /// is no container.
      /// </summary>
      /// <param name="req"></param>
      /// <returns></returns>
      public virtual Serializable Container(TRequest req)
      {
         // The default container is just the plain snapshot from ToSerializable.
         return ToSerializable(req);
      }
      public virtual Task AddStaticTabs()
      {
         // Plugin tab types for this instance are added in ListOrder order. A type that fails is
         // logged and skipped, and the remaining types are still added.
         foreach (var forPluginType in ForTypeExtensions.PluginTypes(this, WEBSITE).OrderBy(i => i.ListOrder).ToArray())
         {
            if (GetStaticTab(forPluginType.Type, out var tab, out string errorMessage))
               Tabs.Add(tab);
            else
               ConsoleLogger.Important(WEBSITE, GetType(), errorMessage);
         }
         return Task.CompletedTask;
      }
      /// <summary>
      /// Each tab is built with this instance as its only constructor argument. There are two
      /// failure cases. A type that constructs but is not a Tab&lt;TRequest&gt; gives null from the
      /// as cast. A constructor that throws also has its exception recorded in WEBSITE.Exceptions.
      /// Activator wraps exceptions thrown inside the constructor in a TargetInvocationException,
      /// so the message is usually that wrapper's text.
      /// </summary>
      bool GetStaticTab(Type type, out Tab<TRequest> tab, out string errorMessage)
      {
         try

         {
            tab = Activator.CreateInstance(type, this) as Tab<TRequest>;
            if (tab == null)
            {
               errorMessage = "Error adding ModelViewTab [" + type.FullName + "] because it would not type cast to Tab<TRequest>";
               return false;
            }
            errorMessage = null;
            return true;
         }
         catch (Exception ex)
         {
            errorMessage = "Error adding ModelViewTab [" + type.FullName + "] because " + ex.Message;
            WEBSITE.Exceptions.Add(ex, null);
            tab = null;
            return false;
         }
      }
      /// <summary>
      /// A snapshot of the window built for JSON output. No JsonProperty attributes are shown, so
      /// properties serialize under these names.
      /// </summary>
      public class Serializable : iSerializable
      {
         public string WrapElement { get; set; }
         public string Name { get; set; }
         public string WindowTitle { get; set; }
         public string WindowSubTitle { get; set; }
         public TitleBox.Serializable[] TitleBoxes { get; set; }
         public Module.Pages3.Content.Button[] Buttons { get; set; }
         public Tab<TRequest>.Serializable[] Tabs { get; set; }
         public string Layout { get; set; }
         public string StorageType { get; set; }
      }
      /// <summary>
      /// Returns a well formed serializable object for this instance. The container will also need to be called to
      /// properly apply container logic.
      /// </summary>
      /// <param name="req"></param>
      /// <returns></returns>

      public Serializable ToSerializable(TRequest req)
      {
         // Reading Title, SubTitles, TitleBoxes, Buttons and Tabs here builds any cached value
         // that does not exist yet. WindowSubTitle is null when there are no subtitles.
         return new Serializable()
         {
            WrapElement = WrapElement(),
            Name = View.Section,
            WindowTitle = Title,
            WindowSubTitle = SubTitles.All.FirstOrDefault(),
            TitleBoxes = TitleBoxes.ToArray().Select(i => i.ToSerializable()).ToArray(),
            Buttons = Buttons.ToSerializable(req),
            Tabs = Tabs.ToSerializable(req),
            Layout = View.Layout.ToName(),
            StorageType = View.StorageType.ToName()
         };
      }
      /// <summary>
      /// Derived classes can override this to provide an element to wrap around the container.
      /// </summary>
      /// <returns></returns>
      public virtual string WrapElement()
      {
         // An empty string means no wrapping element.
         return string.Empty;
      }
      #region GetActionLink
      /// <summary>
      /// Returns the html for a link to an action's button for use within a FooterBar or SubTitle or what have you.
      /// </summary>
      /// <typeparam name="TAction"></typeparam>
      /// <param name="text"></param>
      /// <returns></returns>
      public string GetActionLink<TAction>(string text) where TAction : Action<TRequest>
      {
         // Returns an empty string in two cases: the view has no such action, or the action is not
         // a button. Only the second case is logged.
         var action = View.GetOrCreateAction(typeof(TAction));
         if (action == null)
            return string.Empty;
         if (!action.IsButton)
         {
            ConsoleLogger.Important(WEBSITE, GetType(), "GetActionLink [text]: " + action.GetType().FullName + " is not a button.");
            return string.Empty;
         }
         return action.GetLink(this, text);
      }
      #endregion
   }
   /// <summary>
   /// A factory that turns one InstanceRequest into its Instance.
   /// </summary>
   public abstract class Instances<TRequest>
   where TRequest : class, iWebsiteRequest
   {
      public abstract Instance<TRequest> Get(InstanceRequest<TRequest> req);
   }
   /// <summary>
   /// Wraps the incoming request for one view. It gives query access to the app context and
   /// collects the Response objects that actions produce.
   /// </summary>
   public abstract class InstanceRequest<TRequest>
   where TRequest : class, iWebsiteRequest
   {
      public TRequest Request { get; }
      public abstract Instance<TRequest> InstanceGetter();
      public abstract bool IsValid { get; }
      public Instance<TRequest> Instance { get; }
      public View<TRequest> View { get; }
      public iWebsite WEBSITE { get { return View.WEBSITE; } }
      /// <summary>
      /// These values are read from the query string (appspid, appid, appfield, fromtab) on each
      /// access and are not cached.
      /// </summary>
      public string AppSpid { get { return Request.Q("appspid"); } }
      public int AppId { get { return Request.QInt("appid"); } }
      public string AppField { get { return Request.Q("appfield"); } }
      public int Id { get { return Request.Id; } }
      public string TabName { get { return Request.Q("fromtab"); } }
      /// <summary>
      /// Buttons act on the app context, while other actions act on the request's own Id. For
      /// example, with appid=7 and Id=12, a button gets 7 and any other action gets 12.
      /// </summary>
      public int GetIdFor(Action<TRequest> action)
      {
         if (action.IsButton)
            return AppId;
         return Request.Id;
      }
      public List<Response> Responses { get; } = new List<Response>();
      public InstanceRequest(TRequest req, View<TRequest> view)
      {
         Request = req;
         View = view;
         // InstanceGetter runs inside the base constructor, before a derived constructor body
         // runs. An override can rely on Request and View, which are set just above, but not on
         // anything the derived constructor assigns.
         Instance = InstanceGetter();
      }
      #region QueryString, Post, SetErrorMessage and SetMessageTo

      public Dictionary<string, string> QueryString { get { return Request.Request.QueryString; } }
      public Dictionary<string, string> Post { get { return Request.Request.Post; } }

      public void SetErrorMessage(string message)
      {
         Request.SetErrorMessage(message);
      }
      public void SetMessageTo(string title, string message)
      {
         Request.SetMessageTo(title, message, null);
      }
      public void SetMessageTo(string title, string message, int width)
      {
         Request.SetMessageTo(title, message, width);
      }
      #endregion
      public string Q(string key)
      {
         return Request.Q(key);
      }
      public virtual void Configure() { }
      /// <summary>
      /// Returns false with a null tab when the query has no fromtab. Otherwise it returns the
      /// result of looking that name up in the instance's tabs.
      /// </summary>
      public bool GetTab(out Tab<TRequest> tab)
      {
         if (TabName.IsEmpty())
         {
            tab = null;
            return false;
         }
         return Instance.Tabs.Get(TabName, out tab);
      }
      /// <summary>
      /// The instance is configured first, so request-level Configure can change it. The snapshot
      /// is then taken, so changes made after this call are not in Request["instance"]. Null footer
      /// entries are filtered out.
      /// </summary>
      public async Task _Configure()
      {
         await Instance.ConfigureIfNecessary();
         Configure();
         Request["instance"] = Instance.ToSerializable(Request);
         Request["footerbar"] = Instance.FooterBar.All.Where(s => s != null).ToArray();
      }
      #region Responses
      /// <summary>
      /// Invalidates the tab named by fromtab. It does nothing when fromtab is empty or names no
      /// tab.
      /// </summary>
      public void InvalidateTab()
      {
         if (GetTab(out var tab))
            tab.Invalidate();
      }
      /// <summary>
      /// Responses keep the order in which they are added.
      /// </summary>
      public void AddResponse(Response response)
      {
         Responses.Add(response);
      }
      #region AddUpdateResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="spid"></param>
      /// <param name="id"></param>
      /// <param name="field"></param>
      /// <param name="value"></param>
      public Responses.Update AddUpdateResponse(string spid, int id, string field, string value)
      {
         var update = new Responses.Update(spid, id, field, value);
         Responses.Add(update);
         return update;
      }
      #endregion
      #region AddEditResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="spid"></param>
      /// <param name="id"></param>
      public Responses.Edit AddEditResponse(string spid, int id)
      {
         var edit = new Responses.Edit(spid, id);
         Responses.Add(edit);
         return edit;
      }
      /// <summary>
      /// 
      /// </summary>
      /// <param name="item"></param>
      public Responses.Edit AddEditResponse(OfItem item)
      {
         // Uses the item's own spid and Id.
         return AddEditResponse(item.GetSpid(), item.Id);
      }
      #endregion
      #region AddSwitchToTabResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="tabName"></param>
      public Responses.SwitchToTab AddSwitchToTabResponse(string tabName)
      {
         var switchToTab = new Responses.SwitchToTab(tabName);
         Responses.Add(switchToTab);
         return switchToTab;
      }
      #endregion
      public Responses.Plugin AddPluginResponse(string pluginName, Dictionary<string, string> data)
      {
         var plugin = new Responses.Plugin(pluginName, data);
         Responses.Add(plugin);
         return plugin;
      }
      #region AddInsertTableRowResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="tab"></param>
      /// <param name="tr"></param>
      public Responses.InsertTableRow AddInsertTableRowResponse(string tab, string tr)
      {
         // Also invalidates both the originating tab and the named tab, so each one reloads its
         // rows.
         var insert = new Responses.InsertTableRow(tab, tr);
         Responses.Add(insert);
         InvalidateTab(tab);
         return insert;
      }
      #endregion
      #region AddRemoveTableRowResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="item"></param>
      public void AddRemoveTableRowResponse(OfItem item)
      {
      }
      public Responses.RemoveTableRow AddRemoveTableRowResponse(string tab, int id)
      {
         var remove = new Responses.RemoveTableRow(tab, id);
         Responses.Add(remove);
         InvalidateTab(tab);
         return remove;
      }
      #endregion
      public Responses.RemoveCalendarEvent AddRemoveCalendarEventResponse(string spid, int id)
      {
         var response = new Responses.RemoveCalendarEvent(spid, id);
         Responses.Add(response);
         return response;
      }
      public Responses.AddCalendarEvent AddAddCalendarEventResponse(Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars.Event item)
      {
         var response = new Responses.AddCalendarEvent(item);
         Responses.Add(response);
         return response;
      }
      public Responses.Deleted AddDeletedResponse(string spid, int id)
      {
         // Only the originating fromtab tab is invalidated here, not any other tab.
         var deleted = new Responses.Deleted(spid, id);
         Responses.Add(deleted);
         InvalidateTab();
         return deleted;
      }
      #region AddRedirectResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="url"></param>
      /// <param name="newWindow"></param>
      public Responses.Redirect AddRedirectResponse(string url, bool newWindow)
      {
         var redirect = new Responses.Redirect(url, newWindow);
         Responses.Add(redirect);
         return redirect;
      }
      #endregion
      #region AddSetButtonLabelResponse
      /// <summary>
      /// 
      /// </summary>
      /// <param name="action"></param>
      /// <param name="id"></param>
      /// <param name="label"></param>
      public Responses.SetButtonLabel AddSetButtonLabelResponse(ActionBase<TRequest> action, int id, string label, bool moveToNext)
      {
         // The button is identified to the client by the action's Key plus the given id.
         var response = new Responses.SetButtonLabel(action.Key, id, label, moveToNext);
         Responses.Add(response);
         return response;
      }
      #endregion
      /// <summary>
      /// Toasts go to the underlying request's own response list, not to Responses.
      /// </summary>
      public Module.Pages3.Responses.Toast AddToastResponse(string title, string html)
      {
         return Request.Request.AddToastResponse(title, html);
      }
      public Module.Pages3.Responses.Toast AddToastResponse(string html)
      {
         return Request.Request.AddToastResponse(html);
      }
      public Responses.SetButtonLabel AddSetButtonLabelResponse(ActionBase<TRequest> action, int id, string label)
      {
         // moveToNext defaults to true.
         return AddSetButtonLabelResponse(action, id, label, true);
      }
      #endregion
      /// <summary>
      /// Invalidates the fromtab tab and the named tab in Instance.Tabs. For example, with
      /// fromtab=Orders and tabName=Items, both are invalidated. When the names match, that tab is
      /// invalidated twice.
      /// </summary>
      public void InvalidateTab(string tabName)
      {
         InvalidateTab();
         Instance.Tabs.Invalidate(tabName);
      }
      void RemoveFromTab(string tabName, int id)
      {

      }
   }
   /// <summary>
   /// The base for client responses. Subclasses set Type, which is serialized as "type".
   /// </summary>
   public abstract class Response : iSerializable
   {
      public Response(string type)
      {
         Type = type;
      }
      [JsonProperty("type")]
      public string Type { get; protected set; }
   }
   /// <summary>
   /// A Tab is a collection of configurable data items. In general, Models will be used to get these data items, but
   /// dynamically generated lists can be used to create the displayable items.
   /// </summary>
   public abstract class ParentTab<TRequest, TParent, T> : Tab<TRequest, T>
   where TRequest : class, iWebsiteRequest
   where TParent : OfItem
   where T : OfItem
   {
      /// <summary>
      /// The tab subscribes to changes of both the parent type and the item type, so a change to
      /// either invalidates it.
      /// </summary>
      public ParentTab(Instance<TRequest> instance, TParent parent, string name, string label) : base(instance, name, label)
      {
         Parent = parent;
         Models.Subscribe<TParent>(Invalidate);
         Models.Subscribe<T>(Invalidate);
      }
      public TParent Parent { get; }
   }
   public abstract class Tab<TRequest, T> : ObjectTab<TRequest, T>
   where TRequest : class, iWebsiteRequest
   where T : OfItem
   {
      /// <summary>
      /// Items are keyed by Id as a string, and their spid, Name and search phrases come from the
      /// OfItem members.
      /// </summary>
      public Tab(Instance<TRequest> instance, string label) : base

      (instance, label,
         new ItemConfiguration<T>(i => i.Id.ToString(), i =>


i.GetSpid(), i => i.Name, i => i.GetSearchPhrases()))
      {
         Models.Subscribe<T>(Invalidate);
      }
      public Tab(Instance<TRequest> instance, string name, string label) : base

      (instance, name, label,
         new ItemConfiguration<T>(i => i.Id.ToString(), i =>


i.GetSpid(), i => i.Name, i => i.GetSearchPhrases()))
      {
         Models.Subscribe<T>(Invalidate);
      }
      public Plugins.Tables.Table<TRequest, T> AddTable(Func<IEnumerable<T>> itemsGetter)
      {
         // This overload builds a DataTable.
         return AddDataTable(itemsGetter);

      }
      /// <summary>
      /// The table goes to the OnTable hook before the IncludeActions columns are added and before
      /// AddTo attaches it to this tab.
      /// </summary>
      public Plugins.Tables.Table<TRequest, T> AddTable(Func<IEnumerable<T>> itemsGetter, Dictionary<string, string> columns)
      {
         var table = new Plugins.Tables.Table<TRequest, T>(this, itemsGetter, ItemConfiguration);
         OnTable?.Invoke(Instance, table);
         foreach (var include in IncludeActions)
         {
            table.Columns.AddAction(View.FindAction(include));
         }
         table.AddTo(this);
         return table;
      }
      public Plugins.Tables.DataTable<TRequest, T> AddDataTable(Func<IEnumerable<T>> itemsGetter)
      {
         var table = new Plugins.Tables.DataTable<TRequest, T>(this, itemsGetter, ItemConfiguration);
         OnTable?.Invoke(Instance, table);
         foreach (var include in IncludeActions)
         {
            table.Columns.AddAction(View.FindAction(include));
         }
         table.AddTo(this);
         return table;
      }
      /// <summary>
      /// Refreshes the model data for T before the base class does its own hard refresh.
      /// </summary>
      public override void HardRefresh()
      {
         Models.Refresh<T>();
         base.HardRefresh();
      }
   }

   public abstract class ObjectTab<TRequest, T> : Tab<TRequest>
   where TRequest : class, iWebsiteRequest
   where T : class
   {
      /// <summary>
      /// A static property on a generic type holds one value for each closed type. Every tab with
      /// the same TRequest and T therefore shares this hook.
      /// </summary>
      public static System.Action<Instance<TRequest>, Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.ObjectTable<TRequest, T>> OnTable { get; set; }
      public ObjectTab(Instance<TRequest> instance, string label, ItemConfiguration<T> itemConfiguration) : base(instance, label)
      {
         ItemConfiguration = itemConfiguration;
      }
      public ObjectTab(Instance<TRequest> instance, string name, string label,
         ItemConfiguration<T> itemConfiguration) : base(instance, name, label)
      {
         ItemConfiguration = itemConfiguration;
      }
      public override Type GetItemType() => typeof(T);
      public ItemConfiguration<T> ItemConfiguration { get; }
      public Plugins.Tables.ObjectTable<TRequest, T> AddTable(Func<IEnumerable<T>> itemsGetter)

      {
         // The table is built as an ObjectDataTable and returned as its ObjectTable base type.
         Plugins.Tables.ObjectTable<TRequest, T> table = new Plugins.Tables.ObjectDataTable<TRequest, T>(this, itemsGetter, ItemConfiguration);
         OnTable?.Invoke(Instance, table);
         foreach (var include in IncludeActions)
         {
            table.Columns.AddAction(View.FindAction(include));
         }
         table.AddTo(this);
         return table;
      }
      /// <summary>
      /// The table itself is returned at once; only the item getter is asynchronous.
      /// </summary>
      public Plugins.Tables.ObjectTable<TRequest, T> AddTableAsync(

Func<Task<AsyncResult<IEnumerable<T>>>> itemsGetter)

      {
         Plugins.Tables.ObjectTable<TRequest, T> table = new Plugins.Tables.ObjectDataTable<TRequest, T>(this,

itemsGetter, ItemConfiguration);
         OnTable?.Invoke(Instance, table);
         foreach (var include in IncludeActions)
         {
            table.Columns.AddAction(View.FindAction(include));
         }
         table.AddTo(this);
         return table;
      }
      /// <summary>
      /// Only tables of type ObjectTable&lt;TRequest, T&gt; get plugin columns. ToArray takes a
      /// snapshot of Tables first.
      /// </summary>
      internal override void AddForTypePlugins()
      {
         foreach (var table in Tables.ToArray())
         {
            if (table is Plugins.Tables.ObjectTable<TRequest, T> cast)
               AddActionPluginsTo(cast);
         }
      }
      internal void AddActionPluginsTo(Plugins.Tables.ObjectTable<TRequest, T>
      table)
      {
         // Plugin action columns are added in ListOrder order. An exception from one plugin is
         // discarded, and the remaining plugins are still added.
         foreach (var forPluginType in ForTypeExtensions.PluginTypes(this,
         WEBSITE).OrderBy(i => i.ListOrder).ToArray())
         {
            try
            {
               table.Columns.AddAction(forPluginType.Type);
            }
            catch
            { }
         }
      }
      #region Actions
      /// <summary>
      /// This list is static for each closed generic type. Each action type in it is looked up with
      /// View.FindAction and added as a column to every new table.
      /// </summary>
      public static List<Type> IncludeActions { get; } = new List<Type>();
      #endregion
   }
}
