/*
 * Response that names a plugin and carries its string variables, serialized under "vars" rather
 * than the property name Data.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Responses
{
    public class Plugin : Response
    {
        public Plugin(string name, Dictionary<String, String> data) : base("plugin")
        {
            Name = name;
            Data = data;
        }

        [JsonProperty("name")]
        public string Name { get; set; }


        [JsonProperty("vars")]
        public Dictionary<String, String> Data { get; set; }
    }
}
