/*
 * Renders a flat list of datastore items into a page section or, using the view's own templates,
 * into a library section. A subclass supplies the items through Data. Each non-null item is
 * rendered with the section's item template, the joined markup replaces the items placeholder in
 * the container template, and the section and its data fill what remains. Empty virtual hooks let
 * subclasses edit the markup by reference before and after the list and around each item.
 */
using Selmelio.Module.Pages3;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
    public abstract class OfDatastoreItemsView<TItemType> : View where TItemType : OfItem
    {
        public abstract IEnumerable<TItemType> Data(PageSection section, Page page);

        public OfDatastoreItemsView(iWebsite website) : base(website) { }

        public virtual IEnumerable<TItemType> Data(LibrarySection librarySection, Page page) { return null; }

        /// <summary>
        /// A plain list has no single item to link, so this always reports none.
        /// </summary>
        public override bool LinkedItem(PageSection section, out iOfItem result)
        {
            result = null;
            return false;
        }

        public override string ToHtml(PageSection section, Page page)
        {
            return ToHtml(section, page, Data(section, page));
        }

        public override string ToDraftHtml(PageSection section, Page page)
        {
            // Each item is draft-cloned lazily as the loop enumerates it; a null list stays null
            // and skips the list hooks.
            return ToHtml(section, page, Data(section, page)?.Select(p => p.ToDraftClone()));
        }

		private string ToHtml(PageSection section, Page page, IEnumerable<TItemType> records)
		{
			string html = section.GetContainerTemplate();
			StringBuilder builder = new StringBuilder();
			string itemTemplate = section.ItemTemplate();
			if (records != null)
			{
				ToHtmlBefore(ref html, section, page, records);
				foreach (TItemType record in records)
				{
					if (record != null) builder.Append(ItemToHtml(itemTemplate, record));
				}
				// The before hook sees the container template before the items go in, and the
				// after hook sees it with the items inserted.
				html = html.ReplacePlaceholder("items", builder);
				ToHtmlAfter(ref html, section, page, records);
			}

			html = section.ToHtml(html);
            html = html.ReplacePlaceholders(section.Data);
            return html;
		}

		public override string ToHtml(LibrarySection section, Page page)
        {
            IEnumerable<TItemType> enumerable = Data(section, page);
            string data = Template();
            StringBuilder builder = new StringBuilder();
            string itemData = Template("item");
            if (enumerable != null)
            {
                foreach (TItemType item in enumerable)
                {
                    builder.Append(ItemToHtml(itemData, item));
                }
            }
            data = data.ReplacePlaceholder("items", builder);
            data = data.ReplacePlaceholder("section", Section);
            data = data.ReplacePlaceholder("displayname", section.DisplayName);
            return data;
        }

        public virtual void ToHtmlBefore(ref string fData, PageSection fSection, Page page, IEnumerable<TItemType> fRecords)
        {
            //blank
        }

        public virtual void ToHtmlAfter(ref string fData, PageSection fSection, Page page, IEnumerable<TItemType> fRecords)
        {
            //blank
        }

        /// <summary>
        /// Hooks run in the order before, item fill, after; each may replace the string through its
        /// ref parameter.
        /// </summary>
        public virtual string ItemToHtml(string data, TItemType item)
        {
            ItemToHtmlBefore(ref data, item);
            data = item.ToHtml(data);
            ItemToHtmlAfter(ref data, item);
            return data;
        }

        public virtual void ItemToHtmlBefore(ref string fData, TItemType fItem)
        {
            //blank
        }

        public virtual void ItemToHtmlAfter(ref string fData, TItemType fItem)
        {
            //blank
        }
    }
}
