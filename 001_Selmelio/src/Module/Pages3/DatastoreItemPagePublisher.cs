/*
 * Publishes a datastore item as a CMS page. Publish validates the item, then either reuses the
 * page whose id is stored in the item's page-id field or creates one at a slug built from the
 * datastore's parent slug plus the item name. An existing page that fails validation is detached
 * from the item first, and a new page is used instead. The chosen page then has its name, active
 * flag, link and slug synced. Its id is written back into the item, and a page section is ensured
 * for each configured library section.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3
{
	public class DatastoreItemPagePublisher
	{ 
		/// <summary>
		/// Builds a one-off publisher for a single call; errorMessage is null when this returns
		/// true.
		/// </summary>
		public static bool Publish(API api, DatastoreItem datastoreItem, out string errorMessage)
		{
			var pagePublisher = new DatastoreItemPagePublisher(api, datastoreItem);

			return pagePublisher.Publish(out errorMessage);
		}

		private API API { get; }

		public DatastoreItemPagePublisher(API api, DatastoreItem datastoreItem)
		{
			API = api;
			DatastoreItem = datastoreItem;
			// Settings are read once here, so this instance keeps using the datastore settings as
			// they were at construction.
			Settings = DatastoreItem.Datastore.PageSettings();
		}

		private DatastoreItem DatastoreItem { get; }

		private DatastorePageSettings Settings { get; }

		public bool Publish(out string errorMessage)
		{
			if (Invalid(out errorMessage))
			{
				return false;
			}

			if (!GetOrCreatePage(out var page, out errorMessage))
			{
				return false;
			}

			// The page is synced before its id is written into the item, and the layout step runs
			// last on whichever page was finally chosen.
			UpdatePageIfNecessary(page);
			AttachToDatastoreItem(page);
			EnsureLayout(page);

			return true;
		}


		private bool Invalid(out string errorMessage)
		{
			if (!DatastoreItem.IsEnabled)
			{
				errorMessage = "Item is disabled.";
				return true;
			}

			if (DatastoreItem.Name.IsEmpty())
			{
				errorMessage = "Name is empty.";
				return true;
			}

			if (PageIdKey.IsEmpty())
			{
				errorMessage = "Page Id key is empty.";
				return true;
			}

			errorMessage = null;
			return false;
		}

		private int PageId
		{
			// Reads and writes the item's data field named by PageIdKey; GetExistingPage treats 0
			// as "no page linked".
			get => DatastoreItem.Data.Get<int>(PageIdKey);
			set => DatastoreItem.Update(PageIdKey, value);
		}

		private string PageIdKey => DatastoreItem.Datastore.PageIDField;

		private bool GetOrCreatePage(out Page page, out string errorMessage)
		{
			if (GetExistingPage(out page, out errorMessage))
			{
				return true;
			}

			// Any failure from GetExistingPage falls through to creation, including a page that
			// was just detached; its error message is replaced by CreatePage's.
			return CreatePage(out page, out errorMessage);
		}

		private bool GetExistingPage(out Page page, out string errorMessage)
		{
			if (PageId == 0)
			{
				page = null;
				errorMessage = "Page Id is not set.";
				return false;
			}

			// If the stored id no longer resolves to a page, it is cleared on the item so later
			// publishes skip this lookup.
			if (!API.Pages.Get(PageId, DatastoreItem.Datastore.Spid, DatastoreItem.Id, out page))
			{
				PageId = 0;
				errorMessage = "Existing page not found.";
				return false;
			}

			if (ValidatePage(page, out errorMessage))
			{
				return true;
			}

			// Detaching clears the item's page id, removes the page's link to this item and
			// removes this item's sections before a fresh page is created.
			DetachExistingPage(page);
			return false;
		}

		private bool CreatePage(out Page page, out string errorMessage)
		{
			if (!GetSlug(out var slug, out errorMessage))
			{
				page = null;
				return false;
			}

			// GetOrCreate may hand back a page that already exists at that slug, which is then
			// synced like any other.
			page = API.Pages.GetOrCreate(new Slug(slug), DatastoreItem.Datastore.Spid, DatastoreItem.Id);

			return true;
		}

		private bool ValidatePage(Page page, out string errorMessage)
		{
			// Any page id below 2 is refused, even when the page is linked to this item.
			if (page.Id < 2)
			{
				errorMessage = "Page Id is less than 2.";
				return false;
			}

			// A page already linked to this exact item is accepted without checking its slug.
			if (page.LinkedItems.Contains(DatastoreItem.Datastore.Spid, DatastoreItem.Id))
			{
				errorMessage = null;
				return true;
			}

			// The exact-match case returned above, so any remaining link under this datastore's
			// spid belongs to a different item.
			if (page.LinkedItems.Get(DatastoreItem.Datastore.Spid, out var linkedItems))
			{
				errorMessage = "Page is attached to another item of the same type.";
				return false;
			}

			// An unlinked page sitting at the parent slug is refused; if the parent slug can't be
			// resolved, this check is skipped and the page is accepted.
			if (GetParentSlug(out var parentSlug, out _))
			{
				if (page.Slug == parentSlug)
				{
					errorMessage = "Item is linked to the parent page.";
					return false;
				}
			}

			errorMessage = null;
			return true;
		}

		/// <summary>
		/// Null means not yet computed; failures are not cached, so they are retried on the next
		/// call.
		/// </summary>
		private string _Slug = null;

		public bool GetSlug(out string slug, out string errorMessage)
		{
			if (_Slug != null)
			{
				slug = _Slug;
				errorMessage = null;
				return true;
			}

			if (GetIdealSlug(out slug, out errorMessage))
			{
				_Slug = slug;
				return true;
			}

			return false;
		}

		private bool GetIdealSlug(out string slug, out string errorMessage)
		{
			if (!GetParentSlug(out var parentSlug, out errorMessage))
			{
				slug = null;
				return false;
			}

			// No separator is inserted: parent "/products/" plus a ToSlug result of "blue-chair"
			// gives "/products/blue-chair/".
			slug = parentSlug + DatastoreItem.Name.ToSlug() + "/";
			return true;
		}

		private string _ParentSlug = null;

		private bool GetParentSlug(out string parentSlug, out string errorMessage)
		{
			if (_ParentSlug != null)
			{
				parentSlug = _ParentSlug;
				errorMessage = null;
				return true;
			}

			// A one-character setting such as "/" fails the length check below; only a successful
			// result is cached.
			if (Settings.Slug.IsEmpty())
			{
				parentSlug = null;
				errorMessage = "Datastore Settings Parent Slug Is Empty.";
				return false;
			}

			if (Settings.Slug.Length < 2)
			{
				parentSlug = null;
				errorMessage = "Datastore Settings Parent Slug Is Too Short.";
				return false;
			}

			parentSlug = Settings.Slug;
			_ParentSlug = parentSlug;
			errorMessage = null;
			return true;
		}

		/// <summary>
		/// Off by default, so every Debug call below does nothing unless this is set to true.
		/// </summary>
		private bool IsDebugEnabled = false;

		private void Debug(string text)
		{
			if (!IsDebugEnabled)
			{
				return;
			}

			ConsoleLogger.Important(API.WEBSITE, GetType(), text);
		}

		private void UpdatePageIfNecessary(Page page)
		{ 
			// Collects only the changed fields, keyed by their storage names, and writes them in a
			// single Update at the end; nothing is written when it stays empty.
			var u = new Dictionary<string, string>();

			Debug("page.Name=" + page.Name + ", DatastoreItem.Name=" + DatastoreItem.Name);

			if (page.Name != DatastoreItem.Name)
			{
				u["name"] = DatastoreItem.Name;
			}

			Debug($"page.IsEnabled={page.IsEnabled}, DatastoreItem.IsEnabled={DatastoreItem.IsEnabled}");

			if (page.IsEnabled != DatastoreItem.IsEnabled)
			{
				u["active"] =  DatastoreItem.IsEnabled.ToInteger().ToString();
			}

			// The link to this item is ensured on every publish and is not part of the batched
			// update.
			page.LinkedItems.GetOrCreate(DatastoreItem.Datastore.Spid, DatastoreItem.Id, false, out var _);

			if (GetParentSlug(out var parentSlug, out _))
			{
				// The slug is rewritten only when the page is outside the parent slug; a page
				// already under it keeps its slug even after the item is renamed.
				if (!page.Slug.StartsWith(parentSlug))
				{
					var parent = API.Pages.GetOrCreate(parentSlug);

					if (GetSlug(out var slug, out _))
					{
						u["slug"] = slug;
						u["cleanurl"] = slug.StripStarting(parentSlug).StripTrailing("/");

						if (page.ParentId != parent.Id)
						{
							// The parent page is fetched or created only so it can serve as the
							// new rootid when it differs from the current parent.
							u["rootid"] = parent.Id.ToString();
						}
					}
				}
			}

			Debug($"u.Any()={u.Any()}");

			if (u.Any())
			{
				page.DatastoreItem.Update(u);
			}
		}

		private void AttachToDatastoreItem(Page page)
		{
			// Storing the id is what lets the next Publish take the GetExistingPage path instead
			// of creating a page.
			PageId = page.Id;
		}

		private void EnsureLayout(Page page)
		{
			// Library section models that don't resolve are skipped without an error.
			foreach (var librarySectionModel in Settings.LibrarySections.All)
			{
				if (!API.LibrarySections.Get(librarySectionModel, out var librarySection))
				{
					continue;
				}

				page.PageSections.GetOrCreate(librarySection, DatastoreItem);
			}
		}

		/// <summary>
		/// Undoes EnsureLayout for this item. It deletes this item's sections of each configured
		/// library section, then sets SpidId to 0 on remaining sections that use the page spid and
		/// still point at the item. ToArray snapshots the sections before any of them is changed.
		/// </summary>
		private void RemoveLayoutFrom(Page page) 
		{
			foreach (var librarySectionModel in Settings.LibrarySections.All)
			{
				if (!API.LibrarySections.Get(librarySectionModel, out var librarySection))
				{
					continue;
				}

				if (!page.PageSections.Get(librarySection, out var pageSections))
				{
					continue;
				}

				foreach (var pageSection in pageSections)
				{
					if (pageSection.SpidId != DatastoreItem.Id)
					{
						continue;
					}

					page.PageSections.Delete(pageSection, out _);
				}
			}

			var sections = page
				.PageSections
				.All
				.Where(s => s.LibrarySection != null)
				.Where(s => s.LibrarySection.UsesPageSpidId)
				.Where(s => s.ItemSpid == DatastoreItem.Datastore.Spid)
				.Where(s => s.SpidId == DatastoreItem.Id)
				.ToArray();

			foreach (var section in sections)
			{
				section.SpidId = 0;
			}
		}

		private void DetachExistingPage(Page page)
		{
			PageId = 0;
			page.LinkedItems.Delete(DatastoreItem.Datastore.Spid, DatastoreItem.Id);
			RemoveLayoutFrom(page);
		}

		/// <summary>
		/// These texts equal the literals returned above, but the methods don't reference these
		/// constants, so the two are kept in step by hand.
		/// </summary>
		public static class ErrorMessages
		{
			public const string NameIsEmpty = "Name is empty.";
			public const string ItemIsDisabled = "Item is disabled.";

			public const string PageIdKeyIsEmpty = "Page Id key is empty.";

			public const string PageIdIsNotSet = "Page Id is not set.";
			public const string ExistingPageNotFound = "Existing page not found.";

			public const string PageIsAttachedToAnotherItem = "Page is attached to another item of the same type.";
			public const string PageIdIsLessThan2 = "Page Id is less than 2.";

			public const string DatastoreSettingsParentSlugIsEmpty = "Datastore Settings Parent Slug Is Empty.";
			public const string DatastoreSettingsParentSlugIsTooShort = "Datastore Settings Parent Slug Is Too Short.";
			public const string ExistingSlugDoesNotBeginWithParentSlug = "Existing Slug does not begin with parent slug.";
			public const string ItemIsLinkedToParentPage = "Item is linked to the parent page.";
		}
	}
}
