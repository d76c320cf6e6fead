/*
 * Declares a resource pack, disabled by default, that adds the Google Maps Places autocomplete
 * field styles and two scripts, the field and the form plugin. All three files are served from the
 * Pages3 resource path.
 */
namespace Selmelio.Module.Pages3.Resources
{
	using Selmelio.Sitepages.CMS;

	#region Google Maps Places Autocomplete
	[WebResourcePack(DefaultEnabled = false)]
	public class GoogleMapsPlacesAutoComplete : WebResourcePack
	{
		public GoogleMapsPlacesAutoComplete(DatastoreItem d)
		: base(d) { }

		public override string[] Css()
		{
			return [
				$"{Pages3.ResourceController.ResourcePath}/google-maps-places/google-maps-places-autocomplete-field.scss",
			];
		}

		public override string[] Javascript()
		{
			return [
				$"{Pages3.ResourceController.ResourcePath}/google-maps-places/google-maps-places-autocomplete-field.js",
				$"{Pages3.ResourceController.ResourcePath}/google-maps-places/google-maps-places-form-plugin.js",
			];
		}
	}
	#endregion
}
