/*
 * Shared base for code editor fields. Each subclass passes an editor mode, which is stored in a
 * _CodeOptions object and attached to the field's serialized data. On update, the submitted value
 * is Base64-decoded before the text-area update runs, so the client must send the code
 * Base64-encoded.
 */
using System;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    public abstract class Code : TextArea
    {
        public Code(DatastoreItem item, DatastoreField field, string? mode) : base(item, field) 
        {
            this.DomType = "code";
            this.DoType = InputFieldTypes.Code;
            this.CodeOptions = new _CodeOptions(mode);
        }

        /// <summary>
        /// RequestedValue must be Base64 text; the decoded code becomes FinalValue and replaces
        /// whatever FinalValue held before.
        /// </summary>
        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            request.FinalValue = request.RequestedValue.FromBase64();
            return base.Update(request, out errorMessage);
        }

        public _CodeOptions CodeOptions
        {
            get;
        }

        public override void OnSerializable(Serializable data)
        {
            data.CodeOptions = this.CodeOptions;
        }

        /// <summary>
        /// Editor settings serialized under the JSON names shown; line numbers, bracket matching
        /// and autofocus all default to on.
        /// </summary>
        public class _CodeOptions : iSerializable
        {
            [JsonProperty("lineNumbers")]
            public bool LineNumbers { get; set; } = true;

            [JsonProperty("matchBrackets")]
            public bool MatchBrackets { get; set; } = true;

            [JsonProperty("inputStyle")]
            public string InputStyle { get; set; } = "textarea";

            [JsonProperty("autofocus")]
            public bool AutoFocus { get; set; } = true;
            public _CodeOptions(string? mode)
            {
                this.Mode = mode;
            }

            /// <summary>
            /// With Ignore, a null mode, such as the one Mixed passes, leaves the mode key out of
            /// the JSON instead of writing null.
            /// </summary>
            [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
            public string? Mode { get; }
        }


    }

}
