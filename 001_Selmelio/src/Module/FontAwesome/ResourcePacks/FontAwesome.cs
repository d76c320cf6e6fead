using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.FontAwesome.ResourcePacks;
public class FontAwesome : WebResourcePack {
	public FontAwesome(DatastoreItem d) : base(d) { }
	/// <summary>
	/// Javascript files that should be included via requirements
	/// on both the website and Argyle Fox.
	/// </summary>
	public override string[] Javascript() => [];
	/// <summary>
	/// Stylesheets that should be included via requirements on
	/// both the website and Argyle Fox.
	/// </summary>
	public override string[] Css() => [
		"/functions/modules/fontawesome/css/font-awesome.css"
	];
	/// <summary>
	/// Mixins that should be included into Sass compiling.
	/// </summary>
	public override string[] SassMixins() => [];
}
