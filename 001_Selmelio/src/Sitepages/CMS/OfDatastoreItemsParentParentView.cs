/*
 * Renders a three-level tree into a page section: one parent item, its children, and each child's
 * own children. The parent fills the container template. Each child is rendered with the section's
 * item template, and that template's items placeholder receives the child's own children rendered
 * with the itemitem template. The joined child markup then goes into the container's items
 * placeholder.
 */
using Selmelio.Module.Pages3;
using System.Collections.Generic;
using System.Text;

namespace Selmelio.Sitepages.CMS
{
	public abstract class OfDatastoreItemsParentParentView<TParentType, TChildType, TChildChildType> : View
		where TParentType : OfItem
		where TChildType : OfItem
		where TChildChildType : OfItem
	{
		public abstract TParentType Parent(PageSection section, Page page);
		public abstract IEnumerable<TChildType> Data(TParentType parent);
		public abstract IEnumerable<TChildChildType> Data(TChildType child);

		public OfDatastoreItemsParentParentView(iWebsite website) : base(website) { }

		public virtual IEnumerable<TChildType> Data(LibrarySection librarySection, Page page) { return null; }

		public override bool LinkedItem(PageSection section, out iOfItem result)
		{
			result = Parent(section, this.WEBSITE.PagesAPI().Pages.Get(section.PageId));
			return result != null;
		}

		public virtual string ItemTemplate(PageSection pageSection) { return pageSection.ItemTemplate(); }

		public virtual string ItemItemTemplate(PageSection pageSection) { return Template("itemitem"); }

		public override string ToHtml(PageSection section, Page page)
		{
			TParentType parent = Parent(section, page);
			if (parent == null)
			{
				Logger.Important($"Could not get parent item.  module={this.Module}, section={this.Section}, spidid={section.SpidId}");
				return string.Empty;
			}
			string html = parent.ToHtml(section.GetContainerTemplate());
			IEnumerable<TChildType> data = Data(parent);
			StringBuilder builder = new StringBuilder();
			string itemTemplate = ItemTemplate(section);
			string itemitemTemplate = ItemItemTemplate(section);
			if (data != null)
			{
				foreach (TChildType item in data)
				{
					if (item != null) builder.Append(this.ItemToHtml(itemTemplate, itemitemTemplate, item));
				}
				// The parent is applied again after the children are inserted, so parent values
				// can fill placeholders left in the child markup. When Data returns null this
				// block is skipped and the items placeholder stays in the text.
				html = html.ReplacePlaceholder("items", builder);
				html = parent.ToHtml(html);
			}
			html = section.ToHtml(html);
			html = html.ReplacePlaceholders(section.Data);
			return html;
		}

		/// <summary>
		/// Here data is the child's template and itemTemplate is the grandchild template, matching
		/// the argument order used in ToHtml.
		/// </summary>
		public virtual string ItemToHtml(string data, string itemTemplate, TChildType item)
		{
			if (item == null) return data.ReplacePlaceholder("items", string.Empty);
			IEnumerable<TChildChildType> enumerable = Data(item);
			StringBuilder builder = new StringBuilder();
			if (enumerable != null)
			{
				foreach (TChildChildType child in enumerable)
				{
					builder.Append(child.ToHtml(itemTemplate));
				}
			}

			data = item.ToHtml(data.ReplacePlaceholder("items", builder));
			return data;
		}
	}
}
