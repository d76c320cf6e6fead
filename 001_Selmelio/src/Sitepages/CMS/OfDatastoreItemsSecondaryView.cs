/*
 * Renders a page section as a list of primary records, each expanded into its secondary records.
 * The section's container template receives the concatenated primary HTML in its 'items'
 * placeholder. Each primary's own template receives its secondaries' HTML the same way before the
 * primary fills its own fields. The templates are loaded once per render into an HtmlTemplates
 * pair that every PrimaryItem and SecondaryItem call shares.
 */
using System.Text;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS;

public abstract class OfDatastoreItemsSecondaryView<TPrimary, TSecondary> : View 
    where TPrimary : OfItem
    where TSecondary : OfItem
{
    public abstract IEnumerable<TPrimary> PrimaryItems(PageSection section, Page page);
    public abstract IEnumerable<TSecondary> SecondaryItems(TPrimary parent);

    public OfDatastoreItemsSecondaryView(iWebsite website) : base(website) { }

    public virtual IEnumerable<TSecondary> Data(LibrarySection librarySection, Page page)
    {
        return null;
    }

    /// <summary>
    /// This view never reports a linked item.
    /// </summary>
    public override bool LinkedItem(PageSection section, out iOfItem result)
    {
        result = null;

        return false;
    }

    public virtual string PrimaryTemplate(PageSection pageSection)
    {
        return Template("primary");
    }

    public virtual string SecondaryTemplate(PageSection pageSection)
    {
        return Template("secondary");
    }

    private string ToHtml(PageSection section_, Page page, IEnumerable<TPrimary> primaryItems)
    {
        if (primaryItems == null)
        {
            return string.Empty;
        }

        // Only a LegacyPageSection is rendered; any other section type, like a null PrimaryItems
        // result, yields an empty string.
        LegacyPageSection section = section_ as LegacyPageSection;
        if (section == null)
        {
            return string.Empty;
        }

        HtmlTemplates templates = new HtmlTemplates(PrimaryTemplate(section), SecondaryTemplate(section));

        StringBuilder s = new StringBuilder();

        foreach (TPrimary primaryItem in primaryItems)
        {
            s.Append(PrimaryItem(templates, primaryItem));
        }

        string output = section.GetContainerTemplate().ReplacePlaceholder("items", s);

        output = section.ToHtml(output);
        output = output.ReplacePlaceholders(section.Data);

        return output;
    }

    public virtual string PrimaryItem(HtmlTemplates templates, TPrimary item)
    {
        // A null primary record contributes nothing. The result of SecondaryItems is enumerated
        // without a null check, so it has to return a sequence, possibly an empty one.
        if (item == null)
        {
            return string.Empty;
        }

        StringBuilder s = new StringBuilder();
        IEnumerable<TSecondary> secondaryItems = SecondaryItems(item);
        foreach (TSecondary secondaryItem in secondaryItems)
        {
            s.Append(SecondaryItem(templates, secondaryItem));
        }

        return item.ToHtml(templates.Primary.ReplacePlaceholder("items", s));
    }

    public virtual string SecondaryItem(HtmlTemplates templates, TSecondary item)
    {
        return item.ToHtml(templates.Secondary);
    }

    public override string ToHtml(PageSection section, Page page)
    {
        return ToHtml(section, page, PrimaryItems(section, page));
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
        // Draft mode clones only the primary records; the secondaries come from SecondaryItems
        // called with each clone and are rendered as returned.
        return ToHtml(section, page, PrimaryItems(section, page)?.Select(p => p.ToDraftClone()));
    }

    public class HtmlTemplates
    {
        public HtmlTemplates(string primary, string secondary)
        {
            Primary = primary;
            Secondary = secondary;
        }

        public string Primary { get; }
        public string Secondary { get; }
    }

}
