using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
    /// <summary>
    /// One field of an item as the back-office editor gets it: where it belongs (spid, id and
    /// field name), how it is shown, and its value. Field types fill in the parts only they know
    /// (the view of an app field, the options of a code or html editor, and so on).
    /// </summary>
    public class Field : iSerializable
    {
        public Field()
        {
        }

        public Field(DatastoreItemField field)
        {
            Spid = field.Datastore.Spid;
            Id = field.Id;
            FieldName = field.Name;
            Key = field.Key;
            DomId = field.DomId;
            Label = field.Label;
            HelperText = field.HelperText;
            Type = field.Type;
            DomType = field.DomType;
            Value = field.Value;
            ValueLabel = field.ValueLabel;
            OptionsValue = field.OptionsValue;
            Options = field.OptionsGetter().ToArray();
            IsMultiSelect = field.IsMultiSelect;
            IsRequired = field.Field.IsRequired;
            IsDisabled = field.Field.IsDisabled;
            IsCustomData = field.Field.IsCustomData;
            ReloadTabOnChange = field.Field.ReloadTabOnChange;
            Columns = field.Field.Columns;
            HtmlBefore = field.HtmlBefore;
            HtmlAfter = field.HtmlAfter;
            IsInDraftMode = field.IsInDraftMode;
            DraftValue = IsInDraftMode ? field.DraftValue : null;
        }

        [JsonProperty("spid")]
        public string Spid { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("field")]
        public string FieldName { get; set; }

        /// <summary>
        /// "spid:id:field".
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("domId")]
        public string DomId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("helperText")]
        public string HelperText { get; set; }

        /// <summary>
        /// The field type (its FieldType key).
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// The kind of input the editor shows.
        /// </summary>
        [JsonProperty("domType")]
        public string DomType { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// The text shown for the value, where the value is an id or a code.
        /// </summary>
        [JsonProperty("valueLabel")]
        public string ValueLabel { get; set; }

        [JsonProperty("optionsValue")]
        public string OptionsValue { get; set; }

        [JsonProperty("options")]
        public DatastoreItemFieldOption[] Options { get; set; } = new DatastoreItemFieldOption[0];

        [JsonProperty("isMultiSelect")]
        public bool IsMultiSelect { get; set; }

        [JsonProperty("isRequired")]
        public bool IsRequired { get; set; }

        [JsonProperty("isDisabled")]
        public bool IsDisabled { get; set; }

        [JsonProperty("isCustomData")]
        public bool IsCustomData { get; set; }

        [JsonProperty("reloadTabOnChange")]
        public bool ReloadTabOnChange { get; set; }

        [JsonProperty("columns")]
        public int Columns { get; set; }

        [JsonProperty("htmlBefore")]
        public string HtmlBefore { get; set; }

        [JsonProperty("htmlAfter")]
        public string HtmlAfter { get; set; }

        [JsonProperty("isInDraftMode")]
        public bool IsInDraftMode { get; set; }

        [JsonProperty("draftValue", NullValueHandling = NullValueHandling.Ignore)]
        public string DraftValue { get; set; }

        /// <summary>
        /// The plugin view an app field shows.
        /// </summary>
        [JsonProperty("appName", NullValueHandling = NullValueHandling.Ignore)]
        public string AppName { get; set; }

        /// <summary>
        /// The text of a button field.
        /// </summary>
        [JsonProperty("buttonText", NullValueHandling = NullValueHandling.Ignore)]
        public string ButtonText { get; set; }

        /// <summary>
        /// The settings of the code editor of a code field.
        /// </summary>
        [JsonProperty("codeOptions", NullValueHandling = NullValueHandling.Ignore)]
        public object CodeOptions { get; set; }

        /// <summary>
        /// The settings of the html editor of an html field.
        /// </summary>
        [JsonProperty("tinyMceOptions", NullValueHandling = NullValueHandling.Ignore)]
        public object TinyMceOptions { get; set; }
    }
}
