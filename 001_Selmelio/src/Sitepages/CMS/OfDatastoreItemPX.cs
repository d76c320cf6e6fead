/*
 * Reads and writes one integer per breakpoint under Prefix + "small", "medium" and "large". Small
 * and Medium hand the next larger raw column to OrDefault. ToCss gives one media-query rule per
 * breakpoint for a single CSS property in px.
 */
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Module.Pages3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public class OfDatastoreItemPX
	{
		public OfItem Item      { get; }
		public String Prefix    { get; }
		public OfDatastoreItemPX(OfItem item, String prefix)
		{
			Item   = item;
			Prefix = prefix;
		}
		public Record Data 
		{ 
			get => Item.Data;
		}
		
		/// <summary>
		/// Reads Prefix + key as an integer, for example the prefix "gap_" with the key "small"
		/// reads "gap_small".
		/// </summary>
		public Int32 Get(String key)
		{
			return Data.Get<Int32>(Prefix + key);
		}

		void Update(String key, Int32 value)
		{ 
			Item.DatastoreItem.Update(Prefix + key, value); 
		}

		public virtual Int32 Small
		{
			// The fallback argument is the raw medium column, not the Medium property, so Small
			// never reaches the large column through it.
			get => Get("small").OrDefault(Get("medium"));
			set => Update("small", value);
		}	
		public virtual Int32 Medium
		{
			get => Get("medium").OrDefault(Get("large"));
			set => Update("medium", value);
		}	
		public virtual Int32 Large
		{
			get => Get("large");
			set => Update("large", value);
		}

		/// <summary>
		/// Uses the cascading getters, so each breakpoint is judged on its getter's result rather
		/// than on its own column alone.
		/// </summary>
		public Boolean IsEmpty()
		{
			return Small == 0 && Medium == 0 && Large == 0;
		}
		/// <summary>
		/// Prefixes every key and sends all values in one Update call, so {"small":"4"} is stored
		/// under Prefix + "small".
		/// </summary>
		public void Update(Dictionary<String, String> data)
		{
			Dictionary<String, String> d = new Dictionary<string, string>();
			foreach (String key in data.Keys.ToArray())
			{
				String prefixKey = Prefix + key;
				d[prefixKey] = data[key];
			}

			Item.DatastoreItem.Update(d);
		}

		/// <summary>
		/// Emitted in small, medium, large order, each wrapped in its site media query string.
		/// </summary>
		public StringBuilder ToCss(String selector, String cssProperty)
		{
			StringBuilder css = new StringBuilder();

			css.Append(AddCss(selector, cssProperty, Item.WEBSITE.PagesAPI().MediaQueries.Small.ToMediaQuery()  , Small));
			css.Append(AddCss(selector, cssProperty, Item.WEBSITE.PagesAPI().MediaQueries.Medium.ToMediaQuery(), Medium));
			css.Append(AddCss(selector, cssProperty, Item.WEBSITE.PagesAPI().MediaQueries.LargeUp.ToMediaQuery(), Large));

			return css;
		}

		StringBuilder AddCss(String selector, String cssProperty, String mediaQuery, Int32 value)
		{
			StringBuilder css = new StringBuilder();

			// Zero and negative values give no block, so 20 with ".x" and "margin-top" gives the
			// query followed by "{.x{margin-top:20px;}}", while 0 gives nothing.
			if (value < 1) { return css; }

			css.Append(mediaQuery);
			css.Append("{");
			css.Append(selector);
			css.Append("{");
			css.Append($"{cssProperty}:{value}px;");
			css.Append("}");
			css.Append("}");

			return css;
		}
	}
}
