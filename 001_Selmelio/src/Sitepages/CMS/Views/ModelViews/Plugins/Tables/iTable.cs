namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

/// <summary>
/// A table plugin whose rows are items of type T, read through the request's filters and
/// described by the item configuration.
/// </summary>
public interface iTable<TRequest, T> : iTable<TRequest>
    where TRequest: class, iWebsiteRequest
    where T: class
{
    ItemConfiguration<T> ItemConfiguration { get; }

    /// <summary>
    /// The items that pass the filters posted with the request.
    /// </summary>
    IEnumerable<T> Items(TRequest req);
}
