/*
 * Base class that mirrors a paged remote source into a local item table, matching items by a
 * source id. Sync refreshes local state, downloads pages until a short page or a failed fetch,
 * creates or updates an item for each downloaded entry, then deletes local items that did not come
 * from this run, unless a fetch failed. Subclasses supply page size, page fetching, source id
 * extraction and conversion to models, and may hook OnSyncCompleted.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;

namespace Selmelio.Sitepages.CMS;

public abstract class OfItemsSyncable<T, TModel, TDTOItem> : OfItems<T, TModel> where T : OfItem where TModel : OfItemModel<T> where TDTOItem : ISyncableItem
{
    protected bool IsDebugEnabled { get; set; }

    public OfItems<T>.OfItemsLookup<string> BySourceId { get; }

    public OfItemsSyncable(iWebsite website, string tableName) : base(website, tableName)
    {
        // The lookup indexes local items by the source id the subclass extracts, and is what
        // Sync(data) uses to choose create or update.
        BySourceId = Lookups.Create(GetSourceId);
    }

    protected void LogDebug(string text)
    {
        if (IsDebugEnabled)
        {
            // Debug messages are logged at Important level, and only while IsDebugEnabled is set.
            Logger.Important(text);
        }
    }

    protected abstract int GetItemsPerPage();

    protected abstract string GetSourceId(T item);

    protected abstract Task<AsyncResult<TDTOItem[]>> FetchPage(int page);

    protected abstract TModel ToModel(TDTOItem item);

    public virtual async Task<AsyncResult> Sync()
    {
        LogDebug("[Sync] Started");

        // Local items and the source id lookup are reloaded first so matching sees the current
        // table.
        Refresh();

        BySourceId.Invalidate();

        List<TDTOItem> downloadedItems = new List<TDTOItem>();

        bool isDownloadFinished = false;

        string errorMessage = null;

        int pageNumber = 0;

        int itemsPerPage = GetItemsPerPage();

        bool fDeleteOrphans = true;

        AsyncResult<TDTOItem[]> failedFetch = null;

        while (!isDownloadFinished)
        {
            LogDebug($"Downloading page: {pageNumber}");

            AsyncResult<TDTOItem[]> pageResponse = await FetchPage(pageNumber);

            if (!pageResponse)
            {
                // A failed page stops downloading and turns off orphan deletion, since items on
                // unread pages would otherwise be deleted; items already downloaded are still
                // synced.
                fDeleteOrphans = false;

                isDownloadFinished = true;

                failedFetch = pageResponse;
            }
            else
            {
                // A page shorter than the page size ends the loop; with 100 per page, pages of
                // 100, 100 and 37 mean three fetches, while an exactly full last page needs one
                // more fetch that returns fewer items.
                if (pageResponse.Data.Length < itemsPerPage)
                {
                    isDownloadFinished = true;

                    LogDebug("Downloading finished.");
                }

                downloadedItems.AddRange(pageResponse.Data);

                pageNumber++;
            }
        }

        LogDebug($"[Sync] {downloadedItems.Count} items downloaded");

        Dictionary<int, T> processedItems = new Dictionary<int, T>();

        foreach (TDTOItem data in downloadedItems)
        {
            AsyncResult<T> syncResult = Sync(data);

            if (syncResult)
            {
                // Only entries that synced successfully are kept, keyed by local id, and these
                // define which local items survive.
                processedItems[syncResult.Data.Id] = syncResult.Data;
            }
        }

        LogDebug($"[Sync] {processedItems.Count} items processed");
        
        if (!errorMessage.IsEmpty())
        {
            Logger.Important("[Sync] Failed because " + errorMessage);

            return new AsyncResult(errorMessage);
        }

        if (fDeleteOrphans)
        {
            // Any local item not created or updated in this run is deleted, including items whose
            // entry was rejected for a missing source id.
            Delete(All.Values.Where(i => !processedItems.ContainsKey(i.Id)).ToArray(), out _);
        }

        AsyncResult onSyncCompletedResult = await OnSyncCompleted();

        if (!onSyncCompletedResult)
        {
            LogDebug($"[Sync] Finished but OnSyncCompleted failed because {onSyncCompletedResult.ErrorMessage}");

            // A failed completion hook is returned in preference to a failed fetch.
            return onSyncCompletedResult;
        }

        LogDebug($"[Sync] Finished");

        if (failedFetch != null)
        {
            return failedFetch;
        }

        return AsyncResult.Success;
    }

    public AsyncResult<T> Sync(TDTOItem data)
    {
        string sourceId = data.SourceId();

        if (sourceId.IsEmpty())
        {
            LogDebug($"[Sync] No source id item={Newtonsoft.Json.JsonConvert.SerializeObject(data)}");

            return new AsyncResult<T>($"[Sync] No source id item={Newtonsoft.Json.JsonConvert.SerializeObject(data)}");
        }

        // A source id of "0" is rejected like a missing one, so no item is created for it.
        if (sourceId == "0")
        {
            return new AsyncResult<T>($"[Sync] sourceId == \"0\"");
        }

        TModel model = ToModel(data);

        T item;

        if (!BySourceId.TryGetValue(sourceId, out item))
        {
            try
            {
                // Creation errors are caught and returned as a failed result, so one bad entry
                // does not stop the rest of the sync.
                item = Create(model);
            }
            catch (Exception e)
            {
                LogDebug("[Sync] Error creating item: " + e.Message);

                return new AsyncResult<T>(e.Message);
            }
        }
        else
        {
            Update(item, model);
        }

        return new AsyncResult<T>(item);
    }

    protected virtual Task<AsyncResult> OnSyncCompleted()
    {
        return Task.FromResult(AsyncResult.Success);
    }
}
