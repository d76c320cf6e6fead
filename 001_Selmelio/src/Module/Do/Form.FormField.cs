/*
 * Defines a single question on a form. Its settings are read from datastore data, and its creation
 * model records which FieldTypes class it should load as. AddTo(Input) turns the field and its
 * displayable options into an input field. The Variable name it uses is the same key
 * Form.TryReceive looks up in the submitted values.
 */
using System;
using System.Text;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

public class FormField : OfItem
{
	public const string Spid = "do-forms-fields";
	public const string FormIdKey = "formid";
	public API API => WEBSITE.DoAPI();

	public FormField(DatastoreItem datastoreItem) : base(datastoreItem)
	{
		_Options = ApplicationExtensions.GetLazy(() => new FormFieldOptions(this));
	}

	/// <summary>
	/// Example: form "Contact" with id 5 and question "Email" gives "Contact (5) &gt; Email". If
	/// the form lookup fails, only the question is returned.
	/// </summary>
	public string GetFullName()
	{
		var sb = new StringBuilder();
		if (API.Forms.Get(FormId, out Form form))
		{
			sb.Append($"{form.Name} ({form.Id}) > ");
		}

		return sb.Append(Question).ToString();
	}
	public int FormId => Data.Get<int>(FormIdKey);
	public string Question => this.Name;
	public InputFieldTypes Type => (InputFieldTypes)Data.Get<int>("fieldtype");
	public string Placeholder => Data.Get("placeholder");
	public int NumberOfColumns => Data.Get<int>("numberofcolumns");
	public bool IsRequired
	{
		get => Data.Get<bool>("required");
		// Unlike the other properties, this one writes straight through to the datastore item.
		set => DatastoreItem.Update("required", value);
	}
	public string DefaultValue => Data.Get("defaultvalue");
	/// <summary>
	/// This is the input name in the rendered form and the key TryReceive reads. Field 12 becomes
	/// "F12".
	/// </summary>
	public string Variable => $"F{Id}";

	Lazy<FormFieldOptions> _Options { get; }
	public FormFieldOptions Options => _Options.Value;

	public class Model : OfItemData<FormField>
	{
		public Model(Form form, InputFieldTypes type)
		{
			FormId = form.Id;
			Type = type;
			// Only Upload, Number and CustomType set a TypeName, and CustomType maps to the Button
			// class. Every other type leaves TypeName null.
			switch (type)
			{
				case InputFieldTypes.Upload:
					TypeName = typeof(FieldTypes.Upload).FullName;
					break;
				case InputFieldTypes.Number:
					TypeName = typeof(FieldTypes.Number).FullName;
					break;
				case InputFieldTypes.CustomType:
					TypeName = typeof(FieldTypes.Button).FullName;
					break;
			}
		}

		[JsonProperty("formid")] public int FormId { get; }
		[JsonProperty("__typename__")] public string TypeName { get; set; }
		[JsonProperty("name")] public string Question { get; set; }
		/// <summary>
		/// New fields are required unless the model is changed before it is saved.
		/// </summary>
		[JsonProperty("required")] public bool IsRequired { get; set; } = true;
		[JsonProperty("placeholder")] public string Placeholder { get; set; }
		[JsonProperty("numberofcolumns")] public int? NumberOfColumns { get; set; }

		[JsonProperty("defaultvalue")] public string DefaultValue { get; set; }

		[JsonProperty("fieldtype")] public InputFieldTypes? Type { get; set; }
	}

	public virtual void AddTo(Editor editor)
	{
		editor.Tabs.Properties.AddFields(Spid, Id,
			new ToggleField("active", "Status"),
			new ToggleField("required", "Is Required?", "Yes", "No"),
			new TextField("name", "Question / Label"),
			new EnumField("fieldtype", "Type", typeof(InputFieldTypes)),
			new TextField("placeholder", "Placeholder"),
			new NumberField("numberofcolumns", "# of Span Columns Override"),
			new TextField("defaultvalue", "Default Value")
		);

		editor.Tabs.GetOrCreate("Manager")
			.AddFields(Spid, Id,
				new ManagementField("manager", "do-form-field-manager")
			);
	}

	/// <summary>
	/// Adds the field under its Variable name, with a span of 1 column unless overridden. Each
	/// displayable option is then added in turn.
	/// </summary>
	public virtual InputField AddTo(Input input)
	{
		var output = input.AddField(this.Question, Type, this.Variable);
		output.IsRequired = IsRequired;
		output.Columns = NumberOfColumns.OrDefault(1);
		output.Placeholder = Placeholder;
		output.Value = DefaultValue;
		foreach (var option in Options.Displayable)
		{
			option.AddTo(output);
		}

		return output;
	}
}
