/*
 * Defines a datastore-backed form, its creation model and how it turns into an Input and reads a
 * submission. ToInput builds the Input from the form's settings and then lets each displayable
 * field add itself. TryReceive reads values keyed by each field's Variable from the post or the
 * query string. It passes them to OnReceive only when no required field is missing.
 */
using System;
using System.Collections.Generic;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Do.FieldTypes;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

public class Forms : OfItemsAbstracts<Form, Form.Model>
{
	private API API { get; }

	public Forms(API api) : base(api.WEBSITE, Form.Spid)
	{
		this.API = api;
		// The field collection is built on first access, so a Forms instance that never touches
		// Fields never creates one.
		_Fields = ApplicationExtensions.GetLazy(() => new FormsFields(this.API));
	}

	Lazy<FormsFields> _Fields { get; }
	public FormsFields Fields => _Fields.Value;
}

public class Form : OfItem
{
	public const string Spid = "do-forms";

	public API API => WEBSITE.DoAPI();

	public Form(DatastoreItem datastoreItem) : base(datastoreItem)
	{
		_Fields = ApplicationExtensions.GetLazy(() => new FormFields(this));
	}

	public class Model : OfItemData<Form>
	{
		/// <summary>
		/// Private, so callers go through New or ReceiveInput, and both stamp TypeName with the
		/// form subclass.
		/// </summary>
		private Model(Type type)
		{
			TypeName = type.FullName;
		}

		[JsonProperty("name")] public string Title { get; set; }
		[JsonProperty("width")] public int? Width { get; set; }
		[JsonProperty("method")] public Input.Types? Method { get; set; }
		[JsonProperty("numberofcolumns")] public int? NumberOfColumns { get; set; }
		[JsonProperty("body")] public string Body { get; set; }
		[JsonProperty("issubmitbuttondisabled")] public bool? IsSubmitButtonDisabled { get; set; }
		[JsonProperty("__typename__")] public string TypeName { get; set; }

		/// <summary>
		/// Sets TypeName from T and then runs each action in array order on the same model. A null
		/// array leaves only TypeName set.
		/// </summary>
		public static Form.Model New<T>(Action<Model>[] onModel = null) where T : Form
		{
			var output = new Model(typeof(T));
			if (onModel != null)
			{
				foreach (var action in onModel)
				{
					action(output);
				}
			}

			return output;
		}

		public static Input GetCreateInput()
		{
			var output = new Input()
			{
				Title = "Create a Model Form",
				Type = Input.Types.Form,
			};
			output.AddField("Title", InputFieldTypes.TextboxSingleLine, "name").Columns = 2;
			output.AddField("Width (0=Default)", InputFieldTypes.Number, "width", 0).IsRequired = false;
			output.AddField("Number of Columns (0=Default)", InputFieldTypes.Number, "numberofcolumns", 0).IsRequired =
				false;
			var bod = output.AddField("Text Paragraph (optional)", InputFieldTypes.TextboxMultipleLines, "body");
			bod.IsRequired = false;
			bod.Columns = 2;
			return output;
		}

		/// <summary>
		/// This always succeeds with a null error. It fills only title, width, column count and
		/// body; Method and IsSubmitButtonDisabled stay null.
		/// </summary>
		public static bool ReceiveInput<T>(WebsiteRequest req, out Model model, out string errorMessage)
			where T : Form
		{
			model = new Form.Model(typeof(T))
			{
				Title = req.P("name"),
				Width = req.PInt("width"),
				NumberOfColumns = req.PInt("numberofcolumns"),
				Body = req.P("body"),
			};
			errorMessage = null;
			return true;
		}
	}

	Lazy<FormFields> _Fields { get; }
	public FormFields Fields => _Fields.Value;

	public string Title => this.Name;
	public int Width => Data.Get<int>("width");
	/// <summary>
	/// Stored as an int and cast back, so an unset value becomes whatever member the enum has at 0.
	/// </summary>
	public Input.Types Method => (Input.Types)Data.Get<int>("method");
	public int NumberOfColumns => Data.Get<int>("numberofcolumns");
	public string Body => Data.Get("body");

	public bool IsSubmitButtonDisabled => Data.Get<bool>("issubmitbuttondisabled");

	public virtual void AddTo(Editor editor)
	{
		editor.Tabs.GetOrCreate("Manager")
			.AddFields(Spid, Id,
				new ManagementField("manager", "do-form-manager")
			);

		editor.Tabs.Properties.AddFields(Spid, Id,
			new ToggleField("active", "Status"),
			new TextField("name", "Title"),
			new HtmlField("body", "Body Paragraph"),
			new NumberField("width", "Width (0 = default)"),
			new NumberField("numberofcolumns", "# of Columns (0 = default)"),
			new EnumField("method", "Method", typeof(Input.Types))
		);
	}

	/// <summary>
	/// OrDefault receives 900 for width and 2 for columns, matching the editor labels where 0 means
	/// default.
	/// </summary>
	public Input ToInput()
	{
		var output = new Input()
		{
			Title = this.Title,
			Width = Width.OrDefault(900),
			Type = this.Method,
			NumberOfColumns = NumberOfColumns.OrDefault(2),
			Body = Body,
			IsSubmitButtonDisabled = IsSubmitButtonDisabled
		};

		foreach (var formField in this.Fields.Displayable)
		{
			formField.AddTo(output);
		}

		return output;
	}

	/// <summary>
	/// A hook for subclasses. It is called with field id to value pairs, and only after TryReceive
	/// finds nothing missing.
	/// </summary>
	public virtual void OnReceive(Dictionary<int, string> values)
	{
	}

	/// <returns>T: Success, F: Failed</returns>
	public bool TryReceive(WebsiteRequest req)
	{
		Dictionary<string, string> dict;
		// A form whose Method is Form reads the posted body; any other method reads the query
		// string.
		if (Method == Input.Types.Form)
		{
			dict = req.Post;
		}
		else
		{
			dict = req.QueryString;
		}

		var values = new Dictionary<int, string>();
		var missingRequireds = false;
		foreach (var formField in this.Fields.Displayable)
		{
			// Values are read by the key "F{Id}". Empty strings are not stored, and they count as
			// missing when the field is required.
			if (dict.TryGetValue(formField.Variable, out string value))
			{
				if (!value.IsEmpty())
				{
					values[formField.Id] = value;
				}

				if (value.IsEmpty() && formField.IsRequired)
				{
					missingRequireds = true;
				}
			}
			else
			{
				if (formField.IsRequired)
				{
					missingRequireds = true;
				}
			}
		}

		// Example: optional fields F3 and F4, with F3 posted empty and F4 absent. No value is
		// stored, so the submission fails and OnReceive is not called.
		if (values.Count == 0)
		{
			missingRequireds = true;
		}

		if (!missingRequireds)
		{
			OnReceive(values);
		}

		return !missingRequireds;
	}
}
