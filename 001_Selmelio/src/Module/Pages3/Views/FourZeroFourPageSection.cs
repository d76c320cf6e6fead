/*
 * Registers the global 404 page section, which is installed automatically at "/404/". Its editor
 * gets a Search tab holding an Enabled/Disabled "searchbar" toggle, and its container template
 * embeds the search bar markup.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3.Views
{
    [PageSection("pages3", "404 Page Not Found" , true, "The global 404 page" , 
		 AutoInstallToSlug = "/404/"  , UpgradeFromLegacyName = "four-zero-four" )]
    public class FourZeroFourPageSection : PageSection
    {
		public FourZeroFourPageSection(Sitepages.CMS.DatastoreItem item) : base(item)
		{
		}

		public override void AddTo(ArgyleFox.Editor editor)
        {
			editor.Tabs.GetOrCreate("Search").AddFields(Spid, Id, new   ArgyleFox.DatastoreField.Model()
			{
				Name = "searchbar",
				Label = "Search Bar",
				FieldType = ArgyleFox.DatastoreField.Types.toggle,
				Options = "Enabled,Disabled"
			});
		}

		/// <summary>
		/// Both templates are read through WEBSITE.RESOURCES each time this runs, and the search
		/// bar HTML goes where the 404 template has its searchbar placeholder.
		/// </summary>
		public override string GetContainerTemplate() => 
			WEBSITE.RESOURCES.Text("/functions/modules/pages3/sections/four-zero-four/container.html")
			                        .ReplacePlaceholder("searchbar", WEBSITE.RESOURCES.Text("/functions/modules/search/sections/search-bar/container.html"));
	}
}
