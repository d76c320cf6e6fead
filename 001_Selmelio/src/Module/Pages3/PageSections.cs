using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The sections of one page, in list order. They are kept in the shared sections store and
    /// matched to the page by "pageid".
    /// </summary>
    public class PageSections : OfItemChildren<Page, PageSection, PageSection.Model>
    {
        public PageSections(Page page) : base(page, page.API.Pages.Sections, "pageid", page.API.Pages.Sections.ByPageId)
        {
        }

        private API API => Parent.API;

        private object GetOrCreateLocker = new object();

        /// <summary>
        /// The sections of the page made from the library section, oldest first.
        /// </summary>
        public bool Get(LibrarySection librarySection, out PageSection[] sections)
        {
            sections = All
                .Where(s => s.SectionId == librarySection.Id || (s.Module.IsSameAs(librarySection.Module) && s.Section.IsSameAs(librarySection.Section)))
                .OrderBy(s => s.Id)
                .ToArray();

            return sections.Length > 0;
        }

        /// <summary>
        /// Gets the page's section made from the library section, or adds one.
        /// </summary>
        public PageSection GetOrCreate(LibrarySection librarySection)
        {
            if (Get(librarySection, out var sections))
            {
                return sections[0];
            }

            lock (GetOrCreateLocker)
            {
                if (Get(librarySection, out sections))
                {
                    return sections[0];
                }

                return Create(new PageSection.Model(Parent, librarySection));
            }
        }

        /// <summary>
        /// Gets the page's section made from the library section that shows the item, or adds
        /// one. A section that takes its item from the page is shared by all items.
        /// </summary>
        public PageSection GetOrCreate(LibrarySection librarySection, DatastoreItem datastoreItem)
        {
            if (datastoreItem == null || librarySection.UsesPageSpidId)
            {
                return GetOrCreate(librarySection);
            }

            lock (GetOrCreateLocker)
            {
                if (Get(librarySection, out var sections))
                {
                    var linked = sections.FirstOrDefault(s => s.SpidId == datastoreItem.Id && (s.ItemSpid.IsEmpty() || s.ItemSpid == datastoreItem.Datastore.Spid));
                    if (linked != null)
                    {
                        return linked;
                    }
                }

                return Create(new PageSection.Model(Parent, librarySection, datastoreItem));
            }
        }

        /// <summary>
        /// Same as <see cref="GetOrCreate(LibrarySection, DatastoreItem)"/> for a library section
        /// given by module and section name; fails when no such library section exists.
        /// </summary>
        public bool GetOrCreate(LibrarySection.Model librarySectionModel, DatastoreItem datastoreItem, out PageSection pageSection, out string errorMessage)
        {
            if (!API.LibrarySections.Get(librarySectionModel, out var librarySection))
            {
                pageSection = null;
                errorMessage = $"The container {librarySectionModel.Module}/{librarySectionModel.Section} was not found.";
                return false;
            }

            pageSection = GetOrCreate(librarySection, datastoreItem);
            if (pageSection == null)
            {
                errorMessage = $"The container {librarySectionModel.Module}/{librarySectionModel.Section} could not be added to page {Parent.Id}.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Gives the sections the list orders of their position in ids, first is 0. Ids of other
        /// pages' sections are skipped.
        /// </summary>
        public void UpdateListorders(IEnumerable<int> ids)
        {
            var index = 0;
            foreach (var id in ids)
            {
                if (!Get(id, out var section))
                {
                    continue;
                }

                section.ListOrders.Update(ListOrderKey, index);
                index++;
            }

            InvalidateArrays();
        }

        /// <summary>
        /// The page's sections in list order, in the form the page layout editor reads.
        /// </summary>
        public PageSection.Serializable[] ToSerializable() => Ordered.Select(s => s.ToSerializable()).ToArray();

        /// <summary>
        /// The page drops its cached output whenever its sections change.
        /// </summary>
        public override void OnInvalidateArrays()
        {
            base.OnInvalidateArrays();
            Parent.InvalidateHtml();
        }
    } // PageSections
}
