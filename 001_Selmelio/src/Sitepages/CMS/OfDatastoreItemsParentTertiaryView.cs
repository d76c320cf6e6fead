/*
 * Renders a page section as a nested tree of datastore items: one parent record for the section,
 * that record's secondary records, each secondary's tertiary records and, in the four-type
 * subclass, each tertiary's quadriary records. Each level renders its children first and
 * concatenates their HTML into the 'items' placeholder of its own template. It then lets the item
 * fill the rest of that template, so the HTML is built from the bottom up. One HtmlTemplates
 * object carries the templates and the draft flag down every call, and in draft mode each child
 * sequence is mapped to draft clones before it is rendered.
 */
using System.Text;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS;

/// <summary>
/// Adds a fourth level by overriding TertiaryItem, so a tertiary item's template receives the
/// rendered quadriary items instead of being rendered alone; ToHtml and ToDraftHtml are overridden
/// only to build templates that include the quadriary one.
/// </summary>
public abstract class OfDatastoreItemsParentTertiaryView<TParent, TSecondary, TTertiary, TQuadriary> : OfDatastoreItemsParentTertiaryView<TParent, TSecondary, TTertiary>
    where TParent : OfItem
    where TSecondary : OfItem
    where TTertiary : OfItem
    where TQuadriary : OfItem
{
    /// <summary>
    /// Called once per tertiary item with its whole ancestor chain; in draft mode the secondary and
    /// tertiary arguments are the draft clones made by the levels above, while the parent is the
    /// record ParentItem returned.
    /// </summary>
    public abstract IEnumerable<TQuadriary> QuadriaryItems(TParent parent, TSecondary secondary, TTertiary child);

    public OfDatastoreItemsParentTertiaryView(iWebsite website): base(website)
    {
    }

    /// <summary>
    /// The default ignores the section and loads the template named 'quadriary'.
    /// </summary>
    public virtual string QuadriaryTemplate(PageSection pageSection)
    {
        return Template("quadriary");
    }

    public override string TertiaryItem(HtmlTemplates templates, TParent parent, TSecondary secondary, TTertiary item)
    {
        StringBuilder s = new StringBuilder();

        // Select is lazy, so each quadriary record is cloned only as the loop reaches it, and the
        // sequence is enumerated once.
        IEnumerable<TQuadriary> quadriaryItems = QuadriaryItems(parent, secondary, item);
        if (templates.IsDraft)
        {
            quadriaryItems = quadriaryItems.Select(p => p.ToDraftClone());
        }
        foreach (TQuadriary quadriaryItem in quadriaryItems)
        {
            s.Append(QuadriaryItem(templates, quadriaryItem));
        }

        // The quadriary HTML goes into the tertiary template's 'items' placeholder before
        // item.ToHtml fills the tertiary item's own fields; for example, three quadriary records
        // give three concatenated QuadriaryItem outputs in that slot.
        return item.ToHtml(templates.Tertiary.ReplacePlaceholder("items", s));
    }

    public virtual string QuadriaryItem(HtmlTemplates templates, TQuadriary item)
    {
        return item.ToHtml(templates.Quadriary);
    }

    public override string ToHtml(PageSection section, Page page)
    {
        // Uses the five-argument constructor, because TertiaryItem above reads templates.Quadriary
        // through QuadriaryItem and the base ToHtml would leave it null.
        HtmlTemplates templates = new HtmlTemplates(
            section.GetContainerTemplate(), 
            SecondaryTemplate(), 
            TertiaryTemplate(), 
            QuadriaryTemplate(section), 
            false);

        return ToHtml(section, page, templates);
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
        // Same templates as ToHtml, but with IsDraft set, which makes every level below render
        // draft clones.
        HtmlTemplates templates = new HtmlTemplates(
            section.GetContainerTemplate(), 
            SecondaryTemplate(), 
            TertiaryTemplate(),
            QuadriaryTemplate(section),
            true);

        return ToHtml(section, page, templates);
    }
}
/// <summary>
/// Three-level renderer: ParentItem, SecondaryItems and TertiaryItems supply the records, and the
/// virtual PrimaryItem, SecondaryItem and TertiaryItem methods form the recursion, which can be
/// overridden one level at a time.
/// </summary>
public abstract class OfDatastoreItemsParentTertiaryView<TParent, TSecondary, TTertiary> : View where TParent : OfItem
    where TSecondary : OfItem
    where TTertiary : OfItem
{
    /// <summary>
    /// Immutable bundle passed unchanged through every level of one render; Quadriary stays null
    /// when the three-template constructor is used.
    /// </summary>
    public class HtmlTemplates
    {
        public HtmlTemplates(string primary, string secondary, string tertiary, bool isDraft)
        {
            Primary = primary;
            Secondary = secondary;
            Tertiary = tertiary;
            IsDraft = isDraft;
        }

        public HtmlTemplates(string primary, string secondary, string tertiary, string quadriary, bool isDraft)
        {
            Primary = primary;
            Secondary = secondary;
            Tertiary = tertiary;
            Quadriary = quadriary;
            IsDraft = isDraft;
        }

        public string Primary { get; }
        public string Secondary { get; }
        public string Tertiary { get; }
        public string Quadriary { get; }
        public bool IsDraft { get; }
    }

    public abstract TParent ParentItem(PageSection section, Page page);
    public abstract IEnumerable<TSecondary> SecondaryItems(TParent parent);
    public abstract IEnumerable<TTertiary> TertiaryItems(TParent parent, TSecondary child);

    public OfDatastoreItemsParentTertiaryView(iWebsite website) : base(website) { }

    public virtual IEnumerable<TSecondary> Data(LibrarySection librarySection, Page page)
    {
        return null;
    }

    /// <summary>
    /// Resolves the section's page by PageId to call ParentItem; the as-cast turns a parent that is
    /// not an iOfItem into null, which reports no linked item.
    /// </summary>
    public override bool LinkedItem(PageSection section, out iOfItem result)
    {
        result = ParentItem(section, WEBSITE.PagesAPI().Pages.Get(section.PageId)) as iOfItem;

        return result != null;
    }

    public virtual string SecondaryTemplate()
    {
        return Template("secondary");
    }

    public virtual string TertiaryTemplate()
    {
        return Template("tertiary");
    }

    public virtual string PrimaryItem(HtmlTemplates templates, TParent item)
    {
        StringBuilder s = new StringBuilder();

        // SecondaryItems and each SecondaryItem call get the record ParentItem returned, even in
        // draft mode, where only the final rendering below uses a clone. For example, a parent
        // with two secondaries of three tertiaries each gives two SecondaryItem calls and six
        // TertiaryItem calls, all concatenated into the primary template's 'items' slot.
        IEnumerable<TSecondary> secondaryItems = SecondaryItems(item);
        if (templates.IsDraft)
        {
            secondaryItems = secondaryItems.Select(p => p.ToDraftClone());
        }
        foreach (TSecondary secondaryItem in secondaryItems)
        {
            s.Append(SecondaryItem(templates, item, secondaryItem));
        }

        return (templates.IsDraft ? item.ToDraftClone() : item).ToHtml(templates.Primary.ReplacePlaceholder("items", s));
    }

    public virtual string SecondaryItem(HtmlTemplates templates, TParent parent, TSecondary item)
    {
        StringBuilder s = new StringBuilder();
        // When drafting, item is already the draft clone here, so TertiaryItems receives the
        // clone.
        IEnumerable<TTertiary> tertiaryItems = TertiaryItems(parent, item);
        if (templates.IsDraft)
        {
            tertiaryItems = tertiaryItems.Select(p => p.ToDraftClone());
        }
        foreach (TTertiary tertiaryItem in tertiaryItems)
        {
            s.Append(TertiaryItem(templates, parent, item, tertiaryItem));
        }

        return item.ToHtml(templates.Secondary.ReplacePlaceholder("items", s));
    }

    /// <summary>
    /// Leaf level: renders the tertiary template with no nested items; the four-type subclass
    /// overrides this to add them.
    /// </summary>
    public virtual string TertiaryItem(HtmlTemplates templates, TParent parent, TSecondary secondary, TTertiary item)
    {
        return item.ToHtml(templates.Tertiary);
    }

    public override string ToHtml(PageSection section, Page page)
    {
        HtmlTemplates templates = new HtmlTemplates(section.GetContainerTemplate(), SecondaryTemplate(), TertiaryTemplate(), false);

        return ToHtml(section, page, templates);
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
        HtmlTemplates templates = new HtmlTemplates(section.GetContainerTemplate(), SecondaryTemplate(), TertiaryTemplate(), true);

        return ToHtml(section, page, templates);
    }

    public string ToHtml(PageSection section, Page page, HtmlTemplates templates)
    {
        // A section without its parent record renders nothing, as the parent views do.
        TParent item= ParentItem(section, page);
        if (item == null)
        {
            return string.Empty;
        }

        string output = PrimaryItem(templates, item);

        // These steps run in this order: the nested item HTML is built first, the section then
        // wraps it, and finally section.Data placeholders are replaced across the whole result,
        // including any left in child templates.
        output = section.ToHtml(output);
        output = output.ReplacePlaceholders(section.Data);

        return output;
    }

    /// <summary>
    /// Renders a given parent outside any page section: it uses the view's default Template() as
    /// the primary template, never drafts, skips the section wrapper and section data, and only
    /// replaces the 'section' placeholder with Section.
    /// </summary>
    public string GetHtml(TParent primaryItem)
    {
        HtmlTemplates templates = new HtmlTemplates(Template(), SecondaryTemplate(), TertiaryTemplate(), false);

        return PrimaryItem(templates, primaryItem).ReplacePlaceholder("section", Section);
    }
}
