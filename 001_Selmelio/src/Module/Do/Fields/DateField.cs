using System;
using System.Globalization;
using Selmelio.Core;

namespace Selmelio.Module.Do.Fields
{
    /// <summary>
    /// A date, posted as yyyy-MM-dd. A date that is never (DateTimeExtensions.Never) shows as an
    /// empty field.
    /// </summary>
    public class DateField : InputField
    {
        public const string Format = "yyyy-MM-dd";

        public DateField()
        {
            Type = InputFieldTypes.Date;
        }

        public DateField(string variable, string question)
            : base(InputFieldTypes.Date, variable, question)
        {
        }

        public DateField(string variable, string question, DateTime currentValue)
            : base(InputFieldTypes.Date, variable, question, ToValue(currentValue))
        {
        }

        private static string ToValue(DateTime value)
        {
            return value.IsNever() ? string.Empty : value.ToString(Format, CultureInfo.InvariantCulture);
        }
    }
}
