/*
 * Is the datastore store for every field option.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class FormsFieldsOptions : OfItems<FormFieldOption, FormFieldOption.Model>
{
	public FormsFieldsOptions(API api) : base(api.WEBSITE, FormFieldOption.Spid)
	{
	}

	/// <summary>
	/// Wraps each datastore item as a FormFieldOption.
	/// </summary>
	public override FormFieldOption CreateInstance(DatastoreItem datastoreItem) => new(datastoreItem);
}
