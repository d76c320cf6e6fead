/*
 * Adds the API server manager button to the CMS slider and, when the API key editor opens, lets
 * the matching key add its tabs; an unknown id adds nothing.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Module.SolriVan;


namespace Selmelio.Module.APIServer
{
	public class Hooks : WebsiteHooks
	{
		private API API => WEBSITE.APIServerAPI();

		public Hooks(iWebsite website)
			: base(website)
		{}

		[HookAttribute("cms-slider")]
		public void OnSlider(Slider slider)
		{
			slider.AdminSettings.Buttons.AddManagementButton(
				"API Server Manager"
				, "APIServerManager"
				, "solrivan-apikeys-label"
				, "key"
			);
		}

		[SolriVan.Editor(APIKey.Spid)]
		public void OnAPIKey(Editor editor)
		{
			API.APIKeys.Get(editor.Id)?.AddTo(editor);
		}

	}
}
