/*
 * Search-backed field type over form field options drawn from the Do API's option collection; each
 * option is named and shown in search results by its full name, along with its enabled flag.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

[FieldType(NAME, "Modal Form Field Option Selector")]
public class FormFieldOptionSelector : OfItemsSearchField<FormFieldOption>
{
	public const string NAME = "do-forms-fields-options-selector";
	public FormFieldOptionSelector(DatastoreItem item, DatastoreField field) : base(item, field)
	{
	}

	API API => WEBSITE.DoAPI();

	public override OfItems<FormFieldOption> MasterGetter() => API.Forms.Fields.Options;
	public override string GetName(FormFieldOption item) => item.GetFullName();

	public override SearchResult ToSearchResult(FormFieldOption item, Relevance relevance)
		=> new(relevance, item.Id, item.GetFullName(), item.IsEnabled);

	/// <summary>
	/// Type is set from NAME, the same constant passed to the FieldType attribute, so the built
	/// definition refers to this field type; label defaults to "Modal Form Field Option".
	/// </summary>
	public static DatastoreField.Model ToModel(
		string name,
		string label = "Modal Form Field Option",
		string? description = null) => new()
		{
			Name = name,
			Label = label,
			Type = FormFieldOptionSelector.NAME,
			Description = description
		};
}
