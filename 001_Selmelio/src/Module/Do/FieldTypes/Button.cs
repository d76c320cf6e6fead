using Selmelio.Module.Do.Fields;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.FieldTypes;

/// <summary>
/// Special input type that currently does not provide any input. 
/// It simply dispatches the click event operation.
/// </summary>
public class Button : FormField
{
    /// <summary>
    /// Creates a button input based on the data vendor.
    /// </summary>
    /// <param name="datastoreItem"></param>
    public Button(DatastoreItem datastoreItem) : base(datastoreItem)
    { 
    }

    /// <summary>
    /// The action on the button to use when it is clicked
    /// </summary>
    public string Action => Data.Get("action");

    /// <summary>
    /// Adds the input field to the forms input
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public override InputField AddTo(Input input)
    {
        // ButtonField's constructor tags the field with the custom type "button", and the action
        // goes into the constructor.
        ButtonField field = new ButtonField(this.Action)
        {
            Question = this.Question,
            IsRequired = this.IsRequired,
            Variable = this.Variable
        };
         
        input.Fields.Add(field);
        return field;
    }
}
