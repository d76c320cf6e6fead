/*
 * Links a form to the fields whose "formid" matches it.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class FormFields : OfItemsCategory<Form, FormField, FormField.Model>
{
	public FormFields(Form form) : base(form, form.API.Forms.Fields, FormField.FormIdKey)
	{
	}
}
