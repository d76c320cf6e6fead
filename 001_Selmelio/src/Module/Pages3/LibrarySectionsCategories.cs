using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The categories that library containers are listed under (datastore
    /// "container-categories").
    /// </summary>
    public class LibrarySectionsCategories : OfItems<LibrarySectionsCategory>
    {
        public const string Spid = "container-categories";

        public LibrarySectionsCategories(API api) : base(api.WEBSITE, Spid)
        {
        }

        public override LibrarySectionsCategory CreateInstance(DatastoreItem datastoreItem) => new LibrarySectionsCategory(datastoreItem);
    } // LibrarySectionsCategories

    /// <summary>
    /// A category of library containers.
    /// </summary>
    public class LibrarySectionsCategory : OfItem
    {
        public LibrarySectionsCategory(DatastoreItem item) : base(item)
        {
        }
    } // LibrarySectionsCategory
}
