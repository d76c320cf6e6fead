/*
 * Narrows an action to one item type T and renders its button from that item instead of from the
 * raw row.
 */
using System;
using System.Collections.Generic;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews {
	public abstract class Action<TRequest, T> : Action<TRequest>
		where TRequest : class, iWebsiteRequest
		where T : class, iItem {
		public Action(View<TRequest> view) : base(view) { }

		/// <summary>
		/// The id is the item's integer Id as text, and spid comes from item.GetSpid(); unlike the
		/// row version, no icon or tab value is supplied.
		/// </summary>
		public virtual string ToHtml(string template, T item) {
			return template.ReplacePlaceholders(new Dictionary<string, string>() {
				{ "id", item.Id.ToString() },
				{ "name", item.Name },
				{ "spid", item.GetSpid() },
				{ "isdownload", "false" }
			});
		}

		public override string ToHtml<TT>(string template, ModelViews.Plugins.Tables.iRow<TT> row) {
			// A row whose Item is not a T, or is null, renders as an empty string, so that row
			// shows no button.
			T item = row.Item as T;
			if (item is null) {
				return string.Empty;
			}
			return ToHtml(template, item);
		}
	}
}
