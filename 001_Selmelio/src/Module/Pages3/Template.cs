#nullable enable
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
#nullable restore

namespace Selmelio.Module.Pages3
{
    public class Template : Item
    {
        public const string Spid = "pages-templates";

        public Template(API api, DatastoreItem item) : base(api, item)
        {
            _Sections = ApplicationExtensions.GetLazy(() => new TemplateSections(this));
        }

        /// <summary>
        /// Id of the page that was cloned to create this template.
        /// </summary>
        public int PageId => Data.Get<int>("pageid");



        #region Sections
        private Lazy<TemplateSections> _Sections { get; }
        public TemplateSections Sections => _Sections.Value;
        #endregion Sections



        public void Update()
        {
            Update(out _);
        }

        /// <summary>
        /// Returns false with a message only when the source page is missing; otherwise clones are
        /// created or refreshed and stale ones removed.
        /// </summary>
        public bool Update(out string? errorMessage)
        {
            if (API.Pages.Get(PageId, out var page) == false)
            {
                errorMessage = "The original page that this template was created from could not be found.";
                return false;
            }

            // Ensure each of the pages sections have clones.
            foreach (PageSection pageSection in page.PageSections.Ordered)
            {
                // Runs in the page's section order, so new clones are created in that order.
                Sections.CreateOrUpdate(pageSection);
            }
            // Ensure that sections added to the template will show up on the next query.
            Sections.ClearCache();

            // Delete sections that are no longer part of the original page.
            foreach (TemplateSection templateSection in Sections.All.ToArray())
            {
                // Checks against all page sections, not only ordered ones, so a section kept on
                // the page is never deleted from the template.
                if (page.PageSections.All.Any(ps => ps.Id == templateSection.PageSectionId) == false)
                {
                    Sections.Delete(templateSection, out _);
                }
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Adds every template section to the page in template order; the template is not re-synced
        /// first, so it installs whatever the last Update left.
        /// </summary>
        public void InstallTo(Page page)
        {
            // Iterate the sections present in the latest version of the template.
            foreach (var ts in Sections.Ordered)
            {
                ts.AddTo(page);
            }
        }

        public class Model : OfItemData<Template>
        {
            public Model() { }
            public Model(Page page)
            {
                Name = page.Name;
                PageId = page.Id;
            }
            [JsonProperty("name")]
            public string Name { get; set; } = null!;
            [JsonProperty("pageid")]
            public int PageId { get; set; } = 0;
        }
    }
}
