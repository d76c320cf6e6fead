/*
 * Is the store for all form fields, with a lazily created store for their options.
 */
using System;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do;

public class FormsFields : OfItemsAbstracts<FormField, FormField.Model>
{
	private API API { get; }
	public FormsFields(API api) : base(api.WEBSITE, FormField.Spid)
	{
		this.API = api;
		_Options = ApplicationExtensions.GetLazy(() => new FormsFieldsOptions(this.API));
	}

	Lazy<FormsFieldsOptions> _Options { get; }
	public FormsFieldsOptions Options => _Options.Value;

	/// <summary>
	/// Wraps each datastore item as a FormField.
	/// </summary>
	public override FormField CreateInstance(DatastoreItem datastoreItem) => new(datastoreItem);
}
