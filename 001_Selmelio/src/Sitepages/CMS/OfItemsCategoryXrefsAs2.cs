/*
 * Ties a parent to its items through cross-reference records, with the parent as the xref's second
 * type argument. The base class does the work, and only WEBSITE, read from the parent, is added.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using System.Collections.Immutable;

namespace Selmelio.Sitepages.CMS;

public abstract class OfItemsCategoryXrefsAs2<T, TParent, TXrefItem>
    : Selmelio.Database.Collections.OfItemsCategoryXrefsAs2<T, TParent, TXrefItem>
    where T : Selmelio.Database.Collections.OfItem
    where TParent : OfItem
    where TXrefItem : Selmelio.Database.Collections.OfItemXref<T, TParent>
{
    public iWebsite WEBSITE => Parent.WEBSITE;

    public OfItemsCategoryXrefsAs2(
    TParent parent,
    OfItems<T> items,
    OfItemsXrefs<T, TParent, TXrefItem> xrefs
    ) : base(parent, items, xrefs)
    { }
}
