/*
 * Routes request paths to virtual pages. A collection of controller records, indexed by base slug,
 * picks a controller from the first path segment. That controller wraps an item collection, joins
 * the remaining segments into an item slug and turns the enabled item into a page. Publish gives
 * items without a clean URL a unique slug, and Upgrade copies clean URLs from legacy pages before
 * deleting those pages.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Selmelio.Database.Collections;
	using Selmelio.Sitepages.CMS;
	using System;
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;


	public class VirtualPageControllers : OfItemsAbstractSingletons<VirtualPageController, VirtualPageController.Model>
	{
		internal VirtualPageControllers(iWebsite website) : base(website, "pages3-virtual-page-controllers")
		{
			// Controllers are found by their Slug, which their constructor has already stripped of
			// leading and trailing slashes.
			BySlug = Lookups.Create(i => i.Slug);
		}

		private Selmelio.Sitepages.CMS.OfItems<VirtualPageController>.OfItemsLookup<string> BySlug { get; }


		/// <summary>
		/// Stores the controller's full type name in a new Model record.
		/// </summary>
		public override VirtualPageController Create(Type type) => Create(new VirtualPageController.Model(type));


		public void Start()
		{
			// Registers each controller's slug with PagesSearcher to be ignored, in Id order,
			// whether the controller is enabled or not.
			foreach (var controller in All.Values.OrderBy(i => i.Id).ToArray())
				PagesSearcher.AddSlugToIgnore(controller.Slug);
		}

		public ConcurrentDictionary<string, IPage> GetPages()
		{
			var list = new ConcurrentDictionary<string, IPage>();

			foreach (var controller in All.Values.Where(i => i.IsEnabled).ToArray())
			{
				foreach (var page in controller.All().ToArray())
				{
					// Keys look like "/shop/oak-chair/" for controller "shop" and page
					// "oak-chair"; TryAdd keeps the first page on a duplicate key.
					list.TryAdd($"/{controller.Slug}/{page.Slug}/", page);
				}
			}

			return list;
		}

		internal bool GetPage(string path, out IPage page)
		{
			// "/Shop/Oak-Chair/" gives ["shop", "oak-chair"]: "shop" picks the controller and
			// ["oak-chair"] goes to its GetPage. A path made only of slashes yields no tokens and
			// fails.
			string[] tokens =
				path
					.ToLower()
					.Split(new[] { '/' }, StringSplitOptions.None)
					.Where(i => !i.IsEmpty())
					.ToArray();

			if (tokens.Length == 0)
			{
				page = null;
				return false;
			}

			string slug = tokens[0];
			if (slug.IsEmpty())
			{
				page = null;
				return false;
			}

			if (!BySlug.TryGetValue(slug, out var item))
			{
				page = null;
				return false;
			}


			return item.GetPage(tokens.Skip(1).ToArray(), out page);

		}

		public void Publish(Action<double, string> logger)
		{
			foreach (var item in All.Values)
				item.Publish(logger);
		}

		internal void Upgrade(Action<double, string> logger)
		{
			foreach (var item in All.Values)
				item.Upgrade(logger);
		}

	}

	/// <summary>
	/// Master holds the items, BySlug looks them up by slug, and LegacyPageIdKey, when set, names
	/// the data field holding each item's old page id.
	/// </summary>
	public abstract class VirtualPageController<T> : VirtualPageController
		where T : Selmelio.Sitepages.CMS.OfItem, IPageable
	{
		protected VirtualPageController(DatastoreItem datastoreItem, string baseSlug, Selmelio.Sitepages.CMS.OfItems<T> master, Selmelio.Sitepages.CMS.OfItems<T>.OfItemsLookup<string> bySlugLookup) : base(datastoreItem, baseSlug)
		{
			Master = master;
			BySlug = bySlugLookup;
		}

		protected VirtualPageController(DatastoreItem datastoreItem,
										string baseSlug,
										Selmelio.Sitepages.CMS.OfItems<T> master,
										Selmelio.Sitepages.CMS.OfItems<T>.OfItemsLookup<string> bySlugLookup,
										string legacyPageIdKey) : this(datastoreItem, baseSlug, master, bySlugLookup)
		{
			LegacyPageIdKey = legacyPageIdKey;
		}

		protected Selmelio.Sitepages.CMS.OfItems<T> Master { get; }
		protected Selmelio.Sitepages.CMS.OfItems<T>.OfItemsLookup<string> BySlug { get; }
		private string LegacyPageIdKey { get; }

		public override bool GetPage(string[] path, out IPage page)
		{
			if (path.Length == 0)
			{
				Logger.Important($"[{typeof(T).Name}] path.length is 0");
				page = null;
				return false;
			}

			// Rejoins the remaining segments, so ["a", "b"] looks up slug "a/b"; a missing item
			// fails silently, while an empty path or a disabled item is logged.
			string slug = path.Join("/");

			if (!BySlug.TryGetValue(slug, out var product))
			{
				page = null;
				return false;
			}


			if (!product.IsEnabled)
			{
				Logger.Important($"[{typeof(T).Name}] \"{slug}\" not IsEnabled");
				page = null;
				return false;
			}

			page = product.ToPage();
			return true;
		}

		/// <summary>
		/// Filters only All; GetPage checks IsEnabled directly.
		/// </summary>
		protected virtual bool IsValid(T item) => item.IsEnabled;

		public override IEnumerable<IPage> All()
		{
			var list = new ConcurrentBag<IPage>();

			// Items are converted in parallel into a ConcurrentBag, so the returned order is not
			// defined.
			Parallel.ForEach(Master.All.Values, i =>
			{
				if (IsValid(i))
					list.Add(i.ToPage());
			});

			return list;
		}

		public override void Publish(Action<double, string> logger)
		{
			ActionExtensions.Process(Master.All.Values, pct => logger(pct, $"[{typeof(T).Name}] Publishing virtual pages..."), item => PublishItem(item));
		}


		public void PublishItem(T item)
		{
			// Items that already have a clean URL are left alone, as are items whose trimmed name
			// is empty.
			if (!item.CleanUrl.IsEmpty()) return;

			string itemName = item.Name.Trim();
			if (itemName.IsEmpty()) return;

			var basename = itemName.ToSlug();
			var count = 0;
			var name = basename;

			// Appends -1, -2 and so on until the slug is free: with "oak-chair" and "oak-chair-1"
			// taken, the item gets "oak-chair-2". OnUpdate records it so later items see it as
			// taken.
			while (BySlug.ContainsKey(name))
			{
				count++;
				name = $"{basename}-{count}";
			}
			item.CleanUrl = name;
			BySlug.OnUpdate(item);
		}


		public override void Upgrade(Action<double, string> logger)
		{
			// Runs only when a legacy page id key is set, and only items still lacking a clean URL
			// take one from their old page.
			if (LegacyPageIdKey.IsEmpty()) return;

			ActionExtensions.Process(Master.All.Values, pct => logger(pct, $"Upgrading {typeof(T).Name}s..."), product =>
			{
				if (!product.CleanUrl.IsEmpty()) return;

				if (WEBSITE.PagesAPI().Pages.Get(product.Data.Get<int>(LegacyPageIdKey), out var oldPage))
					if (!oldPage.CleanUrl.IsEmpty() && oldPage.CleanUrl != product.CleanUrl)
						product.CleanUrl = oldPage.CleanUrl;
			});

			Master.Database.Flush();

			DeleteLegacyPages(logger);

			logger(100, $"Upgrade {typeof(T).Name}s finished.");
		}

		private void DeleteLegacyPages(Action<double, string> logger)
		{
			if (LegacyPageIdKey.IsEmpty())
			{
				Logger.Important($"LegacyPageIdKey is not configured.");
				return;
			}

			var toDelete = new ConcurrentBag<Page>();

			// find all pages to delete
			ActionExtensions.Process(Master.All.Values, pct => logger(pct, $"Deleting legacy {typeof(T).Name} pages..."), product =>
			{
				if (product.CleanUrl.IsEmpty()) return;

				// Menu items are re-linked from each old page to this path, but an old page is
				// deleted only when its own slug already equals it.
				string productSlug = $"/{Slug}/{product.CleanUrl}/";

				if (WEBSITE.PagesAPI().Pages.Get(product.Data.Get<int>(LegacyPageIdKey), out var oldPage))
				{
					ReLinkMenuItems.Invoke(oldPage, productSlug);

					if (oldPage.Slug == productSlug)
						toDelete.Add(oldPage);
				}
			});

			// delete all old virtual product pages
			logger(70, $"Deleting {toDelete.Count} {typeof(T).Name}s pages...");
			// If deletion fails, the error goes to the console and orphaned sections are not
			// removed.
			if (WEBSITE.PagesAPI().Pages.Delete(toDelete.ToArray(), out string error) == false)
			{
				Console.WriteLine("delete failed because " + error);
				return;
			}


			// delete sections for none existant pages
			logger(90, $"Deleting {typeof(T).Name}s page sections...");
			WEBSITE.PagesAPI().Pages.Sections.RemoveNonExistantPages();

		}
	}

	public abstract class VirtualPageController : Selmelio.Sitepages.CMS.OfItem
	{
		internal const string Spid = "pages3-virtual-page-controllers";

		public abstract bool GetPage(string[] path, out IPage page);
		public abstract IEnumerable<IPage> All();
		public abstract void Publish(Action<double, string> logger);
		public abstract void Upgrade(Action<double, string> logger);


		internal VirtualPageController(DatastoreItem datastoreItem, string baseSlug) : base(datastoreItem)
		{
			// "/shop/" becomes "shop", the form matched against the first path segment.
			Slug = baseSlug.StripStarting("/").StripTrailing("/");
		}

		public string Slug { get; }

		public class Model : OfItemData<VirtualPageController>
		{
			public Model(Type type)
			{
				Type = type.FullName;
			}

			[Newtonsoft.Json.JsonProperty("__typename__")]
			public string Type { get; set; }
		}

		/// <summary>
		/// Re-link Menu Items from old urls to new ones 
		/// </summary>
		public static Action<Page, string> ReLinkMenuItems { get; set; } = (Page p, string s) => { };
	}
}
