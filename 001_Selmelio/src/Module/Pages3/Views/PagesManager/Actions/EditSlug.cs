/*
 * Reuses the PageManager slug-editing action for the pages manager, changing only that it is not
 * shown as a button.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.PageManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3.Views.PagesManager.Actions
{
    public class EditSlug : Pages3.Views.PageManager.Actions.EditSlug
    {
        public EditSlug(PluginView view) : base(view) 
		{
			IsButton = false;
		}
    }
}
