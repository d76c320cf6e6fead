namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A yes or no switch; the value is "1" when on and "0" when off. A toggle is never required,
    /// since off is an answer too.
    /// </summary>
    public class ToggleField : InputField
    {
        public ToggleField()
        {
            Type = InputFieldTypes.YesNo;
            IsRequired = false;
        }

        public ToggleField(string variable, string question) : this(variable, question, false)
        {
        }

        public ToggleField(string variable, string question, bool currentValue)
            : base(InputFieldTypes.YesNo, variable, question, currentValue ? "1" : "0")
        {
            IsRequired = false;
        }

        /// <summary>
        /// No value counts as off.
        /// </summary>
        public ToggleField(string variable, string question, bool? currentValue) : this(variable, question, currentValue ?? false)
        {
        }
    }
}
