using System.Collections.Generic;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

/// <summary>
/// One question of an Input: what is asked (Question), the name its answer is posted under
/// (Variable), the kind of control (Type) and the current answer (Value). It is sent to the
/// client script as JSON; subclasses add the settings of their kind of control.
/// </summary>
public class InputField : iSerializable
{
    #region Constructors

    public InputField()
    {
    }

    public InputField(InputFieldTypes type, string variable, string question)
    {
        Type = type;
        Variable = variable;
        Question = question;
    }

    public InputField(InputFieldTypes type, string variable, string question, string value) : this(type, variable, question)
    {
        Value = value;
    }

    #endregion

    #region Properties

    [JsonProperty("question")]
    public string Question { get; set; }

    [JsonProperty("variable")]
    public string Variable { get; set; }

    [JsonProperty("type")]
    public InputFieldTypes Type { get; set; } = InputFieldTypes.Text;

    /// <summary>
    /// The name the client script knows a CustomType control by (for example "tableSelection");
    /// empty for the other kinds.
    /// </summary>
    [JsonProperty("customType", NullValueHandling = NullValueHandling.Ignore)]
    public string CustomType { get; private set; }

    [JsonProperty("value")]
    public string Value { get; set; }

    /// <summary>
    /// A required field must be answered before the form can be sent. Fields are required unless
    /// told otherwise.
    /// </summary>
    [JsonProperty("isRequired")]
    public bool IsRequired { get; set; } = true;

    /// <summary>
    /// How many of the input's columns the field spans.
    /// </summary>
    [JsonProperty("columns")]
    public int Columns { get; set; } = 1;

    [JsonProperty("placeholder")]
    public string Placeholder { get; set; }

    /// <summary>
    /// A line of help shown under the field.
    /// </summary>
    [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
    public string Description { get; set; }

    /// <summary>
    /// A disabled field shows its value but cannot be changed.
    /// </summary>
    [JsonProperty("isDisabled")]
    public bool IsDisabled { get; set; }

    /// <summary>
    /// The choices of a select, list or checkbox field, in the order shown.
    /// </summary>
    [JsonProperty("options")]
    public List<InputFieldOption> Options { get; set; } = new List<InputFieldOption>();

    /// <summary>
    /// Extra HTML attributes of the control, written after its own ones.
    /// </summary>
    [JsonProperty("attributes")]
    public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Scripts the client has to load before it can show the field.
    /// </summary>
    [JsonProperty("javascriptResources")]
    public string[] JavascriptResources { get; set; } = new string[0];

    #endregion

    #region Methods

    /// <summary>
    /// Appends a choice. Options are not checked for duplicates.
    /// </summary>
    public InputField AddOption(string label, string value)
    {
        Options ??= new List<InputFieldOption>();
        Options.Add(new InputFieldOption(label, value));
        return this;
    }

    /// <summary>
    /// Makes the field a control of the client script's own, known by name.
    /// </summary>
    protected void SetCustomType(string customType)
    {
        Type = InputFieldTypes.CustomType;
        CustomType = customType;
    }

    public override string ToString() => $"{Variable} ({Type}): {Question}";

    #endregion
}

/// <summary>
/// Fluent settings for any kind of field; each returns the field it was called on.
/// </summary>
public static class InputFieldExtensions
{
    public static T NotRequired<T>(this T field) where T : InputField
    {
        field.IsRequired = false;
        return field;
    }

    public static T SetColumnsTo<T>(this T field, int columns) where T : InputField
    {
        field.Columns = columns;
        return field;
    }
}
