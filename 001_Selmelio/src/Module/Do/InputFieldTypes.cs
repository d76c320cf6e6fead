namespace Selmelio.Module.Do;

/// <summary>
/// The kind of control an InputField is shown as. The value is stored (a form field keeps it as
/// an integer under "fieldtype") and sent to the client script, so the numbers must not change.
/// Several names stand for one kind: the first name of each kind is its own, the names after
/// the list are other spellings of the same kinds, from older code.
/// </summary>
public enum InputFieldTypes
{
    /// <summary>
    /// One line of text. Also the kind of a field that names none.
    /// </summary>
    Text = 0,

    /// <summary>
    /// Several lines of text.
    /// </summary>
    TextArea = 1,

    /// <summary>
    /// A number; NumberField adds a step, a minimum and a maximum.
    /// </summary>
    Number = 2,

    /// <summary>
    /// A whole number.
    /// </summary>
    Integer = 3,

    /// <summary>
    /// A decimal number of at least 1.
    /// </summary>
    FloatMin1 = 4,

    /// <summary>
    /// Text typed without being shown.
    /// </summary>
    Password = 5,

    /// <summary>
    /// A telephone number.
    /// </summary>
    Phone = 6,

    /// <summary>
    /// One choice from the field's options.
    /// </summary>
    Select = 7,

    /// <summary>
    /// Any number of choices from the field's options; the value is the chosen values joined by
    /// commas.
    /// </summary>
    Checkboxes = 8,

    /// <summary>
    /// Yes or no; the value is "1" or "0".
    /// </summary>
    YesNo = 9,

    /// <summary>
    /// A date.
    /// </summary>
    Date = 10,

    /// <summary>
    /// A date and a time.
    /// </summary>
    DateTime = 11,

    /// <summary>
    /// A time of day in steps of 15 minutes.
    /// </summary>
    SelectTimeInterval = 12,

    /// <summary>
    /// A time of day in steps of 30 minutes.
    /// </summary>
    SelectTimeInterval30Minutes = 13,

    /// <summary>
    /// A time of day in steps of an hour.
    /// </summary>
    SelectTimeInterval60Minutes = 14,

    /// <summary>
    /// A country, valued by its code.
    /// </summary>
    Country = 15,

    /// <summary>
    /// A province or state, valued by its code.
    /// </summary>
    Province = 16,

    /// <summary>
    /// A file sent ahead of the form; the value is the claim code of the upload.
    /// </summary>
    Upload = 17,

    /// <summary>
    /// HTML written in the TinyMCE editor.
    /// </summary>
    TinyMCE = 18,

    /// <summary>
    /// Source code.
    /// </summary>
    Code = 19,

    /// <summary>
    /// A list of texts; the value is a JSON array.
    /// </summary>
    TextArray = 20,

    /// <summary>
    /// A control the client script knows by the field's CustomType name.
    /// </summary>
    CustomType = 21,

    // Other names of the kinds above.
    None = Text,
    UnKnown = Text,
    ShortText = Text,
    TextboxSingleLine = Text,
    TextBox = Text,
    Line = Text,
    Single = Text,
    TEXT = Text,
    text = Text,
    TextboxMultipleLines = TextArea,
    textarea = TextArea,
    NumberBox = Number,
    StringIncrementDecrement = Number,
    PasswordResetView = Password,
    PhoneNumber = Phone,
    SingleSelection = Select,
    DropDownList = Select,
    DropDown = Select,
    Dropdown = Select,
    StringDropDown = Select,
    Selector = Select,
    PickFromExisting = Select,
    Choice = Select,
    Options = Select,
    List = Select,
    LIST = Select,
    LIST_CHECKBOX = Checkboxes,
    Boolean = YesNo,
    Toggle = YesNo,
    Calendar = Date,
    FileUploader = Upload,
    TinyMce = TinyMCE,
    Html = TinyMCE,
}
