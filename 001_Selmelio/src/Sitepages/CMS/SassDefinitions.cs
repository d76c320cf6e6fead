/*
 * Holds a Sass build definition read from JSON (name, module and included files) and resolves each
 * include against the module's folder.
 */
namespace Selmelio.Sitepages.CMS
{
    using Selmelio.Core;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;

    public class SassDefinitions
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("module")]
        public string Module { get; set; }

        [JsonProperty("includes")]
        public List<string> Includes { get; set; }

        public IEnumerable<string> Files
        {
            get
            {
                // Includes must be set before Files is read. With BasePath "/m" and include
                // "a.scss", the result is "/m/a.scss".
                return Includes.Select(text => BasePath + "/" + text);
            }
        }

        public string BasePath { get; set; }

        public static SassDefinitions CreateFrom(string data)
        {
            // Empty input gives null rather than an object.
            if (data.IsEmpty())
            {
                return null;
            }
            var results = JsonConvert.DeserializeObject<SassDefinitions>(data);
            results.BasePath = Config.ModuleFolder(results.Module);
            return results;
        }
    }
}
