/*
 * Builds the editing form for one datastore item. Callers create it through the static New method,
 * which runs the private constructor and then Populate. Populate can refresh the datastore and
 * then hands the editor to the website's editor providers, which fill in tabs and fields. Tabs are
 * created lazily on first access, so providers work on the same tab set that ToSerializable later
 * turns into a JSON-ready snapshot. The hook action this editor reports is its Spid.
 */
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan;

[HookEmitter("edit", typeof(Editor))]
public class DatastoreItemEditor : Editor, iAttributeHook
{
	/// <summary>
	/// JSON shape sent for the whole editor; each tab is nested as an EditorTab.Serializable.
	/// </summary>
	public class Serializable : Selmelio.Core.iSerializable
	{
		[JsonProperty("customTabs")]
		public List<string> CustomTabs { get; } = new List<string>();

		[JsonProperty("spid")]
		public string Spid { get; set; }

		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("data")]
		public string Data { get; set; }

		[JsonProperty("displaytype")]
		public string DisplayType { get; set; }

		[JsonProperty("icon")]
		public string? Icon { get; set; }

		[JsonProperty("color")]
		public string? Color { get; set; }
		[JsonProperty("label")]
		public string? Label { get; set; }
		[JsonProperty("name")]
		public string? Name { get; set; }
		[JsonProperty("tabs")]
		public EditorTab.Serializable[] Tabs { get; set; }

		[JsonProperty("htmlBefore")]
		public string HtmlBefore { get; set; }

		[JsonProperty("htmlAfter")]
		public string HtmlAfter { get; set; }

	}

	public ArgyleFoxRequest WebsiteRequest { get; }

	public DatastoreItem Item { get; }
	public Datastore Datastore => Item.Datastore;
	public new iWebsite WEBSITE => WebsiteRequest.WEBSITE;


	public new int Id => Item.Id;

	public string Spid { get; set; }

	private bool IsRefresh { get; }

	/// <summary>
	/// The constructor is private, so this factory is the only way to get an editor, and it
	/// guarantees Populate has finished before the caller sees it.
	/// </summary>
	public static async Task<DatastoreItemEditor> New(ArgyleFoxRequest req, DatastoreItem item, bool isRefresh)
	{
		var editor = new DatastoreItemEditor(req, item, isRefresh);
		await editor.Populate();
		return editor;
	}

	public string HtmlBefore { get; set; } = string.Empty;
	public string HtmlAfter { get; set; } = string.Empty;

	private DatastoreItemEditor(ArgyleFoxRequest req, DatastoreItem item, bool isRefresh)
	{
		WebsiteRequest = req;
		Item = item;
		// Spid is copied once here. It can be reassigned later, and both ToSerializable and the
		// hook action use this copy rather than the datastore's current value.
		Spid = Item.Datastore.Spid;
		IsRefresh = isRefresh;
		// Deferred so the tab set is built only after the constructor has finished and the editor
		// is complete, since it receives this instance.
		_Tabs = ApplicationExtensions.GetLazy<DatastoreItemEditorTabs>(() =>
		{
			return new DatastoreItemEditorTabs(this);
		});
		// Starts from the datastore's icon; providers may overwrite it during Populate.
		Icon = Datastore?.Icon;
	}

	public string? Icon { get; set; }
	public EditorDisplayStyles DisplayStyle { get; set; }
	/// <summary>
	/// Only NoTabs maps to "no-tabs"; every other style is sent as "normal".
	/// </summary>
	private string DisplayType
	{
		get => DisplayStyle switch
		{
			EditorDisplayStyles.NoTabs => "no-tabs",
			_ => "normal",
		};
	}

	private Lazy<DatastoreItemEditorTabs> _Tabs { get; }
	public DatastoreItemEditorTabs Tabs => _Tabs.Value;

	public async Task Populate()
	{
		// Refreshing first lets the providers below see current datastore data.
		if (IsRefresh)
			Datastore!.Refresh();

		await WEBSITE!.ArgyleFoxAPI().EditorProviders.AddTo(this);
	}

	/// <summary>
	/// Data is always sent empty, and tabs are emitted in the order Tabs.Ordered returns. Reading
	/// Tabs here forces the lazy tab set to exist.
	/// </summary>
	public Serializable ToSerializable()
	{
		return new Serializable
		{
			Spid = Spid,
			Id = Id,
			Data = string.Empty,
			DisplayType = DisplayType,
			Icon = Icon,
			Color = Datastore!.Color,
			Label = Datastore.Label,
			Name = Item?.Name,
			Tabs = Tabs.Ordered().Select(t => t.ToSerializable()).ToArray(),
			HtmlBefore = HtmlBefore,
			HtmlAfter = HtmlAfter,
		};
	}

	/// <summary>
	/// Iterates over array copies of the tab and field collections. Fields whose Serializable is
	/// null are skipped.
	/// </summary>
	public void DisableAllFields()
	{
		foreach (EditorTab c in Tabs.All.ToArray())
		{
			foreach (EditorTabField f in c.Fields.ToArray())
			{
				if (f.Serializable != null)
				{
					f.Serializable.IsDisabled = true;
				}
			}
		}
	}


	string iAttributeHook.Action => Spid;
}
