/*
 * Reads one dataset's styling from a datastore item. AddTo puts its edit fields on an editor's
 * Properties tab under the "ChartJs-datasetsettings" key and this item's id.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.ChartJs.Model;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.ChartJs
{
    public class DataSetSetting : OfItem
    {
        public const string Spid = "ChartJs-datasetsettings";
        public DataSetSetting(DatastoreItem datastoreItem) : base(datastoreItem) { }

        public string? BorderColor => Data.Get("bordercolor");
        /// <summary>
        /// Falls back to 1 through OrDefault, matching the field description shown in the editor.
        /// </summary>
        public int BorderWidth => Data.Get<int>("borderwidth").OrDefault(1);
        public string? BackgroundColor => Data.Get("backgroundcolor");

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id
                , new TextField("name", "Label")
                , new NumberField("borderwidth", "Outline Thickness") { Description = "Default is 1" }
                , new TextField("bordercolor", "Outline Color")
                , new TextField("color", "Line Color")
            );
        }

        /// <summary>
        /// Typed data shape for this item, carrying the stored name field.
        /// </summary>
        public class Model : OfItemData<DataSetSetting>
        {
            [JsonProperty("name")]
            public string? Name { get; set; }
        }

    }
}
