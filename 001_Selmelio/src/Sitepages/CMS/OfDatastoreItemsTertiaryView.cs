/*
 * Renders a three-level hierarchy of datastore items into a page section. ToHtml gets the primary
 * items for the section; each primary item renders its secondary items, and each secondary item
 * renders its tertiary items. At every level the children's joined markup goes into the parent
 * template's items placeholder before the parent fills in its own values. The templates and the
 * draft flag travel together in one HtmlTemplates object, so every level method receives the same
 * set.
 */
using Selmelio.Module.Pages3;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public abstract class OfDatastoreItemsTertiaryView<TPrimary, TSecondary, TTertiary> : View
		where TPrimary : OfItem
		where TSecondary : OfItem
		where TTertiary : OfItem
	{
        /// <summary>
        /// Immutable bundle of the level templates plus the draft flag. The four-template
        /// constructor is used by the four-level subclass; with the three-template one, Quadriary
        /// stays null.
        /// </summary>
        public class HtmlTemplates
        {
			public HtmlTemplates(string primary, string secondary, string tertiary, bool isDraft)
			{
				this.Primary = primary;
				this.Secondary = secondary;
				this.Tertiary = tertiary;
				this.IsDraft = isDraft;
			}

			public HtmlTemplates(string primary, string secondary, string tertiary, string quadriary, bool isDraft)
			{
				this.Primary = primary;
				this.Secondary = secondary;
				this.Tertiary = tertiary;
				this.Quadriary = quadriary;
				this.IsDraft = isDraft;
			}

			public string Primary { get; }
			public string Secondary { get; }
			public string Tertiary { get; }
			public string Quadriary { get; }
			public bool IsDraft { get; }
		}

		public abstract IEnumerable<TPrimary> PrimaryItems(PageSection section, Page page);

        public abstract IEnumerable<TSecondary> SecondaryItems(TPrimary parent);
		
        public abstract IEnumerable<TTertiary> TertiaryItems(TSecondary child);

        public OfDatastoreItemsTertiaryView(iWebsite website) : base(website) { }

		public virtual IEnumerable<TSecondary> Data(LibrarySection librarySection, Page page) { return null; }

		public virtual string PrimaryTemplate(PageSection pageSection) { return Template("primary"); }

        public virtual string SecondaryTemplate(PageSection pageSection) { return Template("secondary"); }

        public virtual string TertiaryTemplate(PageSection pageSection) { return Template("tertiary"); }

		public virtual string PrimaryItem(HtmlTemplates templates, TPrimary item)
		{
			StringBuilder builder = new StringBuilder();
			if (item == null) return WebsiteStringExtensions.ReplacePlaceholder(templates.Primary, "items", string.Empty);
			IEnumerable<TSecondary> secondaryItems = SecondaryItems(item);
			if (templates.IsDraft) secondaryItems = secondaryItems.Select(c => c.ToDraftClone());
			// For example, two primary items with three secondary items each lead to six
			// SecondaryItem calls, and the six results are joined into the two primary templates,
			// three per template.
			foreach (TSecondary child in secondaryItems)
			{
				builder.Append(SecondaryItem(templates, child));
			}

			return item.ToHtml(WebsiteStringExtensions.ReplacePlaceholder(templates.Primary, "items", builder));
		}

		public virtual string SecondaryItem(HtmlTemplates templates, TSecondary item)
		{
			StringBuilder builder = new StringBuilder();
			if (item == null) return WebsiteStringExtensions.ReplacePlaceholder(templates.Secondary, "items", string.Empty);
			IEnumerable<TTertiary> tertiaryItems = TertiaryItems(item);
			if (templates.IsDraft) tertiaryItems = tertiaryItems.Select(c => c.ToDraftClone());
			foreach (TTertiary child in tertiaryItems)
			{
				builder.Append(this.TertiaryItem(templates, child));
			}

			return item.ToHtml(WebsiteStringExtensions.ReplacePlaceholder(templates.Secondary, "items", builder));
		}

		/// <summary>
		/// Leaf level: the tertiary template gets only the item's own values; the four-level
		/// subclass overrides this to add children.
		/// </summary>
		public virtual string TertiaryItem(HtmlTemplates templates, TTertiary item)
		{
			if (item == null) return string.Empty;
			return item.ToHtml(templates.Tertiary);
		}

		public override string ToHtml(PageSection section, Page page)
		{
			HtmlTemplates templates = new HtmlTemplates(PrimaryTemplate(section), SecondaryTemplate(section), TertiaryTemplate(section), false);
			return ToHtml(section, page, templates);
		}

		public override string ToDraftHtml(PageSection section, Page page)
		{
            HtmlTemplates templates = new HtmlTemplates(PrimaryTemplate(section), SecondaryTemplate(section), TertiaryTemplate(section), true);
			return ToHtml(section, page, templates);
		}

        public string ToHtml(PageSection section, Page page, HtmlTemplates templates)
        {
			StringBuilder data = new StringBuilder();
			IEnumerable<TPrimary> primaryItems = PrimaryItems(section, page);
			if (primaryItems != null)
			{
				foreach (TPrimary item in primaryItems)
				{
					data.Append(PrimaryItem(templates, item));
				}
			}
            // With a null primary list, the empty builder is still put into the items placeholder
            // before the section fills the container.
            string html = section.GetContainerTemplate().ReplacePlaceholder("items", data);
            html = section.ToHtml(html);
            html = html.ReplacePlaceholders(section.Data);
            return html;
        }
    }
}
