/*
 * Defines the common contract for CMS actions: a Name, a Label and an asynchronous Execute, plus
 * how each action is turned into buttons and links. Key joins the view section and Name, and
 * ToButton puts that key and the instance's app spid, id and field into a Button whose state lives
 * entirely in its attribute dictionary. Buttons collects those buttons per Instance and renders
 * them. Instance<TRequest, TParent> loads its parent item, then either configures itself with it
 * or builds one tab per plugin type through reflection. TitleBox and HtmlContent hold titles and
 * HTML fragments for the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Module.Logs;
using Selmelio.Module.Pages3;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS.HtmlStyles;
using Selmelio.Sitepages.CMS.Views.ModelViews.Responses;

using System.Threading.Tasks;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	/// <summary>
	/// This class represents an action that can be performed on any iItem in the databse. That could be a Datastore/Website item, an event, a calendar event, etc.
	/// </summary>
	public abstract class ActionBase<TRequest> where TRequest : class, iWebsiteRequest {
		/// <summary>
		/// These templates are filled by the static helpers below, which pass the placeholder names
		/// in lower case.
		/// </summary>
		public const string ExternalLinkButtonTemplate = "<a class=\"button\" href=\"{URL}\" target=\"_blank\"><i class=\"fa fa-external-link-square\"></i></a>";
		public const string ActionButtonTemplate = "<a class=\"button\" data-action=\"{ACTION}\" data-spid=\"{SPID}\" data-id=\"{ID}\" data-from-tab=\"{TAB}\" data-is-download=\"{ISDOWNLOAD}\"><i class=\"fa fa-{ICON}\"></i></a>";
		public const string TextButtonTemplate = "<a class=\"text-button\" data-action=\"{ACTION}\" data-spid=\"{SPID}\" data-id=\"{ID}\" data-from-tab=\"{TAB}\" data-is-download=\"{ISDOWNLOAD}\" data-text>{TEXT}</a>";

		public abstract string Name { get; }
		public abstract Task<AsyncResult> Execute(InstanceRequest<TRequest> req);
		public abstract string Label { get; }

		public static string GetActionButton(View<TRequest> view, string action, string spid, int id, string icon, bool isDownload) {
			// The data-action value has the same section-dash-name shape as Key; for example,
			// section "pages" with action "delete" gives "pages-delete". A true isDownload becomes
			// "true" because bool.ToString() gives "True" and it is then lowercased.
			return ActionButtonTemplate.ReplacePlaceholder("action", view.Section + "-" + action).ReplacePlaceholder("spid", spid).ReplacePlaceholder("id", id.ToString()).ReplacePlaceholder("icon", icon).ReplacePlaceholder("isdownload", isDownload.ToString().ToLower());
		}
		public static string GetExternalLinkButton(string url) {
			// OrDefault supplies the "page slug not set" markup when the url has no value.
			return ExternalLinkButtonTemplate.ReplacePlaceholder("url", url.OrDefault("<em>page slug not set</em>"));
		}
		public View<TRequest> View { get; private set; }
		public iWebsite WEBSITE {
			get {
				return View.WEBSITE;
			}
		}
		public Element Style { get; set; } = new Element();
		public bool IsButton { get; protected set; } = true;
		/// <summary>
		/// Unless a subclass sets Icon, each action gets whatever Icons.Random() returns when it is
		/// constructed.
		/// </summary>
		public string Icon { get; protected set; } = Icons.Random();
		/// <summary>
		/// The Execute implementations in the derived classes read this to decide whether to call
		/// req.Instance.Refresh() after running.
		/// </summary>
		public bool RefreshAfter { get; protected set; } = true;
		/// <summary>
		/// The TextAction constructors switch this to TextButtonTemplate.
		/// </summary>
		public string ButtonTemplate { get; set; } = ActionBase<TRequest>.ActionButtonTemplate;

		public ActionBase(View<TRequest> view) {
			View = view;
		}

		/// <summary>
		/// The key goes through the virtual KeyGetter, so subclasses can change it; ToButton and
		/// GetLink both use it as the data-action value.
		/// </summary>
		public string Key {
			get {
				return KeyGetter();
			}
		}
		public virtual string KeyGetter() {
			return View.Section + "-" + Name;
		}
		public virtual Task<AsyncResult<Input?>> GetInput(InstanceRequest<TRequest> req) {
			// By default, every action asks for a confirmation titled with its Label. The internal
			// action classes override this to return their own Input.
			return Task.FromResult(new AsyncResult<Input?>(new Input() { Title = Label }.AddConfirmation("Are you sure you want to do this?", "sure")));
		}
		public virtual string PastTenseActionWord {
			get {
				// OnSuccess writes this into the log entry; for example, Label "Publish" gives
				// "Did a Publish on ".
				return "Did a " + Label + " on ";
			}
		}
		public virtual string GetLabelFor(Instance<TRequest> instance) {
			return Label;
		}
		public virtual string GetIconFor(Instance<TRequest> instance) {
			return Icon;
		}
		public bool IsSystem { get; protected set; }
		public bool ContainsInput { get; protected set; }
		/// <summary>
		/// A log entry is added only when GetDatastoreItem finds an item for the spid and id;
		/// otherwise the method does nothing. The entry records the request's IP and the session
		/// user.
		/// </summary>
		public void OnSuccess(ArgyleFoxRequest req, iItem item) {
			DatastoreItem? di;
			if (this.WEBSITE.GetDatastoreItem(item.GetSpid(), item.Id, out di)) {
				this.WEBSITE.LogsAPI().Logs.Add(new Log.Options() {
					IpAddress = req.IpAddress,
					User = req.Session.User,
					UserName = req.Session.User.Name,
					PastTenseActionWord = PastTenseActionWord,
					Item = di
				});
			}
		}
		public void AddUpdate(ArgyleFoxRequest req, string spid, int id, string field, string value) {
			// The "updates" list is created on the request only the first time, so repeated calls
			// add to one list in call order.
			if (!req.Exists("updates")) {
				req["updates"] = new List<Update>();
			}
			var update = new Update(spid, id, field, value);
			req["updates"].Add(update);
		}
		/// <summary>
		/// This returns true by default, so an action counts as valid for every instance unless a
		/// subclass narrows it.
		/// </summary>
		public virtual bool IsValidFor(Instance<TRequest> instance) {
			return true;
		}
		public virtual Selmelio.Module.Pages3.Content.Button ToButton(Instance<TRequest> instance) {
			// The label and icon come from the per-instance virtuals, the action is Key, and the
			// app fields tie the button to the instance's item. IsDownload is always false here.
			return new Button() {
				Label = GetLabelFor(instance),
				Action = Key,
				Icon = GetIconFor(instance),
				AppField = instance.AppField,
				AppSpid = instance.AppSpid,
				AppId = instance.AppId,
				IsDownload = false,
				Style = Style
			};
		}

		public static string GetTextButton(string label, string action, string spid, int id) {
			// A text button always has an empty tab and a download flag of "false"; the id is
			// given as an int.
			return ActionBase<TRequest>.TextButtonTemplate.ReplacePlaceholder("text", label).ReplacePlaceholder("action", action).ReplacePlaceholder("spid", spid).ReplacePlaceholder("id", id).ReplacePlaceholder("isdownload", "false").ReplacePlaceholder("tab", string.Empty);
		}

		internal string GetLink(Instance<TRequest> instance, string label) {
			// This builds a text link that runs this action against the instance's own app spid
			// and id.
			return GetTextButton(label, Key, instance.AppSpid, instance.AppId);
		}
	}
	/// <summary>
	/// Every property is stored in the Attributes dictionary, so the values set here are what
	/// AttributesToHtml writes out.
	/// </summary>
	public class Button : Selmelio.Module.Pages3.Content.Button {
		private const string IconTemplate = "<i class=\"fa fa-{ICON}\"></i>";
		private const string SpanTemplate = "<span>{LABEL}</span>";
		private const string HtmlTemplate = "<li><a class=\"button\" data-action=\"{ACTION}\" data-is-download=\"{ISDOWNLOAD}\" {ATTRS}>{INNER}</a></li>";
		public Dictionary<string, string> Vars { get; } = new Dictionary<string, string>();

		public Button() {
			// Attributes is replaced with a new dictionary before AddClass runs, so the button
			// starts with only the download flag set.
			Attributes = new Dictionary<string, string>() {
				{ "data-is-download", "false" }
			};
			AddClass("button");
		}
		public string Action {
			get {
				return Attributes.Get("data-action");
			}
			set {
				WithAttribute("data-action", value);
			}
		}
		public bool IsDownload {
			get {
				// The attribute is held as text, so reading it parses the string back with ToBool.
				return Attributes.Get("data-is-download").ToBool();
			}
			set {
				WithAttribute("data-is-download", value.ToString().ToLower());
			}
		}
		public string AppSpid {
			get {
				return Attributes.Get("data-appspid");
			}
			set {
				WithAttribute("data-appspid", value);
			}
		}
		/// <summary>
		/// This returns 0 when the attribute was never set. The setter writes the indexer directly
		/// rather than going through WithAttribute.
		/// </summary>
		public int AppId {
			get {
				if (Attributes.ContainsKey("data-appid")) {
					return Attributes["data-appid"].ToInteger();
				}
				return 0;
			}
			set {
				Attributes["data-appid"] = value.ToString();
			}
		}
		public string AppField {
			get {
				if (Attributes.ContainsKey("data-appfield")) {
					return Attributes["data-appfield"];
				}
				return "";
			}
			set {
				Attributes["data-appfield"] = value;
			}
		}
		/// <summary>
		/// The icon element and the label span are each left out when their value is empty, so a
		/// button can show an icon only, a label only, or neither.
		/// </summary>
		public override string ToHtml() {
			string i = string.Empty;
			if (!Icon.IsEmpty()) {
				i = IconTemplate.ReplacePlaceholder("icon", Icon);
			}
			string l = string.Empty;
			if (!Label.IsEmpty()) {
				l = SpanTemplate.ReplacePlaceholder("label", Label);
			}
			return HtmlTemplate.ReplacePlaceholder("action", this.Action).ReplacePlaceholder("inner", i + l).ReplacePlaceholder("isdownload", IsDownload.ToString().ToLower()).ReplacePlaceholder("attrs", AttributesToHtml());
		}

		private System.Text.StringBuilder AttributesToHtml() {
			// Each attribute is written as key="value" followed by a space, in the dictionary's
			// enumeration order.
			var sb = new System.Text.StringBuilder();
			foreach (var attr in Attributes) {
				// Values have only double quotes escaped as &quot;; other HTML characters go out
				// as they are.
				sb.Append(attr.Key).Append("=\"").Append(attr.Value.DoReplace("\"", "&quot;")).Append("\" ");
			}
			// Vars is written as a single JSON-encoded data-vars attribute only when it holds at
			// least one entry.
			if (Vars.Count > 0) {
				sb.Append("data-vars=\"").Append(Vars.ToJson().DoReplace("\"", "&quot;")).Append("\" ");
			}
			return sb;
		}
	}
	/// <summary>
	/// This class represents a collection of <see cref="T:SelmelioCMS.Views.ModelViews.Button"/>s.
	/// </summary>
	public class Buttons<TRequest> where TRequest : class, iWebsiteRequest {
		public Instance<TRequest> Instance { get; private set; }
		/// <summary>
		/// These are the buttons in insertion order; ToHtml reverses them only for output.
		/// </summary>
		public List<Selmelio.Module.Pages3.Content.Button> All { get; } = new List<Selmelio.Module.Pages3.Content.Button>();

		public Buttons(Instance<TRequest> instance) {
			Instance = instance;
		}
		/// <summary>
		/// Adds a new option to to the Buttons and returns the new Button as a convenience
		/// </summary>
		public virtual Selmelio.Module.Pages3.Content.Button Add(Action<TRequest> action) {
			var button = action.ToButton(Instance);
			All.Add(button);
			return button;
		}
		public virtual string ToHtml() {
			var builder = new System.Text.StringBuilder();
			// AsEnumerable().Reverse() uses the LINQ reverse, which yields a new sequence, so All
			// keeps its order. The last button added renders first; for example, adding A then B
			// renders B, then A.
			foreach (var button in All.AsEnumerable().Reverse()) {
				builder.Append(button.ToHtml());
			}
			return builder.ToString();
		}
		public Selmelio.Module.Pages3.Content.Button[] ToSerializable(TRequest req) {
			// Unlike ToHtml, this keeps insertion order and returns a copy of the list as an
			// array.
			return All.ToArray();
		}
	}
	/// <summary>
	/// This should always be used a a abstract class, along with <see cref="M:SelmelioCMS.Views.ModelViews.Instance`2.Configure(`1)"/>
	/// </summary>
	public abstract class Instance<TRequest, TParent> : Instance<TRequest> where TRequest : class, iWebsiteRequest where TParent : class {
		/// <summary>
		/// This represents the item passed in to this object
		/// </summary>
		public abstract Task<AsyncResult<TParent>> GetParentItem();
		/// <summary>
		/// Configure the Instance with a given item of type TParent
		/// </summary>
		public abstract Task Configure(TParent parent);

		public Instance(View<TRequest> view, string appSpid, int appId, string appField) : base(view, appSpid, appId, appField) { }

		/// <summary>
		/// Builds the Instance based on the item that was passed into it. This method will get the item and pass the item into the abstract method Configure(TParent parent).
		/// </summary>
		public sealed override async Task ConfigureAsync() {
			// When the parent item cannot be loaded, the title is set to "Item not found" and
			// Configure is never called. Configure therefore always receives a loaded parent.
			AsyncResult<TParent> parent = await GetParentItem();
			if (!parent) {
				this.Title = "Item not found";
				return;
			}
			await Configure(parent);
		}
		public override async Task AddStaticTabs() {
			// The parent item is fetched again here, separately from ConfigureAsync; if it is not
			// found, no static tabs are added.
			AsyncResult<TParent> parent = await GetParentItem();
			if (!parent) {
				return;
			}
			// Tabs are created in ListOrder order. A type that fails is logged and skipped, and
			// the rest are still added.
			var pluginTypes = this.PluginTypes(WEBSITE).OrderBy(i => i.ListOrder).ToArray();
			for (int i = 0; i < pluginTypes.Length; i++) {
				string em;
				if (GetStaticTab(pluginTypes[i].Type, parent, out Tab<TRequest>? @tab, out em)) {
					this.Tabs.Add(@tab);
				}
				else {
					ConsoleLogger.Important(WEBSITE, this.GetType(), em);
				}
			}
		}
		private bool GetStaticTab(Type type, TParent parent, out Tab<TRequest>? tab, out string errorMessage) {
			try {
				// Each tab type needs a constructor taking (this instance, parent). A missing
				// constructor throws and is caught below, while a type that is not a Tab<TRequest>
				// gives null through "as".
				tab = Activator.CreateInstance(type, this, parent) as Tab<TRequest>;
				if (tab is null) {
					errorMessage = "Error adding ModelViewTab [" + type.FullName + "] because it would not type cast to Tab<TRequest>";
					return false;
				}
				errorMessage = null;
				return true;
			}
			catch (Exception e) {
				errorMessage = "Error adding ModelViewTab [" + type.FullName + "] because " + e.Message;
				// The exception is recorded on the website, and its message is returned through
				// errorMessage for the caller to log.
				WEBSITE.Exceptions.Add(e);
				tab = null;
				return false;
			}
		}
	}

	public class TitleBox {
		public HtmlContent SubTitles { get; } = new HtmlContent();
		public string Title { get; set; } = string.Empty;
		public TitleBox() { }
		public TitleBox(string title) {
			Title = title;
		}
		public TitleBox(string title, IEnumerable<string> subTitles) : this(title) {
			SubTitles.AddRange(subTitles);
		}
		public int Width { get; set; }
		public Serializable ToSerializable() {
			// Empty subtitles are filtered out again at serialization, in addition to the
			// filtering in HtmlContent.
			return new TitleBox.Serializable() {
				Title = Title,
				SubTitles = SubTitles.All.Where(i => !i.IsEmpty()).ToArray(),
				Width = Width
			};
		}

		public class Serializable : iSerializable {
			public string Title { get; set; }
			public string[] SubTitles { get; set; }
			public int Width { get; set; }
		}
	}

	public class HtmlContent {
		/// <summary>
		/// Empty strings are skipped here and in AddRange; the styled overload below adds its
		/// wrapper even when content is empty.
		/// </summary>
		public void Add(string content) {
			if (!content.IsEmpty()) {
				All.Add(content);
			}
		}
		public void AddRange(IEnumerable<string> content) {
			All.AddRange(content.Where(i => !i.IsEmpty()));
		}
		public void Add(string content, Element style) {
			All.Add($"<div {style.ToStyleTag()}>{content}</div>");
		}
		public void AddNote(string note) {
			AddNote(string.Empty, note);
		}
		public void AddNote(string title, string note) {
			// The note goes through Add, but its wrapper markup is never empty, so a note is added
			// even when both title and text are empty.
			Add($"<div class=\"note\"><div class=\"note-title\">{title}</div><div class=\"note-text\">{note}</div></div>");
		}
		public List<string> All { get; } = new List<string>();
		public void Clear() {
			All.Clear();
		}
		public string ToHtml() {
			// The fragments are joined with no separator, in the order they were added.
			return All.Join("");
		}
	}
}
