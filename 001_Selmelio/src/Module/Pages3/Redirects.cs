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
		/// Adds a trailing slash before lookup to match how imported URLs are stored.
		/// </summary>
		public bool GetByFrom(string fromPath, out Redirect redirect)
		{
			if(!fromPath.EndsWith("/")){
				fromPath += "/";
			}
			return ByFromUrl.TryGetValue(fromPath, out redirect);
		}

		public void CreateOrUpdate(Redirect.Model model)
		{
			Redirect redirect;
			// Matching uses the From value exactly as given, with no slash added.
			if (ByFromUrl.TryGetValue(model.From, out redirect)) {
				Update(redirect, model);
			} else {
				Create(model);
			}
		}
	}
}
