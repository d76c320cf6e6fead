/*
 * Gives each datastore a record-access layer over a database table, plus a static registry of
 * creation handlers keyed by spid. DatastoreItems declares the lookup, create, delete and
 * first-or-create operations and keeps the datastore's auto-insert flags in the datastore's own
 * Data store. Its static Get finds a datastore by spid on a website, then hands the id to that
 * datastore's Items. DatastoreItemsWithoutCaching carries out each operation by querying or
 * changing the table directly, wrapping every returned Record in a new DatastoreItem bound to the
 * owning Datastore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Ado;
using DatabaseTable = Selmelio.Database.Ado.DatabaseTable;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// Pairs a function that produces an Input for an int with a function that turns a
	/// SolriVanRequest into a DatastoreItem; instances are stored per spid in
	/// DatastoreItems.CreateInputHandlers.
	/// </summary>
	public class DatastoreItemCreationHandler
	{
		public Func<int, Input> Input { get; }

		public Func<SolriVanRequest, DatastoreItem> Receive { get; }

		public DatastoreItemCreationHandler(Func<int, Input> inputGetter, Func<SolriVanRequest, DatastoreItem> inputReceiver)
		{
			Input = inputGetter;
			Receive = inputReceiver;
		}
	}

	public abstract class DatastoreItems
	{
		/// <summary>
		/// Callbacks that take a created item; a ConcurrentBag accepts registrations from several
		/// threads and keeps no defined order.
		/// </summary>
		internal System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItem>> OnExternalCreates { get; } = new System.Collections.Concurrent.ConcurrentBag<Action<DatastoreItem>>();

		internal System.Collections.Concurrent.ConcurrentBag<Action<int>> OnExternalDeletes { get; } = new System.Collections.Concurrent.ConcurrentBag<Action<int>>();

		public Datastore Datastore { get; }

		public iWebsite WEBSITE => Datastore.WEBSITE;

		/// <summary>
		/// Both auto-insert flags are read and written straight through Datastore.Data, under the
		/// keys "autoactive" and "autodateadded", so their values live with the datastore and not
		/// on this object.
		/// </summary>
		public bool IsAutoInsertActiveDisabled
		{
			get
			{
				return Datastore.Data.Get<bool>("autoactive");
			}
			set
			{
				Datastore.Data.Update("autoactive", value);
			}
		}

		public bool IsAutoInsertDateAddedDisabled
		{
			get
			{
				return Datastore.Data.Get<bool>("autodateadded");
			}
			set
			{
				Datastore.Data.Update("autodateadded", value);
			}
		}

		public static bool IsDebugModeEnabled { get; set; } = false;


		/// <summary>
		/// Static, so one registry is shared by every website in the process, keyed by spid.
		/// </summary>
		public static System.Collections.Concurrent.ConcurrentDictionary<string, DatastoreItemCreationHandler> CreateInputHandlers { get; } = new System.Collections.Concurrent.ConcurrentDictionary<string, DatastoreItemCreationHandler>();

		internal virtual int LoadTime { get; set; }

		internal virtual int LoadCount { get; set; }

		public abstract bool Get(int id, out DatastoreItem datastoreItem);

		public abstract bool Create(Dictionary<string, string> u, bool allowIdInsert, out DatastoreItem datastoreItem, out string errorMessage);

		public abstract bool Delete(int id, out string errorMessage);

		public abstract bool Delete(int[] ids, out string errorMessage);

		public abstract DatastoreItem FirstOrCreate();

		public abstract IEnumerable<DatastoreItem> All();

		protected DatastoreItems(Datastore datastore)
		{
			Datastore = datastore;
		}

		public virtual void Refresh()
		{
		}

		protected virtual void OnTableCallback(DatabaseTableRecordCallback callback)
		{
		}

		/// <summary>
		/// TryAdd keeps the first handler registered for a spid; a later call with the same spid is
		/// silently ignored.
		/// </summary>
		public static void AddCreateInputHandler(string spid, Func<int, Input> inputGetter, Func<SolriVanRequest, DatastoreItem> inputReceiver)
		{
			CreateInputHandlers.TryAdd(spid, new DatastoreItemCreationHandler(inputGetter, inputReceiver));
		}

		/// <summary>
		/// Returns false with a null item when the website has no datastore under spid; otherwise
		/// returns whatever that datastore's Items.Get gives for the id.
		/// </summary>
		public static bool Get(iWebsite website, string spid, int id, out DatastoreItem item)
		{
			Datastore datastore;
			if (!website.Datastores.Get(spid, out datastore))
			{
				item = null;
				return false;
			}

			return datastore.Items.Get(id, out item);
		}
	}

	/// <summary>
	/// Every call goes to the table, so no item is kept between calls and each result is a fresh
	/// DatastoreItem.
	/// </summary>
	public class DatastoreItemsWithoutCaching : DatastoreItems
	{
		private Cached<DatabaseTable> _Table { get; }

		public DatabaseTable Table => _Table.Value;

		internal DatastoreItemsWithoutCaching(Datastore datastore)
			: base(datastore)
		{
			// The table is obtained through TableGetter, which asks the ADO database to get or
			// create the datastore's table by name.
			_Table = new Cached<DatabaseTable>(TableGetter);
		}

		private DatabaseTable TableGetter()
		{
			return Datastore.Database.AdoDatabase.Tables.GetOrCreate(Datastore.Table);
		}

		/// <summary>
		/// The table query runs when All is called, but the DatastoreItem wrappers are built as the
		/// sequence is enumerated, so enumerating twice creates new wrapper objects each time.
		/// </summary>
		public override IEnumerable<DatastoreItem> All()
		{
			return from i in Table.Query()
				select new DatastoreItem(Datastore, i.Id, i);
		}

		public override bool Get(int id, out DatastoreItem datastoreItem)
		{
			// Filters on the id column as text with a limit of one; for id 42 the condition is id
			// = "42", and no match yields false and a null item.
			Dictionary<string, string> conditions = new Dictionary<string, string> { { "id", id.ToString() } };
			Record record = Table.Query(conditions, 1).FirstOrDefault();
			if (record != null)
			{
				datastoreItem = new DatastoreItem(Datastore, record.Id, record);
				return true;
			}

			datastoreItem = null;
			return false;
		}

		public override bool Create(Dictionary<string, string> u, bool allowIdInsert, out DatastoreItem datastoreItem, out string errorMessage)
		{
			// On failure, Insert's error message is passed through unchanged; on success the item
			// takes its id from the inserted record.
			if (!Table.Insert(u, out var record, out errorMessage))
			{
				datastoreItem = null;
				return false;
			}

			datastoreItem = new DatastoreItem(Datastore, record.Id, record);
			return true;
		}

		public override bool Delete(int id, out string errorMessage)
		{
			return Table.Delete(id, out errorMessage);
		}

		public override bool Delete(int[] ids, out string errorMessage)
		{
			errorMessage = null;
			bool allDeleted = true;
			// Every id is attempted; the last failure's message is kept and false is
			// returned if any delete fails.
			foreach (int id in ids)
			{
				if (!Delete(id, out string deleteError))
				{
					allDeleted = false;
					errorMessage = deleteError;
				}
			}

			return allDeleted;
		}

		public override DatastoreItem FirstOrCreate()
		{
			// Wraps the table's first record, or the one FirstOrCreate makes, in a new item.
			Record record = Table.FirstOrCreate();
			return new DatastoreItem(Datastore, record.Id, record);
		}
	}
}
