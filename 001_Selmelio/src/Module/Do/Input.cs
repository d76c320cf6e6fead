using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Selmelio.Core;
using Selmelio.Module.Do.Fields;
using Newtonsoft.Json;

namespace Selmelio.Module.Do;

/// <summary>
/// A form that the server asks the client script to show: a title, an optional paragraph, the
/// fields in order and, for longer forms, tabs that are inputs of their own. It is sent as JSON;
/// the answers come back under each field's Variable.
/// </summary>
public class Input : iSerializable
{
    /// <summary>
    /// How the input is shown and how its answers are sent. Form, the default, is a form posted
    /// back; a Form (or Post) input's answers are read from the posted values, any other kind's
    /// from the query string. Several names stand for one kind: the names after the list are
    /// other spellings of the kinds above.
    /// </summary>
    public enum Types
    {
        /// <summary>
        /// A form whose answers are posted.
        /// </summary>
        Form = 0,

        /// <summary>
        /// A form in a window over the page.
        /// </summary>
        Modal = 1,

        /// <summary>
        /// A short question in a small window.
        /// </summary>
        Prompt = 2,

        /// <summary>
        /// The fields alone, with no frame around them.
        /// </summary>
        Plain = 3,

        /// <summary>
        /// A form that creates something.
        /// </summary>
        Create = 4,

        /// <summary>
        /// A form sent back to the page that showed it, which then reloads.
        /// </summary>
        PostBack = 5,

        /// <summary>
        /// A form whose only button sends it at once.
        /// </summary>
        Submit = 6,

        /// <summary>
        /// A form shown as the answer to a step that went well.
        /// </summary>
        Success = 7,

        /// <summary>
        /// A single text answer.
        /// </summary>
        Text = 8,

        /// <summary>
        /// A form half the width of the page.
        /// </summary>
        Half = 9,

        /// <summary>
        /// Answers sent in the query string.
        /// </summary>
        GET = 10,

        /// <summary>
        /// Answers and files posted together as multipart form data.
        /// </summary>
        Multipart = 11,

        // Other names of the kinds above.
        Default = Form,
        Standard = Form,
        Post = Form,
        POST = Form,
        post = Form,
        Dialog = Modal,
    }

    #region Properties

    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("type")]
    public Types Type { get; set; } = Types.Form;

    /// <summary>
    /// The paragraph shown above the fields.
    /// </summary>
    [JsonProperty("body")]
    public string Body { get; set; }

    /// <summary>
    /// The width in pixels; 0 lets the client choose.
    /// </summary>
    [JsonProperty("width")]
    public int Width { get; set; }

    /// <summary>
    /// How many columns the fields are laid out in; 0 lets the client choose.
    /// </summary>
    [JsonProperty("numberOfColumns")]
    public int NumberOfColumns { get; set; }

    /// <summary>
    /// The action the answers are sent to, where it is not the one that asked.
    /// </summary>
    [JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
    public string Action { get; set; }

    /// <summary>
    /// Hides the submit button, for a form that is sent by one of its fields (an upload).
    /// </summary>
    [JsonProperty("isSubmitButtonDisabled")]
    public bool IsSubmitButtonDisabled { get; set; }

    /// <summary>
    /// The text shown while the answers are being handled.
    /// </summary>
    [JsonProperty("loadingText", NullValueHandling = NullValueHandling.Ignore)]
    public string LoadingText { get; set; }

    [JsonProperty("fields")]
    public List<InputField> Fields { get; set; } = new List<InputField>();

    /// <summary>
    /// Client script plugins that change how the whole form behaves (for example a contact
    /// form).
    /// </summary>
    [JsonProperty("plugins")]
    public List<string> Plugins { get; set; } = new List<string>();

    /// <summary>
    /// Further pages of fields, each an input with its own title and fields; their answers are
    /// sent with the rest.
    /// </summary>
    [JsonProperty("tabs")]
    public List<Input> Tabs { get; set; } = new List<Input>();

    /// <summary>
    /// Values for the client script's plugins.
    /// </summary>
    [JsonProperty("metaData")]
    public Dictionary<string, string> MetaData { get; set; } = new Dictionary<string, string>();

    #endregion

    #region Fields

    /// <summary>
    /// Appends a field and returns it, so its settings can be changed.
    /// </summary>
    public InputField AddField(string question, InputFieldTypes type, string variable)
    {
        var field = new InputField(type, variable, question);
        Fields ??= new List<InputField>();
        Fields.Add(field);
        return field;
    }

    public InputField AddField(string question, InputFieldTypes type, string variable, string value)
    {
        var field = AddField(question, type, variable);
        field.Value = value;
        return field;
    }

    public InputField AddField(string question, InputFieldTypes type, string variable, int value)
    {
        return AddField(question, type, variable, value.ToString(CultureInfo.InvariantCulture));
    }

    public InputField AddField(string question, InputFieldTypes type, string variable, double value)
    {
        return AddField(question, type, variable, value.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// A yes or no field valued "1" or "0".
    /// </summary>
    public InputField AddField(string question, InputFieldTypes type, string variable, bool value)
    {
        return AddField(question, type, variable, value ? "1" : "0");
    }

    /// <summary>
    /// A select of the members of an enum, each valued by its number and labelled by its name
    /// ("FirstName" shows as "First Name"). Where several names stand for one number, the first
    /// declared is shown.
    /// </summary>
    public SelectField AddField<TEnum>(string question, string variable, TEnum currentValue) where TEnum : Enum
    {
        var field = new SelectField(variable, question, Convert.ToInt64(currentValue).ToString(CultureInfo.InvariantCulture));
        foreach (var option in EnumOptions<TEnum>())
        {
            field.AddOption(option.Label, option.Value);
        }
        Fields ??= new List<InputField>();
        Fields.Add(field);
        return field;
    }

    /// <summary>
    /// A select of the items, each labelled and valued by the getters, with the current value
    /// chosen.
    /// </summary>
    public SelectField AddField<T>(string question, string variable, string currentValue, IEnumerable<T> items, Func<T, string> labelGetter, Func<T, string> valueGetter)
    {
        var field = SelectField.New(variable, question, currentValue, items, labelGetter, valueGetter);
        Fields ??= new List<InputField>();
        Fields.Add(field);
        return field;
    }

    public SelectField AddField<T>(string question, string variable, int currentValue, IEnumerable<T> items, Func<T, string> labelGetter, Func<T, string> valueGetter)
    {
        return AddField(question, variable, currentValue.ToString(CultureInfo.InvariantCulture), items, labelGetter, valueGetter);
    }

    /// <summary>
    /// Asks the question with the answers No ("0", chosen at first) and Yes ("1"); the action
    /// goes on only when the variable comes back as 1.
    /// </summary>
    public Input AddConfirmation(string question, string variable)
    {
        var field = AddField(question, InputFieldTypes.YesNo, variable, "0");
        field.AddOption("No", "0");
        field.AddOption("Yes", "1");
        return this;
    }

    /// <summary>
    /// Asks "Are you sure?" under the variable.
    /// </summary>
    public Input AddConfirmation(string variable)
    {
        return AddConfirmation("Are you sure?", variable);
    }

    /// <summary>
    /// Sets a value for the client script's plugins and returns this input.
    /// </summary>
    public Input WithMetaData(string key, string value)
    {
        MetaData ??= new Dictionary<string, string>();
        MetaData[key] = value;
        return this;
    }

    /// <summary>
    /// The options of an enum select: one per number, in declaration order.
    /// </summary>
    internal static IEnumerable<InputFieldOption> EnumOptions<TEnum>() where TEnum : Enum
    {
        return EnumOptions(typeof(TEnum));
    }

    internal static IEnumerable<InputFieldOption> EnumOptions(Type enumType)
    {
        var seen = new HashSet<long>();
        foreach (var member in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            var number = Convert.ToInt64(member.GetValue(null));
            if (!seen.Add(number)) continue;
            yield return new InputFieldOption(member.Name.ToLabelFromTitleCase(), number.ToString(CultureInfo.InvariantCulture));
        }
    }

    #endregion
}

/// <summary>
/// An input shown in place, inside a panel of the page, rather than in a window: the fields
/// alone, with the panel's own frame.
/// </summary>
public class PanelInput : Input
{
    public PanelInput()
    {
        Type = Types.Plain;
    }
}
