/*
 * Response that names the tab to switch to, serialized as "tabName".
 */
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Responses
{

    public class SwitchToTab : Response
    {
        public SwitchToTab(string tabName) : base("switchToTab")
        {
            TabName = tabName;
        }

        [JsonProperty("tabName")]
        public string TabName { get; set; }
    }
}
