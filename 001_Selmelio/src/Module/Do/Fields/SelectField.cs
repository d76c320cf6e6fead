using System;
using System.Collections.Generic;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// One choice from a list of options; the value posted is the chosen option's value.
    /// </summary>
    public class SelectField : InputField
    {
        public SelectField()
        {
            Type = InputFieldTypes.Select;
        }

        public SelectField(string variable, string question, string currentValue)
            : base(InputFieldTypes.Select, variable, question, currentValue)
        {
        }

        /// <summary>
        /// A select with one option per item, in the order given, labelled and valued by the
        /// getters.
        /// </summary>
        public static SelectField New<T>(string variable, string question, string currentValue, IEnumerable<T> items, Func<T, string> labelGetter, Func<T, string> valueGetter)
        {
            var field = new SelectField(variable, question, currentValue);
            foreach (var item in items)
            {
                field.AddOption(labelGetter(item), valueGetter(item));
            }
            return field;
        }
    }
}
