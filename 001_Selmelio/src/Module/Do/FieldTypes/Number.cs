using Selmelio.Module.Do.Fields;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.FieldTypes;

/// <summary>
/// Custom type for asking for numbers
/// </summary>
public class Number : FormField
{
    /// <summary>
    /// Creates a number input field based on the data vendor
    /// </summary>
    /// <param name="datastoreItem"></param>
    public Number(DatastoreItem datastoreItem) : base(datastoreItem)
    {
    }

    /// <summary>
    /// The numeric step amount
    /// </summary>
    public double Step => Data.Get<double>("step");

    /// <summary>
    /// The minimum number for the user to select
    /// </summary>
    public double Minimum => Data.Get<double>("minimum");

    /// <summary>
    /// The maximum number for the user to select.
    /// </summary>
    public double Maximum => Data.Get<double>("maximum");

    /// <summary>
    /// Adds the field to the input
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public override InputField AddTo(Input input)
    {
        NumberField field = new NumberField()
        {
            Question = this.Question,
            Type = InputFieldTypes.Number,
            IsRequired = this.IsRequired,
            Variable = this.Variable
        };

        // A step of zero or less leaves Step unset.
        if (Step > 0) { field.Step = Step; }
        // A minimum of exactly zero is treated as unset, so zero cannot be stored as an explicit
        // minimum.
        if (Minimum != 0) { field.Minimum = Minimum; }
        // The maximum applies only above the minimum; for example, min 5 and max 5 leave Maximum
        // unset.
        if (Maximum > Minimum) { field.Maximum = Maximum; }

        input.Fields.Add(field);
        return field;
    }
}
