/*
 * Renders a parent item and its list of items into a page section, and can also render the items
 * alone for a library section or a bare dictionary of section data. Subclasses supply the parent
 * and its items. The private ToHtml puts the parent into the container template and runs each
 * non-null item through ItemToHtml with the section's item template. It inserts the result at the
 * items placeholder, then lets the section and its data fill the rest. Virtual before and after
 * hooks, at both the list level and the item level, return the markup they are given unless
 * overridden.
 */
using Selmelio.Module.Pages3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public abstract class OfDatastoreItemsParentView<TParentType, TItemType> : View
		where TParentType : OfItem
		where TItemType : OfItem
    {
		/// <summary>
		/// Because it is static on a generic class, one delegate is shared by every view of the
		/// same closed type. When it is set, the string it returns for each item is added as
		/// attributes to that item's markup.
		/// </summary>
		public static Func<TItemType, string> AddCustomItemAttributes { get; set; }

        public abstract TParentType Parent(PageSection section, Page page);
        public abstract IEnumerable<TItemType> Data(TParentType parent);

		public OfDatastoreItemsParentView(iWebsite website) : base(website) { }

		public virtual IEnumerable<TItemType> Data(LibrarySection librarySection, Page page) { return null; }

		public override bool LinkedItem(PageSection section, out iOfItem result)
		{
			result = Parent(section, this.WEBSITE.PagesAPI().Pages.Get(section.PageId));
			return result != null;
		}

		public virtual string ItemTemplate(PageSection section) { return section.ItemTemplate(); }

		private IEnumerable<TItemType> _Data(TParentType parent)
		{
			if (parent == null) return null;
			return Data(parent);
		}

        public override string ToHtml(PageSection section, Page page)
        {
			TParentType parent = Parent(section, page);
			if (parent == null) return string.Empty;
			return ToHtml(section, page, parent, _Data(parent));
        }

		/// <summary>
		/// Both the parent and every item are replaced by their draft clones; the items are cloned
		/// lazily as the loop enumerates them.
		/// </summary>
		public override string ToDraftHtml(PageSection section, Page page)
		{
			TParentType parent = Parent(section, page);
			if (parent == null) return string.Empty;
            return ToHtml(section, page, parent.ToDraftClone(), _Data(parent)?.Select(i => i.ToDraftClone()));
		}

		private string ToHtml(PageSection section, Page page, TParentType parent, IEnumerable<TItemType> records)
		{
			if (parent == null)
			{
				Logger.Important($"Could not get parent item.  module={this.Module}, section={this.Section}, spidid={section.SpidId}");
				return string.Empty;
			}
			string html = parent.ToHtml(section.GetContainerTemplate());
			StringBuilder builder = new StringBuilder();
			string itemTemplate = this.ItemTemplate(section);
			if (records != null)
			{
				html = ToHtmlBefore(html, parent, records);
				foreach (TItemType record in records)
				{
					if (record != null) builder.Append(this.ItemToHtml(itemTemplate, record));
				}
				html = html.ReplacePlaceholder("items", builder);
				// A second parent pass fills parent placeholders that are still present in the
				// inserted item markup.
				html = parent.ToHtml(html);
				html = ToHtmlAfter(html, parent, records);
			}
			html = section.ToHtml(html);
			html = html.ReplacePlaceholders(section.Data);
			return html;
		}

		public override string ToHtml(LibrarySection section, Page page)
		{
			// Library rendering ignores the section's container and item templates and uses the
			// view's own default and item templates instead.
			IEnumerable<TItemType> enumerable = Data(section, page);
			if (enumerable == null)
			{
				Logger.Important($"Data(LibrarySection section, Page page) returned null.  You need to override this method with something meaningful.");
				return string.Empty;
			}
			string data = Template();
			StringBuilder builder = new StringBuilder();
			string itemData = Template("item");
			if (enumerable != null)
			{
				foreach (TItemType item in enumerable)
				{
					builder.Append(this.ItemToHtml(itemData, item));
				}
			}
			data = data.ReplacePlaceholder("items", builder);
			data = data.ReplacePlaceholder("section", this.Section);
			data = data.ReplacePlaceholder("displayname", section.DisplayName);
			return data;
		}

		public virtual string ToHtmlBefore(string html, TParentType parent, IEnumerable<TItemType> records)
		{
			return html;
		}
		public virtual string ToHtmlAfter(string html, TParentType parent, IEnumerable<TItemType> records)
		{
			return html;
		}

		public virtual string ItemToHtml(string data, TItemType item)
        {
            if (item == null) return data;
			data = ItemToHtmlBefore(data, item);
			data = item.ToHtml(data);
			data = ItemToHtmlAfter(data, item);
			if(AddCustomItemAttributes != null) data = Selmelio.Core.StringExtensions.AddAttributes(data, AddCustomItemAttributes(item));
			return data;
		}

		public virtual string ItemToHtmlBefore(string html, TItemType item)
		{
			return html;
		}
		public virtual string ItemToHtmlAfter(string html, TItemType item)
		{
			return html;
		}

		public override string ToHtml(Selmelio.Core.iDict sectionData, Page page)
		{
			LibrarySection librarySection = null;
			// Data is called with a null library section, so only an override that copes with null
			// produces output here; sectionData itself is not read.
			IEnumerable<TItemType> enumerable = Data(librarySection, page);
			if (enumerable == null)
			{
				Logger.Important($"Data(iDict section, Page page) returned null.  You need to override this method with something meaningful.");
				return string.Empty;
			}
			string data = Template();
			StringBuilder builder = new StringBuilder();
			string itemData = Template("item");
			if (enumerable != null)
			{
				foreach (TItemType item in enumerable)
				{
					builder.Append(this.ItemToHtml(itemData, item));
				}
			}
			data = data.ReplacePlaceholder("items", builder);
			data = data.ReplacePlaceholder("section", this.Section);
			return data;
		}
	}
}
