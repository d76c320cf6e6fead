/*
 * Creates one CMS page per publishable item of an OfItems<T> collection and keeps each page in
 * sync, placing it under a parent page that is the page at BaseSlug unless GetParentPage says
 * otherwise. Subclasses decide how a page id is stored on an item and which library sections each
 * page gets. They may also override the URL, sort order, parent and post-publish hook. Publish
 * walks the filtered, sorted items, finds or creates each page, adds the container sections and
 * copies the enabled flag. When DeleteOrphanedPages is set, OrphanedPagesCleaner then deletes
 * linked pages whose item id is no longer in the collection.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Selmelio.Module.Pages3
{

	public abstract class OfItemsPublisher<T> where T : OfItem
	{
		private API API => WEBSITE.PagesAPI();

		private iWebsite WEBSITE => Master.WEBSITE;
		private OfItems<T> Master { get; }
		private Func<T, bool> IsPublishable { get; }

		public string LoggerLabel { get; set; } = "Publishing " + typeof(T).Name + " Pages...";

		/// <summary>
		/// The slug is normalised before the base page lookup is set up. The base page is fetched
		/// or created lazily, on first use. GetPageContainers is abstract and is called here, so a
		/// subclass override runs before the subclass constructor body.
		/// </summary>
		public OfItemsPublisher(OfItems<T> master, string baseSlug, Func<T, bool> isPublishable)
		{
			Master = master;
			IsPublishable = isPublishable;
			BaseSlug = EnsureProperSlug(baseSlug);
			Containers = GetPageContainers();
			_BasePage = Selmelio.Sitepages.CMS.ApplicationExtensions.GetLazy(() => API.Pages.GetOrCreate(BaseSlug));

			// Collections under 10000 items default to Thorough; larger ones keep Mode's default
			// value unless it is set.
			if (master.All.Count < 10000)
				Mode = PublishingModes.Thorough;
		}

		public OfItemsPublisher(OfItems<T> master, string baseSlug) : this(master, baseSlug, i => i.IsEnabled)
		{

		}

		/// <summary>
		/// Publishes a single item: the filter matches only its Id, and Thorough mode makes its
		/// page re-sync even when the stored page id still resolves.
		/// </summary>
		public OfItemsPublisher(OfItems<T> master, string baseSlug, T item) : this(master, baseSlug, p => p.Id == item.Id)
		{
			Mode = PublishingModes.Thorough;
		}

		private Lazy<Page> _BasePage { get; }
		private Page BasePage => _BasePage.Value;

		public PublishingModes Mode { get; set; }

		public bool DeleteOrphanedPages { get; set; }
		public string BaseSlug { get; }
		/// <summary>
		/// Normalisation examples: " News " becomes "/news/", and "/" is kept as is. An empty slug
		/// is built from the type name of T.
		/// </summary>
		private string EnsureProperSlug(string slug)
		{
			if (slug.IsEmpty())
				return "/" + typeof(T).Name.ToLabelFromTitleCase().ToSlug() + "/";

			if (slug == "/")
				return slug;

			slug = slug.ToLower().Trim();
			if (!slug.StartsWith("/"))
				slug = "/" + slug;
			if (!slug.EndsWith("/"))
				slug = slug + "/";

			return slug;
		}

		private LibrarySection.Model[] Containers { get; }
		public abstract int GetPageId(T item);
		public abstract void SetPageId(T item, int pageId);

		public virtual string GetCleanUrl(T item) => item.Name.ToSlug();
		public abstract LibrarySection.Model[] GetPageContainers();
		public virtual T[] Sort(IEnumerable<T> items) => items.ToArray();
		public void Publish(Action<double, string> logger)
		{
			logger(0, "Starting [" + Mode.ToName() + " Mode] " + LoggerLabel);
			// In Optimized mode an item whose stored page id still resolves to a page is skipped
			// entirely, so its sections and enabled flag are not re-synced.
			this.Sort(Master.All.Values.Where(i => IsPublishable(i))).Process(pct => logger(pct, LoggerLabel), item =>
			{
				int pid = GetPageId(item);
				if (Mode == PublishingModes.Optimized && pid > 0 && API.Pages.Get(pid, out var _))
					return;

				Publish(item, out var errorMessage);
			});

			logger(100, "Finished " + LoggerLabel);

			if (DeleteOrphanedPages)
				Clean(logger);
		}

		public virtual bool GetParentPage(T item, out Page parent)
		{
			parent = BasePage;
			return true;
		}

		/// <summary>
		/// Returns false without touching pages when the clean URL is empty. A stored id of 0, or
		/// an id that is not a child of the chosen parent, counts as missing. In that case the page
		/// is found or created by clean URL and its id is written back through SetPageId.
		/// </summary>
		private bool Publish(T item, out string errorMessage)
		{
			var cleanUrl = GetCleanUrl(item);

			if (cleanUrl.IsEmpty())
			{
				errorMessage = "Invalid cleanurl";
				return false;
			}

			var pid = GetPageId(item);

			if (!GetParentPage(item, out var parentPage))
				parentPage = BasePage;

			if (pid == 0 || !parentPage.Children.Get(pid, out var page))
			{
				page = parentPage.Children.GetOrCreateOrUpdate(cleanUrl, item.DatastoreItem.Spid, item.Id);
				this.SetPageId(item, page.Id);
			}

			return Sync(item, page, out errorMessage);
		}
		/// <summary>
		/// Every container is attempted even after one fails. Each error is logged and all errors
		/// are joined with ", ". The enabled flag and OnPublish are still applied when some
		/// sections failed.
		/// </summary>
		private bool Sync(T item, Page page, out string errorMessage)
		{
			var allErrors = new List<string>();
			var allSucceeded = true;
			foreach (var container in Containers)
			{
				if (!page.PageSections.GetOrCreate(container, item.DatastoreItem, out var _, out var errorMessage1))
				{
					allErrors.Add(errorMessage1);
					ConsoleLogger.Important(this.WEBSITE, GetType(), $"Error adding pagesection [{container.Module}/{container.Section}] because {errorMessage1}");
					allSucceeded = false;
				}
			}
			errorMessage = allErrors.Join(", ");

			if (item.IsEnabled != page.IsEnabled)
				page.IsEnabled = item.IsEnabled;

			this.OnPublish(item, page);

			return allSucceeded;
		}

		public virtual void OnPublish(T item, Page page) { }

		public void Clean(Action<double, string> logger)
		{
			var cleaner = new OrphanedPagesCleaner(API, Master, logger);
			cleaner.Clean();
		}

		/// <summary>
		/// Maps each linked item id to its page, then deletes pages whose id is not a key of
		/// Master.All.
		/// </summary>
		internal class OrphanedPagesCleaner
		{
			private API API { get; }
			private Action<double, string> Logger { get; }
			private ConcurrentDictionary<int, Page> Pages { get; } = new ConcurrentDictionary<int, Page>();
			private ConcurrentBag<Page> Orphaned = new ConcurrentBag<Page>();
			public OrphanedPagesCleaner(API api, OfItems<T> master, Action<double, string> logger)
			{
				this.API = api;
				Master = master;
				ItemSpid = Master.Datastore.Spid;
				Logger = logger;
			}
			private OfItems<T> Master { get; }
			private string ItemSpid { get; }
			private bool IsPopulated;

			/// <summary>
			/// Does nothing when the collection's datastore Spid is empty.
			/// </summary>
			public void Clean()
			{
				if (ItemSpid.IsEmpty())
					return;

				this.PopulatePages();

				foreach (var kvp in Pages)
					if (!Master.All.ContainsKey(kvp.Key))
						Orphaned.Add(kvp.Value);

				Orphaned.Process(pct => this.Logger(pct, "Deleting Orphaned " + ItemSpid + " Pages..."), page => this.DeletePage(page, out var errorMessage));
				this.Logger(100, "Deleted " + this.Orphaned.Count + " orphaned " + ItemSpid + " Pages.");
			}
			/// <summary>
			/// Sections are deleted before the page, and only the page deletion decides the return
			/// value and final errorMessage.
			/// </summary>
			private bool DeletePage(Page page, out string errorMessage)
			{
				this.API.Pages.Sections.Delete(page.PageSections.All.ToArray(), out errorMessage);

				return this.API.Pages.Delete(page, out errorMessage);
			}
			/// <summary>
			/// Runs once per cleaner instance. TryAdd keeps one page per linked item id, so a later
			/// page linked to the same id is ignored.
			/// </summary>
			private void PopulatePages()
			{
				if (IsPopulated)
					return;
				IsPopulated = true;

				API.Pages.All.Values.Process(pct => Logger(pct, "Generating lookup of " + ItemSpid + " pages..."), page =>
				{
					if (page.LinkedItems.Get(ItemSpid, out var links))
						this.Pages.TryAdd(links[0].Id, page);
				});
			}

		}
	}
}
