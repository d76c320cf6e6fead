/*
 * Row action on the history table that writes a logged value back onto a datastore item. OnRequest
 * finds the item from the request's app spid and app id, then the log entry from the request id.
 * It then applies the log's field and value through UpdateFrom, and stops with an error message at
 * the first lookup or check that fails.
 */
using System;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Core;
using Selmelio.Module.Logs;

namespace Selmelio.Module.SolriVan.Views.DatastoreItemView.Actions
{
	public class Revert : PluginViewAction {
		public const string ACTION = "Revert";
		public Revert(PluginView view) : base(view) {
			// Icon is assigned twice, and the later value, thumbs-o-up, is the one that stays in
			// effect.
			Icon= "recycle"; ContainsInput= false; IsButton= false; Icon= "thumbs-o-up";
		}
		public override string Name { get { return ACTION; } }
		public override string Label { get { return "Set Now"; } }
		public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;
		bool OnRequest(InstanceRequest<ArgyleFoxRequest> req) {
			if(!DatastoreItems.Get(WEBSITE, req.AppSpid, req.AppId, out DatastoreItem item))
				{ req.SetErrorMessage("Datastore Item not found."); return false; }
			if(!WEBSITE.LogsAPI().Logs.Get(req.Request.Id, out Log log))
				{ req.SetErrorMessage("History item not found."); return false; }
			// Both field and value must be non-empty, because UpdateFrom needs a property name and
			// a value to write.
			if(log.Field.IsEmpty()) { req.SetErrorMessage("Could not get property from history item."); return false; }
			if(log.Value.IsEmpty()) { req.SetErrorMessage("History item's value is empty."); return false; }
			// The asynchronous update is waited on synchronously, so the request does not return
			// until the item has been written.
			var result = item.UpdateFrom(req.Request, log.Field, log.Value).GetAwaiter().GetResult();
			// When result tests false, its own ErrorMessage is passed to the user instead of a
			// fixed text.
			if(!result) { req.SetErrorMessage(result.ErrorMessage); return false; }
			req.AddToastResponse("This property has been set to the selected value.");
			return true;
		}
		/// <summary>
		/// Returns an empty cell for rows that are not Log entries or lack a field or value, so
		/// Revert is only offered on rows OnRequest could apply.
		/// </summary>
		public override string ToHtml<T>(string column, Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.iRow<T> row) {
			var log= row.Item as Log; if(log == null) return string.Empty;
			if(log.Field.IsEmpty() || log.Value.IsEmpty()) return string.Empty;
			return base.ToHtml(column, row);
		}
	}
}
