/*
 * Gives an action an HTML rendering for a table row, filling an action-button template with the
 * action's icon and the row's id, name, spid and tab name.
 */
using System;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class Action<TRequest> : ActionBase<TRequest>
		where TRequest : class, iWebsiteRequest {
		public Action(View<TRequest> view) : base(view) { }

		/// <summary>
		/// The download flag is always the string "false" here; the other values come straight from
		/// the row.
		/// </summary>
		public virtual string ToHtml<T>(string template, ModelViews.Plugins.Tables.iRow<T> row) where T : class {
			return template.ReplacePlaceholders(new Dictionary<string, string>() {
				{ "icon", Icon },
				{ "id", row.Id },
				{ "name", row.Name },
				{ "spid", row.Spid },
				{ "tab", row.TabName },
				{ "isdownload", "false" }
			});
		}
	}
}
