using System;
using System.Globalization;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A select of the members of an enum, each valued by its number; the posted number casts
    /// back to the enum.
    /// </summary>
    public class EnumField<TEnum> : SelectField where TEnum : Enum
    {
        public EnumField()
        {
            AddOptions();
        }

        public EnumField(string variable, string question) : base(variable, question, string.Empty)
        {
            AddOptions();
        }

        public EnumField(string variable, string question, TEnum currentValue)
            : base(variable, question, Convert.ToInt64(currentValue).ToString(CultureInfo.InvariantCulture))
        {
            AddOptions();
        }

        public EnumField(string variable, string question, int currentValue)
            : base(variable, question, currentValue.ToString(CultureInfo.InvariantCulture))
        {
            AddOptions();
        }

        private void AddOptions()
        {
            foreach (var option in Input.EnumOptions<TEnum>())
            {
                AddOption(option.Label, option.Value);
            }
        }
    }
}
