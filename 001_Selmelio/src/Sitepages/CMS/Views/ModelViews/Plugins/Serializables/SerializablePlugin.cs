/*
 * Renders a tab plugin whose content is a JSON object placed inside an HTML template. The
 * constructor only stores delegates, and every ToHtml call invokes them, so the data, container
 * markup and resource lists are read again on each render. GetSerializable takes the object from
 * Data and replaces its Actions with the view's button actions, keyed by name. Json.NET then
 * serializes it into the "data" placeholder. Script and stylesheet paths become attributes for the
 * "attributes" placeholder.
 */
using Selmelio.Module.Pages3;
using Selmelio.Module.Pages3.Content;
using Newtonsoft.Json;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Serializables
{
    public class SerializablePlugin<TRequest> : Html.iHtml<TRequest> where TRequest : class, iWebsiteRequest
    {
        public Tab<TRequest> Tab { get; }
        public iWebsite WEBSITE => Tab.WEBSITE;

        public SerializablePlugin(Tab<TRequest> tab, Func<Serializable> data, Func<string> htmlContainer, Func<string[]> javascriptResources, Func<string[]> cssResources)
        {
            Tab = tab;
            Data = data;
            HtmlContainer = htmlContainer;
            JavascriptResources = javascriptResources;
            CssResources = cssResources;
        }

        public Func<Serializable> Data { get; }
        public Func<string> HtmlContainer { get; }
        public Func<string[]> JavascriptResources { get; }
        public Func<string[]> CssResources { get; }

        private Serializable GetSerializable()
        {
            var s = Data.Invoke();
            // Any Actions the Data delegate already set are overwritten here.
            s.Actions = GetButtons();

            return s;
        }

        private Dictionary<string, Selmelio.Module.Pages3.Content.Button> GetButtons()
        {
            var buttons = new Dictionary<string, Selmelio.Module.Pages3.Content.Button>();
            var view = Tab.View;

            // Only actions with IsButton set are included; assigning through the indexer means a
            // later action with the same Name replaces an earlier one instead of throwing.
            var actions = view.Actions.Where(i => i.IsButton).ToArray();
            foreach (var action in actions)
            {
                // Each button is built against the tab's current instance at render time.
                buttons[action.Name] = action.ToButton(Tab.Instance);
            }
            return buttons;
        }

        public string ToHtml(TRequest req)
        {
            return WEBSITE.RESOURCES.Text("/functions/modules/solrivan/templates/app-plugin-container-serializable.html")
                      .ReplacePlaceholder("attributes", GetHtmlAttributes())
                      .ReplacePlaceholder("icon", Tab.Icon)
                      .ReplacePlaceholder("label", Tab.Label)
                      .ReplacePlaceholder("html", HtmlContainer.Invoke())
                      .ReplacePlaceholder("data", JsonConvert.SerializeObject(GetSerializable()));
        }

        private string GetHtmlAttributes()
        {
            var html = new StringBuilder();

            // Each path is converted to a resource path before the lists become the javascripts
            // and css attributes, which are appended in that order.
            html.Append(JavascriptResources.Invoke().Select(i => i.ToJavascriptResourcePath()).ToJavascriptsAttribute())
                .Append(CssResources.Invoke().Select(i => i.ToCssResourcePath()).ToCssAttribute());

            return html.ToString();
        }

        public void Invalidate()
        {

        }
    }
}
