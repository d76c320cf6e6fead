using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Represents a page that is associated with a datastore item. This allows a
    /// website create a new page for a datastore item by filling out a template
    /// (section) with the content of the datastore item.
    /// </summary>
    public class DatastoreItemAttachedPage
    {
        private bool IsPublishing;
        private DatastoreItem DatastoreItem { get; }
        private iWebsite WEBSITE => API.WEBSITE;
        private API API { get; }
        /// <summary>
        /// Settings are read from the item's datastore on each access.
        /// </summary>
        private DatastorePageSettings Settings => DatastoreItem.Datastore.PageSettings();
        public const string PagesTable = "sitepages";

        public DatastoreItemAttachedPage(API api, DatastoreItem datastoreItem)
        {
            API = api;
            DatastoreItem = datastoreItem;
            // The page lookup is deferred and cached; it runs on first access to Page, using Id.
            _Page = new Cached<Page>(() => WEBSITE.PagesAPI().Pages.Get(Id));
        }

        /// <summary>
        /// The page id comes from the item data field named in the datastore's page settings, not
        /// from the item's own Id.
        /// </summary>
        public int Id => DatastoreItem.Data.Get<int>(Settings.IdField);
        private Cached<Page> _Page { get; }
        public Page Page => _Page.Value;

        /// <summary>
        /// Same as the overload below, with the message discarded.
        /// </summary>
        public bool Publish()
        {
            if (!Publish(out StringBuilder _))
            {
                return false;
            }
            return true;
        }

        public bool Publish(out StringBuilder errorMessage)
        {
            // Rejects a second publish on the same instance while one is running; the flag is
            // cleared on both the failure and the success path.
            if (IsPublishing)
            {
                errorMessage = new StringBuilder("Already publishing.");
                return false;
            }
            IsPublishing = true;
            if (!DatastoreItemPagePublisher.Publish(API, DatastoreItem, out string em))
            {
                IsPublishing = false;
                errorMessage = new StringBuilder(em);
                return false;
            }
            IsPublishing = false;
            errorMessage = null;
            return true;
        }
    }
}
