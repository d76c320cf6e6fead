using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The sections of every page (datastore "pages-section"). Each record is built as the
    /// <see cref="PageSection"/> subclass named in its "typename" field; records without one are
    /// <see cref="LegacyPageSection"/>s.
    /// </summary>
    public class PagesSections : OfItemsAbstracts<PageSection, PageSection.Model>
    {
        public PagesSections(API api) : base(api.WEBSITE, PageSection.Spid, PageSection.TypeKey)
        {
            API = api;
            ByPageId = Lookups.CreateGroup(s => s.PageId);

            // A section updated in its editor or by the toggle column (each reaches the
            // collection's update) drops the cached output of its page.
            Subscribe(new OfItemOnCrud<PageSection>(s => { }, s => s.OnUpdate(null), ids => { }, s => { }, () => { }));
        }

        public API API { get; }

        /// <summary>
        /// Sections grouped by the id of their page.
        /// </summary>
        internal OfItemsLookupGroup<int> ByPageId { get; }

        public override System.Type GetDefaultType() => typeof(LegacyPageSection);

        /// <summary>
        /// The new section runs its own OnCreate, and its page drops its cached output.
        /// </summary>
        public override PageSection Create(PageSection.Model model)
        {
            var section = base.Create(model);
            if (section == null)
            {
                return null;
            }

            section.OnCreate();

            if (API.Pages.Get(section.PageId, out var page))
            {
                page.Invalidate();
            }

            return section;
        }

        /// <summary>
        /// Deletes the sections whose page no longer exists.
        /// </summary>
        public void RemoveNonExistantPages()
        {
            var orphans = All.Values.Where(s => !API.Pages.Get(s.PageId, out _)).ToArray();
            if (orphans.Length == 0)
            {
                return;
            }

            if (!Delete(orphans, out var errorMessage))
            {
                Logger.Important($"Removing {orphans.Length} sections of missing pages failed because {errorMessage}");
                return;
            }

            Logger.Important($"Removed {orphans.Length} sections of missing pages.");
        }
    } // PagesSections
}
