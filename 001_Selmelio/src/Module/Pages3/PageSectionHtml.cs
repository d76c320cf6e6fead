namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The markup of a legacy page section: its anchor and its view's HTML, with the section's
    /// classes, styles and edit attributes at hand for the container template.
    /// </summary>
    public class PageSectionHtml
    {
        public PageSectionHtml(LegacyPageSection section)
        {
            Section = section;
        }

        private LegacyPageSection Section { get; }

        public string Classes => Section.HtmlClasses();

        public string Styles => Section.HtmlStyles();

        public string EditAttributes => Section.RightClickEdit();

        /// <summary>
        /// The section rendered on the page.
        /// </summary>
        public string ToHtml(Page page) => Section.ToHtml(page, Section.GetContainerTemplate());
    } // PageSectionHtml
}
