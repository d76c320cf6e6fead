/*
 * Extends the three-level view with a fourth level: each tertiary item renders its own quadriary
 * children, using the quadriary template, into the tertiary template's items placeholder. Both
 * page entry points build a template set that includes the quadriary template and pass it to the
 * base class's shared ToHtml. That method walks the primary, secondary and tertiary levels and
 * reaches this class through the overridden TertiaryItem.
 */
using Selmelio.Module.Pages3;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public abstract class OfDatastoreItemsTertiaryView<TPrimary, TSecondary, TTertiary, TQuadriary> : OfDatastoreItemsTertiaryView<TPrimary, TSecondary, TTertiary>
		where TPrimary : OfItem
		where TSecondary : OfItem
		where TTertiary : OfItem
		where TQuadriary : OfItem
	{
		public abstract IEnumerable<TQuadriary> QuadriaryItems(TTertiary child);

		public OfDatastoreItemsTertiaryView(iWebsite website) : base(website) { }

		public virtual string QuadriaryTemplate(PageSection pageSection) { return Template("quadriary"); }

		public override string TertiaryItem(HtmlTemplates templates, TTertiary item)
		{
			if (item == null) return WebsiteStringExtensions.ReplacePlaceholder(templates.Tertiary, "items", string.Empty);
			StringBuilder quadriaryItem = new StringBuilder();
			IEnumerable<TQuadriary> quadriaryItems = QuadriaryItems(item);
			// In draft mode the quadriary items are swapped for draft clones as they are
			// enumerated, the same way the base handles the levels above.
			if (templates.IsDraft) quadriaryItems = quadriaryItems.Select(c => c.ToDraftClone());
			foreach (TQuadriary q in quadriaryItems)
			{
				quadriaryItem.Append(this.QuadriaryItem(templates, q));
			}

			return item.ToHtml(WebsiteStringExtensions.ReplacePlaceholder(templates.Tertiary, "items", quadriaryItem));
		}

		public virtual string QuadriaryItem(HtmlTemplates templates, TQuadriary item)
		{
			if (item == null) return string.Empty;
			return item.ToHtml(templates.Quadriary);
		}

		public override string ToHtml(PageSection section, Page page)
		{
			HtmlTemplates templates = new HtmlTemplates(this.PrimaryTemplate(section), this.SecondaryTemplate(section), this.TertiaryTemplate(section), this.QuadriaryTemplate(section), false);
			return ToHtml(section, page, templates);
		}

		public override string ToDraftHtml(PageSection section, Page page)
		{
			HtmlTemplates templates = new HtmlTemplates(this.PrimaryTemplate(section), this.SecondaryTemplate(section), this.TertiaryTemplate(section), this.QuadriaryTemplate(section), true);
			return ToHtml(section, page, templates);
		}
	}
}
