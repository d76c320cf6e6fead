/*
 * Describes a filter for one column: its kind, an optional default value and a delegate that reads
 * the filtered value from a row. The enum is kept out of JSON and written instead as its name
 * under the key "Type". CustomColumnFilter adds a free-form CustomType for filters outside the
 * built-in kinds.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ColumnFilter<T> : iSerializable where T : class
    {
        public ColumnFilter()
        {
        }

        public ColumnFilter(FilterTypes type, Func<T, string> valueGetter)
        {
            Type = type;
            ValueGetter = valueGetter;
        }

        public ColumnFilter(FilterTypes type, Func<T, string> valueGetter, string defaultValue) : this(type, valueGetter)
        {
            DefaultValue = defaultValue;
        }

        public string DefaultValue { get; set; }

        [JsonIgnore]
        public FilterTypes Type { get; set; }

        /// <summary>
        /// Turns Type into its name through ToName each time the filter is serialized.
        /// </summary>
        [JsonProperty("Type")]
        public string _Type
        {
            get { return Type.ToName(); }
        }

        [JsonIgnore]
        public Func<T, string> ValueGetter { get; set; }
    }

    public class CustomColumnFilter<T> : ColumnFilter<T> where T : class
    {
        /// <summary>
        /// Uses the parameterless base constructor, so DefaultValue stays null.
        /// </summary>
        public CustomColumnFilter(string customType, Func<T, string> valueGetter)
        {
            Type = FilterTypes.Custom;
            CustomType = customType;
            ValueGetter = valueGetter;
        }

        public string CustomType { get; }
    }
}
