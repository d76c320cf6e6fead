/*
 * Defines one selectable label and value pair belonging to a form field. Its parent field is found
 * by the "fieldid" key. It shows up as editor properties and as an option on the field's rendered
 * input.
 */
using System.Text;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

public class FormFieldOption : OfItem
{
	public const string Spid = "do-forms-fields-options";
	public const string FieldIdKey = "fieldid";

	private API API => WEBSITE.DoAPI();

	public FormFieldOption(DatastoreItem datastoreItem) : base(datastoreItem)
	{
	}

	public class Model : OfItemData<FormFieldOption>
	{
		public Model(FormField field)
		{
			FieldId = field.Id;
		}

		[JsonProperty("fieldid")] public int FieldId { get; }
		[JsonProperty("name")] public string Label { get; set; }
		[JsonProperty("value_")] public string Value { get; set; }
	}

	public int FieldId => Data.Get<int>(FieldIdKey);
	public string Label => Name;
	public string Value => Data.Get<string>("value_");

	/// <summary>
	/// Example: the field "Contact (5) &gt; Email" with label "Work" gives "Contact (5) &gt; Email
	/// &gt; Work". The label stands alone if the field lookup fails.
	/// </summary>
	public string GetFullName()
	{
		var sb = new StringBuilder();
		if (API.Forms.Fields.Get(FieldId, out FormField formField))
		{
			sb.Append($"{formField.GetFullName()} > ");
		}

		return sb.Append(Label).ToString();
	}

	public void AddTo(Editor editor)
	{
		editor.Tabs.Properties.AddFields(Spid, Id,
			new ToggleField("active", "Status"),
			new TextField("name", "Label"),
			new TextField("value_", "Value")
		);
	}

	public void AddTo(InputField inputField)
	{
		// The label is what is shown and Value is what the option submits, read from the "value_"
		// key.
		inputField.AddOption(Label, Value);
	}
}
