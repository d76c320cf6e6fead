using System;
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
	/// <summary>
	/// Redirect collection indexed by source URL.
	/// </summary>
	public class Redirects : OfItems<Redirect, Redirect.Model>
	{
		public Redirects(API api) : base(api.WEBSITE, Redirect.Spid)
		{
			ByFromUrl = Lookups.Create(
				r => r.From
			);
		}

		public OfItemsLookup<string> ByFromUrl { get; }

		public override Redirect CreateInstance(DatastoreItem datastoreItem)
		{
			return new Redirect(datastoreItem);
		}

		/// <summary>
		/// Looks up the path as given, then with a trailing slash added or removed, to match how imported URLs are stored.
		/// </summary>
		public bool GetByFrom(string fromPath, out Redirect redirect)
		{
			if (ByFromUrl.TryGetValue(fromPath, out redirect)) {
				return true;
			}
			if(!fromPath.EndsWith("/")){
				fromPath += "/";
			} else if (fromPath.Length > 1) {
				fromPath = fromPath.Substring(0, fromPath.Length - 1);
			}
			return ByFromUrl.TryGetValue(fromPath, out redirect);
		}

		public void CreateOrUpdate(Redirect.Model model)
		{
			Redirect redirect;
			// Matching accepts the From value with or without a trailing slash.
			if (GetByFrom(model.From, out redirect)) {
				Update(redirect, model);
			} else {
				Create(model);
			}
		}
	}
}
