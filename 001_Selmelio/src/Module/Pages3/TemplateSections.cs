/*
 * Holds one template's section clones. Template.Update calls CreateOrUpdate for each page section,
 * which updates the clone found through the PageSectionId lookup or creates a new one.
 */
using Selmelio.Sitepages.CMS;
using System.Linq.Expressions;

namespace Selmelio.Module.Pages3
{
    public class TemplateSections : OfItemChildren<
        Template,
        TemplateSection,
        TemplateSection.Model>
    {
        private object CreateOrUpdateLocker = new object();

        public TemplateSections(Template parent) : base(parent, parent.API.Templates.Sections, "templateid", parent.API.Templates.Sections.ByTemplateId)
        {
            ByPageSectionId = Lookups.Create(i => i.PageSectionId);
        }

        OfItemsLookup<int> ByPageSectionId { get; }

        public TemplateSection CreateOrUpdate(PageSection pageSection)
        {
            TemplateSection.Model model = new TemplateSection.Model(Parent, pageSection);

            // The unlocked check skips the lock when a clone already exists. The check is repeated
            // inside the lock because another caller on this instance may have created the clone
            // in between.
            if (this.ByPageSectionId.TryGetValue(pageSection.Id, out var existingItem))
            {
                Update(existingItem, model);
                return existingItem;
            }

            lock (CreateOrUpdateLocker)
            {
                if (this.ByPageSectionId.TryGetValue(pageSection.Id, out existingItem))
                {
                    Update(existingItem, model);
                    return existingItem;
                }
                return Create(model);
            }
        }
    }
}
