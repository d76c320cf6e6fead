/*
 * Builds the large, medium and small style sets for one item, each with its own column prefix and
 * its site media query. Medium falls back to Large and Small to Medium. CSS and editor output are
 * gathered in large, medium, small order.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public class OfDatastoreItemCssMediaQueries
	{
		public OfItem        Item      { get; }
		public String        Prefix    { get; }
		public OfDatastoreItemCss Large     { get; }
		public OfDatastoreItemCss Medium    { get; }
		public OfDatastoreItemCss Small     { get; }
		public ReadOnlyCollection<OfDatastoreItemCss> All { get; }

		public OfDatastoreItemCssMediaQueries(OfItem item, String prefix, String containerSelector, String textSelector)
		{
			Item   = item;
			Prefix = prefix;

			// The prefix + "large_" form keeps each breakpoint's columns apart in the item's data,
			// for example "hero_small_fontsize".
			Large  = new OfDatastoreItemCss(Item, new OfDatastoreItemCss.Properties(prefix + "large_", containerSelector, textSelector) { MediaQuery = Item.WEBSITE.PagesAPI().MediaQueries.LargeUp });
			Medium = new OfDatastoreItemCss(Item, new OfDatastoreItemCss.Properties(prefix + "medium_", containerSelector, textSelector) { MediaQuery = Item.WEBSITE.PagesAPI().MediaQueries.Medium, Fallback = Large });
			Small  = new OfDatastoreItemCss(Item, new OfDatastoreItemCss.Properties(prefix + "small_", containerSelector, textSelector) { MediaQuery = Item.WEBSITE.PagesAPI().MediaQueries.Small, Fallback = Medium });

			All = new ReadOnlyCollection<OfDatastoreItemCss>(new List<OfDatastoreItemCss>() { Large, Medium, Small });
		}

		public StringBuilder ToCss()
		{
			StringBuilder result = new StringBuilder();

			// Later blocks win where their media queries overlap and selectors match equally, so
			// this order lets medium and small settings override large ones.
			result.Append(Large.ToCss());
			result.Append(Medium.ToCss());
			result.Append(Small.ToCss());

			return result;
		}

		public void AddTo(Editor editor)
		{
			// Each breakpoint's fields go into that breakpoint's own editor tab.
			Large.AddTo(editor.Tabs.LargeScreens);
			Medium.AddTo(editor.Tabs.MediumScreens);
			Small.AddTo(editor.Tabs.SmallScreens);
		}

		public StringBuilder ToEditorCss()
		{
			StringBuilder result = new StringBuilder();

			result.Append(Large.ToEditorCss());
			result.Append(Medium.ToEditorCss());
			result.Append(Small.ToEditorCss());

			return result;
		}
	}
}
