/*
 * Renders a page section from one parent record and two to five flat lists of related records.
 * Each larger generic arity adds one abstract DataN method and one list, which is rendered with
 * the view's 'itemN' template and substituted into the 'itemsN' placeholder. The two-list class
 * does the core work: it fills items1 and items2 into the section container template, lets the
 * parent render that template, then applies the section wrapper and the section data. Each larger
 * arity first calls the next smaller bool ToHtml overload and then substitutes its own list into
 * the finished output, so a missing parent stops the whole chain.
 */
using System.Text;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS;

/// <summary>
/// Base arity: Parent supplies the record, and Data1 and Data2 supply its two lists.
/// </summary>
public abstract class OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2> : View where TParentType : OfItem
    where TItemType1 : OfItem
    where TItemType2 : OfItem
{
    public abstract TParentType Parent(PageSection section, Page page);

    public abstract IEnumerable<TItemType1> Data1(TParentType parent);

    public abstract IEnumerable<TItemType2> Data2(TParentType parent);

    public OfDatastoreItemsParentView(iWebsite website) : base(website) { }

    /// <summary>
    /// Looks up the section's page by PageId to call Parent; the as-cast turns a parent that is not
    /// an iOfItem into null, which reports no linked item.
    /// </summary>
    public override bool LinkedItem(PageSection section, out iOfItem result)
    {
        result = Parent(section, WEBSITE.PagesAPI().Pages.Get(section.PageId)) as iOfItem;

        return result != null;
    }

    /// <summary>
    /// Shared by every arity: concatenates record.ToHtml(itemTemplate) for each non-null record in
    /// order; a null list, an empty list or a list of only nulls gives an empty builder, so the
    /// placeholder is replaced with nothing.
    /// </summary>
    internal StringBuilder ItemHtmls<T>(IEnumerable<T> records, string itemTemplate) where T : OfItem
    {
        StringBuilder s = new StringBuilder();

        if (records != null) {
            foreach (var record in records) {
                if (record != null) {
                    s.Append(record.ToHtml(itemTemplate));
                }
            }
        }

        return s;
    }

    public override string ToHtml(PageSection section, Page page)
    {
		// Data1 and Data2 run before the null check in the bool ToHtml, so implementations receive
		// a null parent when Parent finds none and have to handle that.
		var parent = Parent(section, page);

        if (ToHtml(section, page, parent, Data1(parent), Data2(parent), out string html)) {
            return html;
        }

		return string.Empty;
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        // Draft mode clones the parent and every record; the null-conditional operators pass a
        // null parent or a null list through unchanged, and the lazy Select clones each record
        // only when ItemHtmls reaches it.
        if (ToHtml(section, page, 
		    parent?.ToDraftClone(),
		    Data1(parent)?.Select(p=>p.ToDraftClone()), 
		    Data2(parent)?.Select(p=>p.ToDraftClone()), 
		    out string html)) {
            return html;
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns false with a null output when there is no parent, after logging the module, section
    /// and section SpidId; the callers in this file turn that result into an empty string.
    /// </summary>
    public bool ToHtml(PageSection section, Page page, 
        TParentType parent, IEnumerable<TItemType1> items1, IEnumerable<TItemType2> items2, out string output)
    {
        if (parent == null) {
            Logger.Important($"Could not get parent item.  module={Module}, section={Section}, spidid={section.SpidId}");
            output = null;
            return false;
        }

        // The item lists are substituted into the container template first, and parent.ToHtml then
        // renders over the combined text, item HTML included.
        output = parent.ToHtml(
            section.GetContainerTemplate()
                .ReplacePlaceholder("items1", ItemHtmls(items1, Template("item1")))
                .ReplacePlaceholder("items2", ItemHtmls(items2, Template("item2"))));

        // The section wrapper and then the section.Data placeholders are applied to the whole
        // output.
        output = section.ToHtml(output);
        output = output.ReplacePlaceholders(section.Data);

        return true;
    }

	/// <summary>
	/// Library-section and raw-data rendering are not supported by this view: both overloads always
	/// log and return an empty string unless a subclass overrides them.
	/// </summary>
	public override string ToHtml(LibrarySection section, Page page)
	{
		Logger.Important("Data(LibrarySection section, Page page) returned null.  You need to override this method with something meaningful.");
		return string.Empty;
	}

	public override string ToHtml(Selmelio.Core.iDict sectionData, Page page)
	{
		Logger.Important("Data(iDict section, Page page) returned null.  You need to override this method with something meaningful.");
		return string.Empty;
	}

}

/// <summary>
/// Adds a third list; both render paths are overridden to call the extended bool ToHtml with Data3.
/// </summary>
public abstract class OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2, TItemType3> : OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2> 
    where TParentType : OfItem
    where TItemType1 : OfItem
    where TItemType2 : OfItem
    where TItemType3 : OfItem
{
    public abstract IEnumerable<TItemType3> Data3(TParentType parent);

    public OfDatastoreItemsParentView(iWebsite website) : base(website) { }

    public override string ToHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        if (ToHtml(section, page, parent, Data1(parent), Data2(parent), Data3(parent), out string html)) {
            return html;
        }

		return string.Empty;
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        if (ToHtml(section, page, 
		    parent?.ToDraftClone(),
		    Data1(parent)?.Select(p=>p.ToDraftClone()), 
		    Data2(parent)?.Select(p=>p.ToDraftClone()), 
		    Data3(parent)?.Select(p=>p.ToDraftClone()), 
		    out string html)) {
            return html;
        }

        return string.Empty;
    }

    public bool ToHtml(PageSection section, Page page, 
        TParentType parent, IEnumerable<TItemType1> items1, IEnumerable<TItemType2> items2, IEnumerable<TItemType3> items3, out string output)
    {
        // Delegates to the two-list overload, which returns false on a missing parent. 'items3' is
        // substituted afterwards into the already wrapped output, so unlike items1 and items2, its
        // HTML does not pass through parent.ToHtml, section.ToHtml or section.Data. The 'items3'
        // placeholder therefore has to survive those steps.
        if (!ToHtml(section, page, parent, items1, items2, out output)) {
            return false;
        }

        output = output.ReplacePlaceholder("items3", ItemHtmls(items3, Template("item3")));

        return true;
    }

	
}

public abstract class OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2, TItemType3, TItemType4> : OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2, TItemType3> 
    where TParentType : OfItem
    where TItemType1 : OfItem
    where TItemType2 : OfItem
    where TItemType3 : OfItem
    where TItemType4 : OfItem
{
    public abstract IEnumerable<TItemType4> Data4(TParentType parent);

    public OfDatastoreItemsParentView(iWebsite website) : base(website) { }


    public override string ToHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        if (ToHtml(section, page, parent, Data1(parent), Data2(parent), Data3(parent), Data4(parent), out string html)) {
            return html;
        }

		return string.Empty;
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        if (ToHtml(section, page, 
		    parent?.ToDraftClone(),
		    Data1(parent)?.Select(p=>p.ToDraftClone()), 
		    Data2(parent)?.Select(p=>p.ToDraftClone()), 
		    Data3(parent)?.Select(p=>p.ToDraftClone()), 
		    Data4(parent)?.Select(p=>p.ToDraftClone()), 
		    out string html)) {
            return html;
        }

        return string.Empty;
    }

    public bool ToHtml(PageSection section, Page page, 
		TParentType parent, 
		IEnumerable<TItemType1> items1, 
		IEnumerable<TItemType2> items2, 
		IEnumerable<TItemType3> items3, 
		IEnumerable<TItemType4> items4, 
		out string output)
    {
        // The same chaining one level up: the three-list overload runs first, then 'items4' is
        // replaced in its finished output.
        if (!ToHtml(section, page, parent, items1, items2, items3, out output)) {
            return false;
        }

        output = output.ReplacePlaceholder("items4", ItemHtmls(items4, Template("item4")));

        return true;
    }

}

public abstract class OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2, TItemType3, TItemType4, TItemType5> : OfDatastoreItemsParentView<TParentType, TItemType1, TItemType2, TItemType3, TItemType4> 
    where TParentType : OfItem
    where TItemType1 : OfItem
    where TItemType2 : OfItem
    where TItemType3 : OfItem
    where TItemType4 : OfItem
    where TItemType5 : OfItem
{
    public abstract IEnumerable<TItemType5> Data5(TParentType parent);

	public OfDatastoreItemsParentView(iWebsite website) : base(website) { }

	
    public override string ToHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        if (ToHtml(section, page, parent, Data1(parent), Data2(parent), Data3(parent), Data4(parent), Data5(parent), out string html)) {
            return html;
        }

		return string.Empty;
    }

    public override string ToDraftHtml(PageSection section, Page page)
    {
		var parent = Parent(section, page);

        if (ToHtml(section, page, 
		    parent?.ToDraftClone(),
		    Data1(parent)?.Select(p=>p.ToDraftClone()), 
		    Data2(parent)?.Select(p=>p.ToDraftClone()), 
		    Data3(parent)?.Select(p=>p.ToDraftClone()), 
		    Data4(parent)?.Select(p=>p.ToDraftClone()), 
		    Data5(parent)?.Select(p=>p.ToDraftClone()), 
		    out string html)) {
            return html;
        }

        return string.Empty;
    }

    public bool ToHtml(PageSection section, Page page, 
		TParentType parent, 
		IEnumerable<TItemType1> items1, 
		IEnumerable<TItemType2> items2, 
		IEnumerable<TItemType3> items3, 
		IEnumerable<TItemType4> items4, 
		IEnumerable<TItemType5> items5, 
		out string output)
    {
        // Five lists resolve in this order: items1 and items2 in the container template, then
        // items3, items4 and items5, each on the output of the level before. A missing parent
        // returns false from the innermost call, and every level then returns false without
        // substituting.
        if (!ToHtml(section, page, parent, items1, items2, items3, items4, out output)) {
            return false;
        }

        output = output.ReplacePlaceholder("items5", ItemHtmls(items5, Template("item5")));

        return true;
    }

}
