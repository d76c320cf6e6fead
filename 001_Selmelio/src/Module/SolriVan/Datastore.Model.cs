/*
 * Describes one datastore's settings as JSON, extending the base CMS datastore model with display
 * options, page-publishing options, up to twelve named editor tabs with comma-separated field
 * lists, layout JSON, field definitions and nested child datastores. Every mapped property uses
 * DefaultValueHandling.Ignore, so properties left null are left out of the written JSON. Two
 * settings are kept in private JSON-mapped properties and reached through typed wrappers. One is a
 * nullable integer flag shown as a nullable bool. The other is a comma-joined string shown as a
 * string array.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan;

public class DatastoreModel : Selmelio.Sitepages.CMS.Datastore.Model
{
	[JsonProperty("faicon", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Icon { get; set; }

	[JsonProperty("color", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Color { get; set; }

	/// <summary>
	/// Newtonsoft.Json includes private members that carry JsonProperty, so this integer is what is
	/// read from and written to "autocreatepidonactive", not the bool wrapper below.
	/// </summary>
	[JsonProperty("autocreatepidonactive", DefaultValueHandling = DefaultValueHandling.Ignore)]
	private int? _IsPagePublishingEnabled { get; set; }

	[JsonIgnore]
	public bool? IsPagePublishingEnabled
	{
		// A missing value stays null rather than becoming false; otherwise the stored integer is
		// converted through ToBool.
		get => _IsPagePublishingEnabled?.ToBool();
		// Assigning null clears the stored integer, which then drops out of the JSON.
		set => _IsPagePublishingEnabled = value?.ToInteger();
	}

	/// <summary>
	/// The table column for the Page ID.
	/// </summary>
	[JsonProperty("pidfield", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? TableColumnForPageId { get; set; }

	[JsonProperty("baseslug", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? BasePageSlug { get; set; }

	[JsonProperty("tabname1", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab1Name { get; set; }

	/// <summary>
	/// Tab 1 uses the unsuffixed keys' numbering rule: its field list is "editfields", while tabs 2
	/// to 12 append their number ("editfields2" … "editfields12"). EditorTab.FieldsListGetter
	/// builds its key the same way.
	/// </summary>
	[JsonProperty("editfields", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab1Fields { get; set; }

	[JsonProperty("tabname2", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab2Name { get; set; }

	[JsonProperty("editfields2", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab2Fields { get; set; }

	[JsonProperty("tabname3", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab3Name { get; set; }

	[JsonProperty("editfields3", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab3Fields { get; set; }

	[JsonProperty("tabname4", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab4Name { get; set; }

	[JsonProperty("editfields4", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab4Fields { get; set; }

	[JsonProperty("tabname5", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab5Name { get; set; }

	[JsonProperty("editfields5", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab5Fields { get; set; }

	[JsonProperty("tabname6", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab6Name { get; set; }

	[JsonProperty("editfields6", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab6Fields { get; set; }

	[JsonProperty("tabname7", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab7Name { get; set; }

	[JsonProperty("editfields7", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab7Fields { get; set; }

	[JsonProperty("tabname8", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab8Name { get; set; }

	[JsonProperty("editfields8", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab8Fields { get; set; }

	[JsonProperty("tabname9", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab9Name { get; set; }

	[JsonProperty("editfields9", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab9Fields { get; set; }

	[JsonProperty("tabname10", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab10Name { get; set; }

	[JsonProperty("editfields10", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab10Fields { get; set; }

	[JsonProperty("tabname11", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab11Name { get; set; }

	[JsonProperty("editfields11", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab11Fields { get; set; }

	[JsonProperty("tabname12", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab12Name { get; set; }

	[JsonProperty("editfields12", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? Tab12Fields { get; set; }

	[JsonProperty("basepagelibrarysections", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? BasePageLayoutJson { get; set; }

	[JsonProperty("librarysections", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public string? PageLayoutJson { get; set; }

	[JsonProperty("fields", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public List<DatastoreField.Model>? Fields { get; set; }

	/// <summary>
	/// The raw comma-joined spid list; only the ChildDatastores wrapper below is meant to be used
	/// from code.
	/// </summary>
	[JsonProperty("childspid", DefaultValueHandling = DefaultValueHandling.Ignore)]
	private string? _ChildDatastoresList { get; set; }

	[JsonIgnore]
	public string[] ChildDatastores
	{
		// An empty or missing list gives an empty array rather than null. Otherwise the string is
		// split on ',' with no trimming, so "a,b" gives ["a","b"] and "a, b" gives ["a"," b"].
		get => _ChildDatastoresList.IsEmpty() ? Array.Empty<string>() : _ChildDatastoresList.Split(',');
		// Assigning null clears the backing string so the key is omitted; any other array is
		// joined with ",".
		set => _ChildDatastoresList = value == null ? null : value.Join(",");
	}
	/// <summary>
	/// Children are full models of this same type, so the settings nest recursively.
	/// </summary>
	[JsonProperty("children", DefaultValueHandling = DefaultValueHandling.Ignore)]
	public List<DatastoreModel>? Children { get; set; }
}
