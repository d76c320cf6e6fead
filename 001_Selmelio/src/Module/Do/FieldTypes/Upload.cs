using Selmelio.Module.Do.Fields;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.FieldTypes;

/// <summary>
/// Special input type used to upload a file.
/// </summary>
public class Upload : FormField
{
    /// <summary>
    /// Creates an upload file input type based on the data vendor
    /// </summary>
    /// <param name="datastoreItem"></param>
    public Upload(DatastoreItem datastoreItem) : base(datastoreItem)
    { 
    }

    /// <summary>
    /// The action to perform when the file has been uploaded 
    /// if applicable.
    /// </summary>
    public string Action => Data.Get("action");

    /// <summary>
    /// Whether the form should closed after file upload or not
    /// </summary>
    public bool CloseAfterUpload => Data.Get<bool>("closeafterupload");

    /// <summary>
    /// Whether this field allows for either single or multiple uploads
    /// </summary>
    public bool IsMultiple => Data.Get<bool>("ismultiple");

    /// <summary>
    /// Add this field to the input
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public override InputField AddTo(Input input)
    {
        // When the form closes after upload, the field is built by AddUploadField, and IsMultiple
        // and IsRequired are not applied here.
        if (CloseAfterUpload)
        { return input.AddUploadField(Question, Variable, Action); }

        // Only Question and Variable are copied; IsRequired and IsMultiple are not set on this
        // field.
        UploadField field = new UploadField(Action)
        {
            Question = this.Question,
            Variable = this.Variable
        };

        input.Fields.Add(field);

        return field;
    }
}
