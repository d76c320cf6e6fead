/*
 * Search-backed field type over the Do API's forms; search results carry each form's Id, plain
 * Name and enabled flag.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.SolriVan.FieldTypes;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

[FieldType(NAME, "Modal Form Selector")]
public class FormSelector : OfItemsSearchField<Form>
{
	public const string NAME = "do-forms-selector";
	public FormSelector(DatastoreItem item, DatastoreField field) : base(item, field)
	{
	}

	API API => WEBSITE.DoAPI();

	public override OfItems<Form> MasterGetter() => API.Forms;

	/// <summary>
	/// Uses Name directly, whereas the form field selectors use GetFullName; this class also
	/// declares no GetName override.
	/// </summary>
	public override SearchResult ToSearchResult(Form item, Relevance relevance) =>
		new(relevance, item.Id, item.Name, item.IsEnabled);

	public static DatastoreField.Model ToModel(
		string name,
		string label = "Modal Form",
		string? description = null) => new()
		{
			Name = name,
			Label = label,
			Type = FormSelector.NAME,
			Description = description
		};
}
