/*
 * Wraps one custom-css datastore item whose data holds a description and four CSS blocks: one for
 * every screen and one each for small, medium and large screens. Model is the payload for creating
 * an entry: GetCreateInput builds the create form and ReceiveInput reads the posted values back.
 * AddTo places editing fields for an existing item on the editor's properties tab. Every field key
 * is the lowercased property name, so the form, the editor and the getters here all use the same
 * keys.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A single css instance.
    /// </summary>
    public class CustomCss : OfItem
    {
        /// <summary>
        /// Datastore identifier; CustomCsss passes it to its base, and AddTo uses it as the owner
        /// of the editor fields.
        /// </summary>
        public const string Spid = "custom-css";
        public CustomCss(DatastoreItem item) : base(item)
        {
        }
        /// <summary>
        /// Each is read from Data by its lowercased name.
        /// </summary>
        public string Common => Data.Get("common");
        public string Small => Data.Get("small");
        public string Medium => Data.Get("medium");
        public string Large => Data.Get("large");

        /// <summary>
        /// Shape of a new entry as posted; each JSON property name matches the form field and data
        /// key of the same name.
        /// </summary>
        public class Model : OfItemData<CustomCss>
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("common")]
            public string Common { get; set; }
            [JsonProperty("small")]
            public string Small { get; set; }
            [JsonProperty("medium")]
            public string Medium { get; set; }
            [JsonProperty("large")]
            public string Large { get; set; }

            public static Input GetCreateInput()
            {
                var input = new Input
                {
                    Title = "Create a new  CSS Entry",
                    Type = Input.Types.POST,
                    NumberOfColumns = 1
                };
                // nameof(...).ToLower() yields keys such as "common", the same keys that
                // ReceiveInput and the item getters use; only the description field is left
                // without NotRequired.
                input.AddField("Description", InputFieldTypes.text, nameof(Name).ToLower());
                input.AddField("Common CSS (optional)", InputFieldTypes.textarea, nameof(Common).ToLower()).NotRequired();
                input.AddField("For Small Screens (optional)", InputFieldTypes.textarea, nameof(Small).ToLower()).NotRequired();
                input.AddField("For Medium Screens (optional)", InputFieldTypes.textarea, nameof(Medium).ToLower()).NotRequired();
                input.AddField("For Large Screens (optional)", InputFieldTypes.textarea, nameof(Large).ToLower()).NotRequired();
                return input;
            }

            /// <summary>
            /// Reads each posted value by its key into a new Model. Nothing is validated here, so
            /// the method always returns true with a null message.
            /// </summary>
            public static bool ReceiveInput(ArgyleFoxRequest req, out Model data, out string errorMessage)
            {
                data = new Model
                {
                    Name = req.P("name"),
                    Common = req.P(nameof(Common).ToLower()),
                    Small = req.P(nameof(Small).ToLower()),
                    Medium = req.P(nameof(Medium).ToLower()),
                    Large = req.P(nameof(Large).ToLower())
                };
                errorMessage = null;
                return true;
            }
        }


        /// <summary>
        /// Registers editor fields for this item, keyed by Spid and Id; the four CSS fields use the
        /// css field type and the same key names the getters read from Data.
        /// </summary>
        public void AddTo(ArgyleFox.Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id, new DatastoreField.Model[]
            {
                new TextField("name", "Description (to help you keep track of it)"),
                new DatastoreField.Model
                {
                    Name = nameof(Common).ToLower(),
                    Label = "Common (All Screens)",
                    FieldType = DatastoreField.Types.css
                },
                new DatastoreField.Model
                {
                    Name = nameof(Small).ToLower(),
                    Label = "Small Screens",
                    FieldType = DatastoreField.Types.css
                },
                new DatastoreField.Model
                {
                    Name = nameof(Medium).ToLower(),
                    Label = "Medium Screens",
                    FieldType = DatastoreField.Types.css
                },
                new DatastoreField.Model
                {
                    Name = nameof(Large).ToLower(),
                    Label = "Large Screens",
                    FieldType = DatastoreField.Types.css
                }
            });
        }
    }
}
