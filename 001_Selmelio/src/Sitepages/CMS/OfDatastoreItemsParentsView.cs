/*
 * Base view that renders a two-level list: parents, each with their own items, poured into section
 * templates. Subclasses supply the parents and each parent's items, and may change the HTML
 * through the Before and After hooks. Page sections and library sections follow separate render
 * paths. A draft render runs the page-section path with parents replaced by draft clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmelio.Core;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS
{
	public abstract class OfDatastoreItemsParentsView<TParentType, TItemType> : View where TParentType : OfItem where TItemType : OfItem
    {
        public OfDatastoreItemsParentsView(iWebsite website)
			:  base(website)
        { 

        }

		/// <summary>
		/// The library-section source yields null unless overridden, which makes
		/// ToHtml(LibrarySection) return an empty string.
		/// </summary>
		public virtual IEnumerable<TParentType> Parents(LibrarySection section, Page page) 
		{
			return null;
		}

		public virtual IEnumerable<TItemType> Data(LibrarySection librarySection, Page page)
		{
			return null;
		}

		public        abstract IEnumerable<TParentType> Parents(PageSection section, Page page);
		public        abstract IEnumerable<TItemType>   Data   (TParentType parent);

		public override String ToHtml(PageSection section, Page page)
		{ 
			return ToHtml(section, page, Parents(section, page));
		}
		public override String ToDraftHtml(PageSection section, Page page)
		{
			// The null-conditional keeps a null parent list null, so the draft render also ends in
			// an empty string.
			return ToHtml(section, page, Parents(section, page)?.Select(p => p.ToDraftClone<TParentType>()));
		}

        String ToHtml(PageSection section_, Page page, IEnumerable<TParentType> parents)
        {
			if (parents is null) { return String.Empty;	}
			// Only LegacyPageSection supplies the container, item and parent templates used here;
			// any other section type renders nothing.
			if ((section_ is LegacyPageSection section) is false) { return String.Empty; }

			String containerTemplate = section.GetContainerTemplate();
			String itemTemplate      = section.ItemTemplate();

			StringBuilder      containerContent = new StringBuilder();

			// The hook runs before any parent is rendered and may change the container template
			// that receives the "items" placeholder.
			containerTemplate = ToHtmlBefore(containerTemplate, parents);
			string parentTemplate = section.Template("parent");

			foreach (TParentType o in parents) { containerContent.Append(ToParentHtml(parentTemplate, itemTemplate, o)); }

			// The parents' HTML is placed first; the section's own data placeholders are filled
			// afterwards, so they also reach placeholders left in parent or item output.
			containerTemplate = containerTemplate.ReplacePlaceholder("items", containerContent.ToString());
			containerTemplate = ToHtmlAfter(containerTemplate, parents);
            containerTemplate = section.ToHtml(containerTemplate);

            containerTemplate = containerTemplate.ReplacePlaceholders(section.Data);

            return containerTemplate;
		}

		/// <summary>
		/// Fills the parent template's "items" placeholder with the rendered items and then lets
		/// the parent fill its own placeholders. A null item list gives an empty placeholder, and
		/// null items are skipped.
		/// </summary>
		public virtual String ToParentHtml(String parentTemplate, String itemTemplate, TParentType parent)
		{
			IEnumerable<TItemType> data = Data(parent);
			StringBuilder itemsContent = new StringBuilder();

			if(data is not null)
			{
				foreach (var item in data)
				{
					if(item is not null)
					{
						itemsContent.Append(ItemToHtml(itemTemplate, item));
					}
				}
			}

            return parent.ToHtml(parentTemplate.ReplacePlaceholder("items", itemsContent.ToString()));
		}

		/// <summary>
		/// Mirrors the page-section path, but uses the library section's own templates. It calls no
		/// ToHtmlAfter hook and does not run section.ToHtml or the data placeholders; it fills only
		/// "section" and "displayname".
		/// </summary>
		public override String ToHtml(LibrarySection section, Page page)
		{
            IEnumerable<TParentType> parents = Parents(section,  page);
			if(parents is null) { return String.Empty; }

			string containerTemplate = section.ContainerTemplate;
            string itemTemplate      = section.ItemTemplate;

			StringBuilder      containerContent = new StringBuilder();

			containerTemplate = ToHtmlBefore(containerTemplate, parents);
			string parentTemplate = section.Template("parent");

            foreach (TParentType o in parents) { containerContent.Append(ToParentHtml(parentTemplate, itemTemplate, o)); }

            return containerTemplate.ReplacePlaceholder("items", containerContent.ToString())
									.ReplacePlaceholder("section", Section)
									.ReplacePlaceholder("displayname", section.DisplayName);
        }

		public virtual string ToHtmlBefore(String html, IEnumerable<TParentType> parents) { return html; }
		public virtual string ToHtmlAfter( String html, IEnumerable<TParentType> parents) { return html; }
				
		/// <summary>
		/// Runs the before hook, then the item's own placeholder filling, then the after hook, each
		/// working on the result of the step before.
		/// </summary>
		public virtual String ItemToHtml(String data, TItemType item)
		{
			data = ItemToHtmlBefore(data, item);
			data = item.ToHtml(data);
			data = ItemToHtmlAfter(data, item);

			return data;
		}
		public virtual String ItemToHtmlBefore(String html, TItemType item) { return html; }
		public virtual String ItemToHtmlAfter( String html, TItemType item) { return html; }
	}
}
