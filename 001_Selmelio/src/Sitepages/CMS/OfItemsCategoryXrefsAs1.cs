/*
 * Ties a parent to its items through cross-reference records, with the parent as the xref's first
 * type argument. All behaviour stays in the base class, and only WEBSITE, read from the parent, is
 * added.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Sitepages.CMS;

public abstract class OfItemsCategoryXrefsAs1<TParent, T, TXrefItem>
    : Selmelio.Database.Collections.OfItemsCategoryXrefsAs1<TParent, T, TXrefItem>
    where TParent : OfItem
    where T : Selmelio.Database.Collections.OfItem
    where TXrefItem : Selmelio.Database.Collections.OfItemXref<TParent, T>
{
    public iWebsite WEBSITE => Parent.WEBSITE;

    public OfItemsCategoryXrefsAs1(
        TParent parent,
        OfItems<T> items,
        OfItemsXrefs<TParent, T, TXrefItem> xrefs
    ) : base(parent, items, xrefs)
    { }
}
