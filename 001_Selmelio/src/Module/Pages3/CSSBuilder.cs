using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Libraries;
using System.Security;

namespace Selmelio.Module.Pages3
{
	public class CSSBuilder
	{

		public List<string> CssResourcePaths { get; set; } = new List<string>();
		public List<string> MixinResourcePaths { get; set; } = new List<string>();

		public List<string> Css { get; set; } = new List<string>();

		public CSSBuilder()
		{
		}

		/// <summary>
		/// Returns false with css set to null when the assembled Sass is empty, for example when no
		/// flag, path or custom string was added. Otherwise it compiles and prefixes any compiler
		/// error message. On success errorMessage holds whatever the compiler set.
		/// </summary>
		public bool Build(iWebsite website, out string css, out string errorMessage)
		{
			var sass = ToSass(website);

			if (sass.IsEmpty())
			{
				errorMessage = "nothing in file";
				css = null;
				return false;
			}

			var sc = new SassCompiler2(website, sass);
			if (!sc.Compile(out css, out errorMessage))
			{
				errorMessage = "error compiling sass because " + errorMessage;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Each block is wrapped in start and end comment markers that name its source, so compiled
		/// output can be matched to a file or custom index. Custom strings are numbered from 0 in
		/// list order.
		/// </summary>
		private string ToSass(iWebsite website)
		{

			var sb = new System.Text.StringBuilder();

			if (IncludeMediaQueries)
				sb.Append("/*Media Queries */")
					.Append(website.PagesAPI().MediaQueries.ToCssVariables())
					.Append(website.PagesAPI().MediaQueries.ToSass())
					.Append("\r\n/* end of Media Queries */\r\n");

			foreach (string sCustomFile in MixinResourcePaths)
			{
				sb.Append($"/*Mixin: {sCustomFile}*/")
					.Append(website.RESOURCES.Text(sCustomFile))
					.Append($"\r\n/* end of Mixin: {sCustomFile} */\r\n");
			}
			foreach (string sCustomFile in CssResourcePaths)
			{
				sb.Append($"/* {sCustomFile}*/")
					.Append(website.RESOURCES.Text(sCustomFile))
					.Append($"\r\n/* end of {sCustomFile} */\r\n");
			}

			var i = 0;
			foreach (string c in Css)
			{
				sb.Append($"/* Custom #{i}*/")
					.Append(c)
					.Append($"\r\n/* end of Custom #{i} */\r\n");
				i++;
			}

			return sb.ToString();
		}

		/// <summary>
		/// Only the two path lists are forwarded; IncludeMediaQueries and the Css strings are not.
		/// </summary>
		public void AddTo(CssStyleOverrideWriter writer)
		{
			foreach (var p in MixinResourcePaths)
				writer.AddMixinResourcePath(p);

			foreach (var p in CssResourcePaths)
				writer.AddCssResourcePath(p);
		}

		public CSSBuilder WithFoundation()
		{
			// Inserted at index 0 so foundation mixins precede any mixin path added earlier; the
			// Contains check means repeated calls add it once.
			if (!MixinResourcePaths.Contains("/functions/modules/pages3/sass/minimum-foundation.scss"))
				MixinResourcePaths.Insert(0, "/functions/modules/pages3/sass/minimum-foundation.scss");
			return this;
		}

		public CSSBuilder WithFontAwesome()
		{
			if (!CssResourcePaths.Contains("/functions/modules/fontawesome/css/font-awesome.css"))
				CssResourcePaths.Add("/functions/modules/fontawesome/css/font-awesome.css");
			return this;
		}

		public bool IncludeMediaQueries { get; set; }
		public CSSBuilder WithMediaQueries()
		{
			IncludeMediaQueries = true;
			return this;
		}

		/// <summary>
		/// Has no duplicate check, unlike WithFoundation and WithFontAwesome, so calling it twice
		/// appends every path twice.
		/// </summary>
		public CSSBuilder ForPlugin()
		{
			MixinResourcePaths.Add("/functions/modules/pages3/sections/css/_tabs.scss");
			CssResourcePaths.AddRange(new[] {
				"/functions/modules/pages3/sections/css/_modal.scss"
				, "/functions/modules/pages3/phoneinput/css/intltelinput.css"
				, "/functions/modules/pages3/factories/help-button-factory.scss"
				, "/functions/modules/pages3/fields/do-input.scss"
				, "/functions/modules/pages3/fields/table-selection/table-selection.scss"
				, "/functions/modules/pages3/toast/toast.scss"
				, "/functions/modules/pages3/panels/panels.scss"
			});
			return this;
		}
		public static class Defaults
		{
			public static CSSBuilder ForPlugins() => new CSSBuilder().ForPlugin();
		}
	}
}
