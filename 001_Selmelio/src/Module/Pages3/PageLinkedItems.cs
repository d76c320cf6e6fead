/*
 * Keeps a page's linked items as a JSON dictionary in the page data, keyed by "spid|id" and loaded
 * lazily through a cached getter. If the page is not yet flagged as upgraded, the first load
 * converts the legacy single-link fields into the dictionary instead. Every change made through
 * GetOrCreate or Delete writes the whole dictionary back with Update.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Newtonsoft.Json;
	using System.Collections.Concurrent;
	using System.Linq;

	public class PageLinkedItems
	{
		private const string Key = "linkeditems";

		private Page Page { get; }

		internal PageLinkedItems(Page page)
		{
			Page = page;
			_All = new Cached<ConcurrentDictionary<string, PageLinkedItem>>(AllGetter);
		}

		/// <summary>
		/// Flag stored in the page's custom data under "pli"; once it is true, loads read the JSON
		/// blob and ignore the legacy fields.
		/// </summary>
		private bool IsUpgraded { get => Page.CustomData.Get<bool>("pli"); set => Page.CustomData.Update("pli", value); }
		private Cached<ConcurrentDictionary<string, PageLinkedItem>> _All { get; }
		internal ConcurrentDictionary<string, PageLinkedItem> All => _All.Value;
		private ConcurrentDictionary<string, PageLinkedItem> AllGetter()
		{
			if (!IsUpgraded) return Upgrade();

			var json = Page.Data.Get(Key);
			// Missing, empty or unparsable JSON yields an empty dictionary rather than an
			// exception.
			if (json.IsEmpty() || json == "{}") return new ConcurrentDictionary<string, PageLinkedItem>();
			try { return JsonConvert.DeserializeObject<ConcurrentDictionary<string, PageLinkedItem>>(json); }
			catch { return new ConcurrentDictionary<string, PageLinkedItem>(); }
		}

		private string LegacySpid() => Page.Data.Get("spid");
		private int LegacyId() => Page.Data.Get<int>("spidid");
		private ConcurrentDictionary<string, PageLinkedItem> Upgrade()
		{
			var dict = new ConcurrentDictionary<string, PageLinkedItem>();

			// A legacy link counts only when both a spid and a non-zero id exist; otherwise the
			// page is just marked upgraded.
			if (LegacySpid().IsEmpty() || LegacyId() == 0)
			{
				IsUpgraded = true;
				return dict;
			}

			var item = new PageLinkedItem(LegacySpid(), LegacyId());
			dict.TryAdd(item.Key(), item);
			Page.Data.Update(Key, JsonConvert.SerializeObject(dict));
			IsUpgraded = true;
			return dict;
		}

		internal void Update()
		{
			Page.Data.Update(Key, JsonConvert.SerializeObject(All));
		}

		public bool Get(string spid, int id, out PageLinkedItem item) => All.TryGetValue(PageLinkedItem.GetKey(spid, id), out item);
		public PageLinkedItem GetOrCreate(string spid, int id)
		{
			if (Get(spid, id, out PageLinkedItem item)) return item;
			var key = PageLinkedItem.GetKey(spid, id);
			item = new PageLinkedItem(spid, id);
			All.TryAdd(key, item);
			Update();
			return item;
		}
		public bool GetOrCreate(string spid, int id, bool allowSameSpid, out PageLinkedItem item)
		{
			if (Get(spid, id, out item)) return true;
			// With allowSameSpid false, any existing item under the same spid blocks creation, and
			// the method returns false with a null item.
			if (!allowSameSpid && Get(spid, out PageLinkedItem[] items))
			{
				item = null;
				return false;
			}

			var key = PageLinkedItem.GetKey(spid, id);
			item = new PageLinkedItem(spid, id);
			All.TryAdd(key, item);
			Update();
			return true;
		}

		public bool Get(string spid, out PageLinkedItem[] items)
		{
			// Sorted by Id, so items[0] has the lowest Id; GetItemIdFor relies on this.
			items =
				All.Values
					.Where(i => i.Spid == spid)
					.OrderBy(i => i.Id)
					.ToArray();

			return items.Length != 0;
		}

		public bool Contains(string spid) => All.Values.Any(i => i.Spid == spid);
		public bool Contains(string spid, int id) => All.ContainsKey(PageLinkedItem.GetKey(spid, id));


		public void Delete(string spid, int id)
		{
			var key = PageLinkedItem.GetKey(spid, id);
			// An unknown key returns without writing; Update runs only after a successful removal.
			if (!All.ContainsKey(key)) return;
			if (All.TryRemove(key, out var a))
				Update();
		}

		public bool GetItemIdFor(string spid, out int id)
		{
			if (!Get(spid, out var items))
			{
				id = 0;
				return false;
			}

			id = items[0].Id;
			return true;
		}
	}
}
