/*
 * Stores all template sections, with ByTemplateId grouping them by owning template;
 * TemplateSections passes that group to its base to list one template's sections.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using System.Linq.Expressions;

namespace Selmelio.Module.Pages3
{
    public class TemplatesSections : Items<
        TemplateSection,
        TemplateSection.Model>
    {
        public TemplatesSections(API api) : base(api, "pages-templates-sections")
        {
            ByTemplateId = Lookups.CreateGroup(i => i.TemplateId);
        }

        internal OfItemsLookupGroup<int> ByTemplateId { get; }

        public override TemplateSection CreateInstance(DatastoreItem datastoreItem) => new TemplateSection(API, datastoreItem);
    }
}
