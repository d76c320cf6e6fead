/*
 * Scopes a shared master collection down to the children of one parent item. Each category finds
 * the parent's group in a lookup kept by the master, and it creates, updates and deletes through
 * the master while keeping its own lookups and list order in step. The generic layers differ
 * mainly in how the lookup and the parent key are supplied. OfItemsCategoryBase carries the model
 * create and update path. OfItemChildrenFromLookup ties the child set to the master's lookup group
 * and stamps the parent key on new models. OfItemChildrenSyncable adds a paged download that
 * creates or updates children by source id and then deletes children the run did not process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Selmelio.Module.Do;
using Selmelio.Core;
using System.Linq.Expressions;
using Selmelio.Database.Collections;

namespace Selmelio.Sitepages.CMS 
{
	/// <summary>
	/// Takes the master's lookup group through a selector that runs once in the constructor; the
	/// group is then keyed by the parent's Id through the three-type-argument base.
	/// </summary>
	public abstract class OfItemChildren<
                          						TParent,
                                      TMaster,
                                      TChild,
                                      TChildModel
                        						>
    : OfItemChildren<
                    TParent,
                    TChild,
                    TChildModel
                    >
  where TParent : OfItem
  where TMaster : OfItems<TChild, TChildModel>
	where TChild : OfItem
  where TChildModel : OfItemModel<TChild>
{
  public OfItemChildren(
            TParent parent, 
            TMaster master, 
            Func<TMaster, Selmelio.Database.Collections.OfItems<TChild>.OfItemsLookupGroup<int>> lookup, 
            string parentIdKey) 
    : base(
      parent,
      master,
      parentIdKey,
      lookup(master))
	{}
}
abstract public class OfItemChildrenSyncable<
                                          TParent, 
                                          TMaster, 
                                          T, 
                                          TModel, 
                                          TDTOItem> 
  : OfItemChildren<
                    TParent,
                    TMaster,
                    T,
                    TModel>
  where TParent : OfItem
  where TMaster : OfItems<T, TModel>
  where T : OfItem
  where TModel : OfItemModel<T>
  where TDTOItem : ISyncableItem
{
  public OfItemChildrenSyncable(
                        TParent parent, 
                        TMaster master, 
                        Func<TMaster, Selmelio.Database.Collections.OfItems<T>.OfItemsLookupGroup<int>> lookup, 
                        string parentIdKey) 
    : base(
            parent,
            master,
            lookup,
            parentIdKey)
  {
    // Only the delegate is stored here, and the lookup calls GetSourceId later. Sync(TDTOItem)
    // finds an existing child only when GetSourceId returns the same string as the DTO's
    // SourceId().
    BySourceId = Lookups.Create(GetSourceId);
	}

  /// <summary>
  /// Marks the last page: the first page with fewer items than this ends the download.
  /// </summary>
  protected abstract int GetItemsPerPage();
  protected bool IsDebugEnabled {get;set;}

  public OfItemsCategoryBase<int, TParent, T>.OfItemsLookup<string> BySourceId {get;}

  protected abstract string GetSourceId(T item);
  /// <summary>
  /// Called with pages 0, 1, 2 and so on; a failed result stops the download and also cancels the
  /// final delete.
  /// </summary>
  protected abstract Task<AsyncResult<TDTOItem[]>> FetchPage(int page);
  protected abstract TModel ToModel(TDTOItem item);

  private void LogDebug(string text)
  {
    if ( IsDebugEnabled == false) return;
    ConsoleLogger.Important(this, text);
  }

  /// <summary>
  /// Keeps every downloaded DTO in memory before any child is touched. It then creates or updates
  /// one child per DTO, deletes children not processed, and returns the OnSyncCompleted result
  /// unchanged when that hook fails.
  /// </summary>
  public virtual async Task<AsyncResult> Sync()
  {
    LogDebug("[Sync] Started");
    // Both the category and the source-id lookup are invalidated before the first page is fetched.
    Invalidate();
    BySourceId.Invalidate();

    var items = new List<TDTOItem>();

    bool isFinished = false;
    string errorMessage = null;
    int page = 0;
    int perPage = GetItemsPerPage();
    bool deleteAfter = true;

    // With 50 per page, full pages 0 and 1 followed by 12 items on page 2 end the loop with 112
    // items. If page 2 fails instead, the 100 items already fetched are still synced, but nothing
    // is deleted.
    while(isFinished == false)
    {
      LogDebug($"Downloading page: {page}");
      var outcome = await FetchPage(page);
      if (outcome == false)
      {
        deleteAfter = false;
        isFinished = true;
        continue;
      }

      if (outcome.Data.Length < perPage)
      {
        isFinished = true;
        LogDebug("Downloading finished.");
      }

      items.AddRange(outcome.Data);
      page += 1;
    }

    LogDebug($"[Sync] {items.Count} items downloaded");

    // Keyed by child Id, so several DTOs that resolve to the same child count once.
    var processedItems = new Dictionary<int, T>();

    foreach(var item in items)
    {
      // A DTO that fails to sync is skipped without stopping the run, but an existing child it
      // matches is then absent from processedItems.
      var outcome = Sync(item);
      if (outcome)
      {
        processedItems[outcome.Data.Id] = outcome.Data;
      }

    }

    LogDebug($"[Sync] {processedItems.Count} items processed");

    if (errorMessage.IsEmpty() == false)
    {
      ConsoleLogger.Important(this, $"[Sync] Failed because {errorMessage}");
    	return new AsyncResult(errorMessage);
    }

    // Runs only when every page downloaded. Every child in All that was not created or updated in
    // this run is deleted, so a successful empty first page deletes all children.
    if (deleteAfter)  
      Delete(All
            .Where(i => processedItems.ContainsKey(i.Id) == false)
            .ToArray(),
            out var deleteError);

    // Runs after the delete step, so a failing hook cannot undo the deletions.
    var onSyncCompleted = await OnSyncCompleted();
    if (onSyncCompleted == false)
    {
    	LogDebug($"[Sync] Finished but OnSyncCompleted failed because {onSyncCompleted.ErrorMessage}");
    	return onSyncCompleted;
    }

    LogDebug($"[Sync] Finished");
    return new AsyncResult(true);
  }

  protected virtual Task<AsyncResult> OnSyncCompleted()
  {
    return Task.FromResult(AsyncResult.Success);
	}

  /// <summary>
  /// Rejects a DTO whose source id is empty or "0". Otherwise it converts the DTO with ToModel,
  /// then creates a child when none has that source id and updates the match otherwise. Only
  /// creation is inside try/catch, so exceptions from ToModel or Update reach the caller.
  /// </summary>
  protected AsyncResult<T> Sync(TDTOItem data)
  {
    var sourceId = data.SourceId();
    if (sourceId.IsEmpty())
    {
      LogDebug($"[Sync] No source id item={JsonConvert.SerializeObject(data)}");
      return new AsyncResult<T>($"[Sync] No source id item={JsonConvert.SerializeObject(data)}");
    }

    if (sourceId == "0")
    {
    	return new AsyncResult<T>("[Sync] sourceId == \"0\"");
    }

    var model = ToModel(data);

    if (!BySourceId.TryGetValue(sourceId, out var item))
    {
      try
      {
        item = Create(model);
      }
      catch(Exception exc)
      {
        LogDebug($"[Sync] Error creating item: {exc.Message}");
        return new AsyncResult<T>(exc.Message);
      }
    }
    else
    {
    	// Goes through OfItemsCategoryBase.Update, which updates the master and then this
    	// category's lookups.
    	Update(item, model);
    }

    return new AsyncResult<T>(item);
	}
}

	/// <summary>
	/// Uses the parent's Id as the lookup key. SetParentId is empty here, so Create passes the
	/// model to the master without adding a parent link.
	/// </summary>
	public abstract class OfItemChildren<
                          						TParent,
                        							TChild,
                        							TChildModel
                        						>
		: OfItemChildrenFromLookup<
                                TParent,
                                TChild,
                                TChildModel,
                                int
                               >
		where TParent : OfItem
		where TChild : OfItem
		where TChildModel : OfItemModel<TChild>
	{
      /// <summary>
      /// The base stores the same group in a private property, so this class keeps its own
      /// reference.
      /// </summary>
      Selmelio.Database.Collections.OfItems<TChild>.OfItemsLookupGroup<int> MasterLookup {get;}

      public OfItemChildren(
                TParent parent, 
                OfItems<TChild, TChildModel> master,
                string parentIdKey,
                Selmelio.Database.Collections.OfItems<TChild>.OfItemsLookupGroup<int> masterLookup)
			: base(
            parent,
            master, 
            masterLookup, 
            i => i.Id,
					  parentIdKey)
			{
          MasterLookup = masterLookup;
      }

      protected override void SetParentId(
                                    TChildModel model,
                                    int key)
      {
      }
	}

	/// <summary>
	/// Lets the lookup key be any type. parentIdGetter maps the parent to the key of its group in
	/// the master lookup, and Create passes that same key to SetParentId.
	/// </summary>
	public abstract class OfItemChildren<
                          						TParent,
                                      TMaster,
                        							TChild,
                                      TChildModel,
                        							TLookupKey
                        						>
		: OfItemChildrenFromLookup<
                                TParent,
                                TChild,
                                TChildModel,
                                TLookupKey
                               >
		where TParent : OfItem
    where TMaster : OfItems<TChild, TChildModel>
		where TChild : OfItem
		where TChildModel : OfItemModel<TChild>
	{
		public OfItemChildren(
            TParent parent, 
            TMaster master, 
            Func<TMaster, Selmelio.Database.Collections.OfItems<TChild>.OfItemsLookupGroup<TLookupKey>> masterLookup, 
            Func<TParent, TLookupKey> parentIdGetter, 
            string parentIdKey)
			: base(
          parent,
          master,
					masterLookup(master),
					parentIdGetter,
					parentIdKey)
		{}
	}

	public abstract class OfItemChildrenFromLookup<
                          						TParent,
                        							TChild,
                        							TChildModel,
                        							TLookupKey
                        						>
		: OfItemsCategory<
                        TParent,
                        TChild,
                        TChildModel
                       >
		where TParent : OfItem
		where TChild : OfItem
		where TChildModel : OfItemModel<TChild>
	{
		Selmelio.Database.Collections.OfItems<TChild>.OfItemsLookupGroup<TLookupKey> MasterLookup {get;}


		private Func<TParent, TLookupKey> GetParentId { get; }

    /// <summary>
    /// Create calls this with the parent's key before the master creates the item.
    /// </summary>
    protected abstract void SetParentId(
                                        TChildModel model,
                                        TLookupKey key);

    public OfItemChildrenFromLookup(
            TParent parent, 
            OfItems<TChild, TChildModel> master, 
            Selmelio.Database.Collections.OfItems<TChild>.OfItemsLookupGroup<TLookupKey> masterLookup, 
            Func<TParent, TLookupKey> parentIdGetter, 
            string parentIdKey)
			: base(
        parent,
        master,
				parentIdKey)
		{
			MasterLookup = masterLookup;
			GetParentId = parentIdGetter;
		}

    /// <summary>
    /// A copy of the parent's group in the master, kept up to date by the master's callbacks: a
    /// child the master has already taken out of its group is still found here when the delete
    /// callback comes. A parent with no group gets a new empty dictionary rather than null.
    /// </summary>
    protected override ConcurrentDictionary<int, TChild> LookupGetter() 
    {
      if (MasterLookup.TryGetDictionary(GetParentId(Parent), out var lookup))
        return new(lookup);

      return new();
    }

    /// <summary>
    /// Returns the group held by the master lookup rather than a new dictionary. A parent with no
    /// group yet, such as before its first child, gets an empty array.
    /// </summary>
    public sealed override IEnumerable<TChild> AllGetter()
    {
      if (MasterLookup.TryGetValue(GetParentId(Parent), out var items))
        return items;

      return Array.Empty<TChild>();
  	}


		/// <summary>
		/// Reports failure with "Not implemented" until a subclass overrides it.
		/// </summary>
		public virtual bool GetCreateInput(
											out Input input,
											out string errorMessage)
		{
			input = null;
			errorMessage = "Not implemented";

			return false;
		}

		public virtual bool ReceiveCreateInput(
											Dictionary<string, string> post,
											out TChildModel data,
											out string errorMessage)
		{
			data = default(TChildModel);
			errorMessage = "Not implemented";

			return false;
		}

		/// <summary>
		/// Builds the model through the overload above and then calls Create, so the parent key is
		/// stamped. On failure item stays default and the error comes from that overload.
		/// </summary>
		public virtual bool ReceiveCreateInput(
											Dictionary<string, string> post,
											out TChild item,
											out string errorMessage)
		{
			item = default(TChild);

			if (false == ReceiveCreateInput(post, out TChildModel data, out errorMessage))
				return false;

			item = Create(data);
			errorMessage = null;

			return true;
		}

		/// <summary>
		/// The parent key must be written before base.Create, because the master builds the record
		/// from the model.
		/// </summary>
		public override TChild Create(TChildModel itemData)
		{
			SetParentId(itemData, GetParentId(Parent));
			return base.Create(itemData);
		}
	}

	[JsonObject(ItemIsReference=true, ItemReferenceLoopHandling=ReferenceLoopHandling.Ignore)]
	public abstract class OfItemsCategory<
                                 TParent,
                                 T,
                               	 TModel
                                >
		: OfItemsCategoryBase<int,
                              TParent,
                              T,
                              TModel
		>
		where TParent : OfItem
		where T : OfItem
		where TModel : OfItemModel<T>
	{
		/// <summary>
		/// An empty field name gives every child the parent id 0.
		/// </summary>
		private static int GetParentId(T item, string parentIdField)
		{
			if (parentIdField.IsEmpty()) return 0;
      return item.Data.Get<int>(parentIdField);
		}

		/// <summary>
		/// Parent key and child id are both taken from Id; only the way a child's parent id is read
		/// varies between the two constructors.
		/// </summary>
		public OfItemsCategory(
        		TParent parent,
				OfItems<T, TModel> master,
        Func<T, int> parentIdGetter)
			: base(
				parent,
				master,
				p => p.Id,
				parentIdGetter,
				p => p.Id,
        null)
		{}

		public OfItemsCategory(
        		TParent parent,
				OfItems<T, TModel> master,
				string parentIdKey)
			: base(
				parent,
				master,
				p => p.Id,
				i => GetParentId(i, parentIdKey) ,
				p => p.Id,
        null)
		{
		}

    public override bool IsEqual(int key1, int key2)
    {
    	return key1 == key2;
    }
	}


	/// <summary>
	/// Works on plain dictionaries instead of typed models and supports export and import of the
	/// children.
	/// </summary>
	[JsonObject(ItemIsReference=true, ItemReferenceLoopHandling=ReferenceLoopHandling.Ignore)]
	public abstract class OfItemsCategory<
                                 TParent,
                                 T
                                >
		: OfItemsCategoryBase<int,
                              TParent,
                              T
                              >
		, iOfItemsCategoryExportable
		where TParent : OfItem
		where T : OfItem
	{
		private static int GetParentId(T item, string parentIdField)
		{
			if (parentIdField.IsEmpty()) return 0;
      return item.Data.Get<int>(parentIdField);
		}

		public OfItemsCategory(
        		TParent parent,
				OfItems<T> master,
        Func<T, int> parentIdGetter,
        Action<Dictionary<string, string>, int> parentIdSetter)
			: base(
				parent,
				master,
				p => p.Id,
				parentIdGetter,
				i => i.Id,
        null)
		{
      ParentIdSetter = parentIdSetter;
		}

		/// <summary>
		/// The parent id is read from and written to the parentIdKey field.
		/// </summary>
		public OfItemsCategory(
        		TParent parent,
				OfItems<T> master,
				string parentIdKey)
			: this(
				parent,
				master,
				i => GetParentId(i, parentIdKey),
				(u, parentId) => { if (!parentIdKey.IsEmpty()) u[parentIdKey] = parentId.ToString(); })
		{
      ParentIdField = parentIdKey;
		}

    /// <summary>
    /// With the key constructor, this writes nothing when the key is empty.
    /// </summary>
    public Action<Dictionary<string, string>, int> ParentIdSetter { get; }

    /// <summary>
    /// Set only by the constructor that takes the parent id key, so Import writes the parent id
    /// into the data only for a category made with it.
    /// </summary>
    public string ParentIdField {get;}

    public override bool IsEqual(int key1, int key2)
    {
    	return key1 == key2;
    }

    /// <summary>
    /// Writes the parent id into the caller's dictionary before the master creates the item. The
    /// new item is added to this category's Lookup and lookups, and the cached arrays are
    /// invalidated. Unlike the model Create, it assigns no list order.
    /// </summary>
    public virtual T Create(Dictionary<string, string> u)
    {
      ParentIdSetter?.Invoke(u, ParentId);
      var item = Master.Create(u);

      Lookup.TryAdd(item.Id, item);
      InvalidateArrays();

      Lookups.OnCreate(item);
      return item;
    }

  	/// <summary>
  	/// Each exported item's Data dictionary is changed in place to this category's parent id. The
  	/// item is then created and given the rest of its export through Import.
  	/// </summary>
  	public virtual void Import(List<ExportedItem> items)
    {
  		foreach(var importItem in items)
      {
        if (ParentIdField.IsEmpty() == false) 
          importItem.Data[ParentIdField] = ParentId.ToString();

        Create(importItem.Data).Import(importItem);
      }
  	}

    public virtual List<ExportedItem> Export()
    {
			// Exports children in Ordered order.
			return Ordered.Select(i => i.Export()).ToList();
		}
	}

	public abstract class OfItemsCategoryBase<
                              TKey,
                              TParent,
                              T,
                               TModel
                              >
		: OfItemsCategoryBase<
                          TKey,
                          TParent,
                          T
                          >
		where TParent : OfItem
		where T : OfItem
		where TModel : OfItemModel<T>
	{
		public OfItems<T, TModel> Master { get; }

    public OfItemsCategoryBase(
      TParent parent,
      OfItems<T, TModel> master,
      Func<TParent, TKey> parentKeyGetter,
      Func<T, TKey> childParentKeyGetter,
      Func<T, TKey> childIdGetter,
      Func<TKey,TKey> keyNormalizer = null)
    : base(
      parent,
      master,
      parentKeyGetter,
      childParentKeyGetter,
      childIdGetter,
      keyNormalizer)
		{
			Master = master;
		}

    /// <summary>
    /// Caches the highest list order handed out so far, so repeated creates skip rereading Ordered.
    /// </summary>
    private int? _LastListOrder;

    /// <summary>
    /// With no cache, it reads the ListOrderKey order of the last Ordered child, or 0 when there
    /// are none. If that child holds 7, creates get 8, then 9.
    /// </summary>
    private int LastListOrder()
    {
    	if (_LastListOrder.HasValue) return _LastListOrder.Value;

      if (Ordered.Length == 0) 
			{
      	_LastListOrder = 0;
		    return _LastListOrder.Value;
			}

			_LastListOrder = Ordered[Ordered.Length - 1].ListOrders.Get(ListOrderKey);
      return _LastListOrder.Value;
    }

    private int GetNextListOrder()
    {
      var order = LastListOrder() + 1;
      _LastListOrder = order;
      return order;
    }

    public virtual T Create(TModel itemData)
    {
    	var item = Master.Create(itemData);
			Lookup.TryAdd(item.Id, item);
      Lookups.OnCreate(item);

      // During cron jobs new items get no list order, and the cached last order is not advanced.
      if (WEBSITE.IsCronJob() == false) 
    	  item.ListOrders.Update(ListOrderKey, GetNextListOrder());

    	// Arrays are invalidated last, after the list order is set.
    	InvalidateArrays();
      return item;
    }

    public virtual void Update(T item, TModel data)
    {
      Master.Update(item, data);
      Lookups.OnUpdate(item);
    }

    public virtual Task<AsyncResult<T>> GetAsync(int id)
    {
      // A missing item gives a failed result with an empty error message.
      if ( Get(id, out var item) == false) return Task.FromResult(new AsyncResult<T>( string.Empty ));
      return Task.FromResult(new AsyncResult<T>(item));
  	}

  	public virtual Task<AsyncResult<T>> CreateAsync(TModel itemData)
    {
    	var item = Create(itemData);
    	if (item == null) return Task.FromResult(new AsyncResult<T>("failed to create item"));

  		return Task.FromResult(new AsyncResult<T>(item));
    }

    public virtual Task<AsyncResult> DeleteAsync(T item)
    {
      if (false == Delete(item, out var errorMessage)) return Task.FromResult(new AsyncResult(errorMessage));
      return Task.FromResult(AsyncResult.Success);
    }
  }
}
