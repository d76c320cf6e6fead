/*
 * Collection of page templates. CreateFrom stores a new template linked to a page, then runs its
 * Update to clone the page's sections; the section collection is exposed lazily.
 */
#nullable enable
using Selmelio.Core;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS;
#nullable restore

namespace Selmelio.Module.Pages3
{
    public class Templates : Items<
        Template,
        Template.Model>
    {
        public Templates(API api) : base(api, "pages-templates")
        {
            _Sections = ApplicationExtensions.GetLazy(() => new TemplatesSections(API));
        }

        #region Sections
        private Lazy<TemplatesSections> _Sections { get; }
        public TemplatesSections Sections => _Sections.Value;
        #endregion Sections

        public override Template CreateInstance(DatastoreItem datastoreItem) => new Template(API, datastoreItem);

        public bool CreateFrom(Page page, string? name, out Template? template, out string? errorMessage)
        {
            Template.Model model = new Template.Model(page)
            {
                Name = name.OrDefault(page.Name),
            };
            // template is assigned before Update runs, so the caller receives it even when false
            // is returned because the source page was not found.
            template = API.Templates.Create(model);
            return template.Update(out errorMessage);
        }
    }
}
