/*
 * Renders one datastore item into a page section. A subclass supplies the item through Data, and
 * ToHtml puts it into the section's container template, where the item, then the section, then the
 * section's data dictionary fill placeholders. Draft output runs the same path on the item's draft
 * clone. ToHtmlBefore and ToHtmlAfter are empty hooks that can edit the markup in place around the
 * item fill. The non-generic variant fixes the item type to OfItem.
 */
using Selmelio.Module.Pages3;
using Selmelio.Core;
using System.ComponentModel.Design.Serialization;

namespace Selmelio.Sitepages.CMS
{
    public abstract class OfDatastoreItemView<T> : OfDatastoreItemViewBase<T> where T : OfItem
    {
        public OfDatastoreItemView(iWebsite website) : base(website)
        {
        }
    }

    public abstract class OfDatastoreItemView : OfDatastoreItemViewBase<OfItem>
    {
        public OfDatastoreItemView(iWebsite website) : base(website)
        {
        }
    }

    public abstract class OfDatastoreItemViewBase<T> : View where T : OfItem
    {
        public abstract T Data(PageSection section, Page page);

        public OfDatastoreItemViewBase(iWebsite website) : base(website)
        {
        }

        /// <summary>
        /// Looks the page up by the section's PageId instead of taking one from the caller; a null
        /// item means the section has no linked item.
        /// </summary>
        public override bool LinkedItem(PageSection section, out iOfItem result)
        {
            result = Data(section, this.WEBSITE.PagesAPI().Pages.Get(section.PageId));
            return result != null;
        }

        public override string ToHtml(PageSection section, Page page)
        {
            return ToHtml(section, page, Data(section, page));
        }

        public override string ToDraftHtml(PageSection section, Page page)
        {
            return ToHtml(section, page, Data(section, page)?.ToDraftClone());
        }

        public virtual string ToHtml(PageSection section, Page page, T item)
        {          
            // A missing item yields only an HTML comment, so the rest of the page still renders.
            if (item == null) return $"<!-- {this.Module}/{this.Section}: item doesn't exist, section.SpidId={section.SpidId} -->";
            string html = ContainerTemplate(section);
            ToHtmlBefore(ref html, section, page, item);
            html = item.ToHtml(html);
            html = section.ToHtml(html);
            html = html.ReplacePlaceholders(section.Data);
            ToHtmlAfter(ref html, section, page, item);
            return html;
        }

        public virtual string ItemToHtml(T item, string template)
        {
            if (item == null)
                return string.Empty;
            return item.ToHtml(template);
        }

        public virtual string ContainerTemplate(PageSection section)
        {
            return section.GetContainerTemplate();
        }

        public virtual void ToHtmlBefore(ref string fData, PageSection fSection, Page page, T item)
        {
            //blank
        }

        public virtual void ToHtmlAfter(ref string fData, PageSection fSection, Page page, T item)
        {
            //blank
        }
    }
}
