/*
 * Declares a resource pack, disabled by default, that adds the Video.js stylesheet and script from
 * the v8 plugin folder under the Pages3 resource path.
 */
namespace Selmelio.Module.Pages3.Resources
{
	using Selmelio.Sitepages.CMS;

	[WebResourcePack(DefaultEnabled = false)]
	public class VideoJS : WebResourcePack
	{
		public VideoJS(DatastoreItem d)
		: base(d) { }

		public override string[] Css()
		{
			return [
				$"{Pages3.ResourceController.ResourcePath}/plugins/videojs/v8/videojs.scss",
			];
		}

		public override string[] Javascript()
		{
			return [
				$"{Pages3.ResourceController.ResourcePath}/plugins/videojs/v8/videojs.js",
			];
		}
	}
}
