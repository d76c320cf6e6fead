/*
 * Links a field to the options in the shared options store whose "fieldid" matches it.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class FormFieldOptions : OfItemsCategory<FormField, FormFieldOption, FormFieldOption.Model>
{
	public FormFieldOptions(FormField field) : base(field, field.API.Forms.Fields.Options, FormFieldOption.FieldIdKey)
	{
	}
}
