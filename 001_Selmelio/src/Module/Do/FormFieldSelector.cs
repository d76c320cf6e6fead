/*
 * Search-backed field type over form fields from the Do API; each field is named and listed in
 * search results by its full name, with its enabled flag passed through.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

[FieldType(NAME, "Modal Form Field Selector")]
public class FormFieldSelector : OfItemsSearchField<FormField>
{
	public const string NAME = "do-forms-fields-selector";
	public FormFieldSelector(DatastoreItem item, DatastoreField field) : base(item, field)
	{
	}

	/// <summary>
	/// Expression-bodied, so WEBSITE.DoAPI() is called again on every access rather than being
	/// cached.
	/// </summary>
	API API => WEBSITE.DoAPI();

	public override OfItems<FormField> MasterGetter() => API.Forms.Fields;
	public override string GetName(FormField item) => item.GetFullName();

	public override SearchResult ToSearchResult(FormField item, Relevance relevance)
		=> new(relevance, item.Id, item.GetFullName(), item.IsEnabled);

	public static DatastoreField.Model ToModel(
		string name,
		string label = "Modal Form Field",
		string? description = null) => new()
		{
			Name = name,
			Label = label,
			Type = FormFieldSelector.NAME,
			Description = description
		};
}
