/*
 * Holds the site's responsive breakpoints as six MediaQuery objects that all read and write one
 * shared datastore item. It turns them into Sass variables, CSS custom properties and editor
 * fields. Each MediaQuery stores values through Update, which writes the value and then
 * invalidates the cached style overrides so the next render uses it.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System.Text;

namespace Selmelio.Module.Pages3
{
	public class MediaQueriesSettings : OfItem
	{
		public const string Spid = "pages3-mediaqueries";

		public MediaQueriesSettings(DatastoreItem datastoreItem) : base(datastoreItem)
		{
			// Defaults are only fallbacks, and a stored min or max for a type replaces them.
			// Because LargeUp shares Large's type, a stored Large maximum also replaces LargeUp's
			// 99999 default.
			ExtraSmall = new MediaQuery(this, BreakPointTypes.ExtraSmall, 0, 319);
			Small = new MediaQuery(this, BreakPointTypes.Small, 0, 639);
			Medium = new MediaQuery(this, BreakPointTypes.Medium, 640, 1180);
			Large = new MediaQuery(this, BreakPointTypes.Large, 1181, 1799);
			LargeUp = new MediaQuery(this, BreakPointTypes.Large, 1181, 99999);
			UltraWide = new MediaQuery(this, BreakPointTypes.UltraWide, 1800, 99999);
		}

		public MediaQuery ExtraSmall { get; }
		public MediaQuery Small { get; }

		public MediaQuery Medium { get; }
		public MediaQuery Large { get; }

		public MediaQuery LargeUp { get; }
		public MediaQuery UltraWide { get; }

		/// <summary>
		/// Order here sets the order of CSS variables and editor fields. LargeUp is not listed: it
		/// reads Large's stored keys, so it has no variables or fields of its own.
		/// </summary>
		public MediaQuery[] All() => new[] {
			ExtraSmall,
			Small,
			Medium,
			Large,
			UltraWide
		};

		public string ToSass() => new StringBuilder()
			.Append($"$xsmall-breakpoint: {ExtraSmall.Maximum}px;")
			.Append($"$small-breakpoint: {Small.Maximum}px;")
			.Append($"$medium-breakpoint: {Medium.Maximum - 1}px;")
			.Append("$medium-small-breakpoint: 766px;")
			.Append("$medium-ipad-breakpoint: 1023px;")
			.Append($"$medium-large-breakpoint: {Medium.Maximum - 1}px;")
			.Append($"$large-breakpoint: {Large.Maximum}px;")
			.Append($"$xlarge-breakpoint: {UltraWide.Maximum}px;")
			.ToString();

		public string ToCssVariables()
		{
			var sb = new StringBuilder().Append(":root{");

			foreach (var mq in All())
			{
				sb.Append(mq.ToCssVariables());
			}

			return sb.Append("}")
				.ToString();
		}

		public void AddTo(Editor editor)
		{
			var tab = editor.Tabs.GetOrCreate("Media Queries");
			foreach (var mq in All())
			{
				mq.AddTo(tab);
			}
		}

		internal void Update(string key, int value)
		{
			Data.Update(key, value);
			WEBSITE.PagesAPI().StyleOverrides.Invalidate();
		}
	}
}
