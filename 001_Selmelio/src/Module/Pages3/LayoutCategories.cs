/*
 * Links layouts to categories through cross-reference items and lists the categories each layout
 * is enabled for. LayoutCategories reads a layout's categories through its enabled xrefs, and
 * creating a category through it also links the category to the owning layout.
 * LayoutCategory.AddTo reuses an existing xref and re-enables it when it is inactive, so each
 * layout and category pair keeps a single xref.
 */
using Selmelio.Core;
using Selmelio.Module;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    public class LayoutCategories : OfItemsCategory<Layout, LayoutCategory>
    {
        private API API => Parent.API;
        public LayoutCategories(Layout layout) : base(layout, layout.API.Layouts.Categories, "layoutid")
        {
        }
        public List<Option> ToOptions()
        {
            var list = new List<Option>();
            foreach (var item in All.ToArray())
            {
                list.Add(item.ToOption());
            }
            return list;
        }

        public override IEnumerable<LayoutCategory> AllGetter()
        {
            // Keeps only the enabled xrefs for this layout whose Category resolved, so a category
            // linked by a disabled xref is not listed.
            return API.Layouts.Categories.Xrefs.All.Values.Where(x => x.IsEnabled && x.LayoutId == ParentId && x.Category != null).Select(x => x.Category!);
        }

        public LayoutCategory Find(string categoryName)
        {
            // Case-insensitive name match; returns null when no linked category has the name.
            return All.FirstOrDefault(c => c.Name.ToLowerInvariant() == categoryName.ToLowerInvariant());
        }
        public LayoutCategory Create(string categoryName)
        {
            return Create(new Dictionary<string, string>
            {
                { "name", categoryName }
            });
        }
        public override LayoutCategory Create(Dictionary<string, string> u)
        {
            // base.Create makes the category item, and AddTo then links it to the parent layout
            // through an xref.
            LayoutCategory category = base.Create(u);
            category.AddTo(Parent);
            return category;
        }
    }
    public class LayoutCategory : OfItem
    {
        public const string Spid = "page-layout-category";
        public const string Table = "pageLayoutCategory";

        private API API { get; }
        public LayoutCategory(API api, DatastoreItem item) : base(item)
        {
            API = api;
        }

        public void AddTo(Layout layout)
        {
            // Example: an xref for this pair that is inactive gets active set to 1, an active one
            // is left alone, and when there is none a new active xref is created.
            var xref = API.Layouts.Categories.Xrefs.All.Values.FirstOrDefault(x => x.LayoutId == layout.Id && x.CategoryId == Id);
            if (xref != null)
            {
                if (xref.IsEnabled)
                {
                    return;
                }
                xref.DatastoreItem.Update("active", 1);
                return;
            }
            API.Layouts.Categories.Xrefs.Create(new Dictionary<string, string>
            {
                { "layoutid", layout.Id.ToString() },
                { "categoryid", Id.ToString() },
                { "active", "1" }
            });
        }

        public Option ToOption()
        {
            return new Option
            {
                Label = Name,
                Id = Id
            };
        }
    }
}
