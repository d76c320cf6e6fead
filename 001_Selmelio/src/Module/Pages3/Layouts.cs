using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using System;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The page layouts of the older page builder (datastore "page-layout-library"): sets of
    /// sections that pages were built from, grouped into categories.
    /// </summary>
    public class Layouts : OfItems<Layout>
    {
        public const string Spid = "page-layout-library";

        public Layouts(API api) : base(api.WEBSITE, Spid)
        {
            API = api;
            _Categories = ApplicationExtensions.GetLazy(() => new LayoutsCategories(API));
        }

        private API API { get; }

        public override Layout CreateInstance(DatastoreItem datastoreItem) => new Layout(API, datastoreItem);

        private Lazy<LayoutsCategories> _Categories { get; }
        /// <summary>
        /// The categories that layouts are listed under.
        /// </summary>
        public LayoutsCategories Categories => _Categories.Value;
    } // Layouts

    /// <summary>
    /// One layout of the older page builder.
    /// </summary>
    public class Layout : Item
    {
        public Layout(API api, DatastoreItem item) : base(api, item)
        {
            _Sections = ApplicationExtensions.GetLazy(() => new LayoutSections(this));
        }

        private Lazy<LayoutSections> _Sections { get; }
        /// <summary>
        /// The sections of the layout.
        /// </summary>
        public LayoutSections Sections => _Sections.Value;
    } // Layout

    /// <summary>
    /// The sections of every layout (datastore "page-layout-sections").
    /// </summary>
    public class LayoutsSections : OfItems<LayoutSection>
    {
        public const string Spid = "page-layout-sections";

        public LayoutsSections(API api) : base(api.WEBSITE, Spid)
        {
        }

        public override LayoutSection CreateInstance(DatastoreItem datastoreItem) => new LayoutSection(datastoreItem);
    } // LayoutsSections

    /// <summary>
    /// A section of a layout: the fields of a page section, tied to the layout by "layoutid".
    /// </summary>
    public class LayoutSection : OfItem
    {
        public LayoutSection(DatastoreItem item) : base(item)
        {
        }

        public int LayoutId => Data.Get<int>("layoutid");

        public string Module => Data.Get("module");

        public string Section => Data.Get("section");

        public int SectionId => Data.Get<int>("sectionid");
    } // LayoutSection

    /// <summary>
    /// The sections of one layout.
    /// </summary>
    public class LayoutSections : OfItemsCategory<Layout, LayoutSection>
    {
        public LayoutSections(Layout layout) : base(layout, layout.API.LayoutsSections, s => s.LayoutId, (data, layoutId) => data["layoutid"] = layoutId.ToString())
        {
        }
    } // LayoutSections

    /// <summary>
    /// The categories of the layouts (datastore "page-layout-category", table
    /// "pageLayoutCategory"), with the links between categories and layouts.
    /// </summary>
    public class LayoutsCategories : OfItems<LayoutCategory>
    {
        public LayoutsCategories(API api) : base(api.WEBSITE, GetOrCreateDatastore(api.WEBSITE))
        {
            API = api;
            _Xrefs = ApplicationExtensions.GetLazy(() => new LayoutsCategoriesXrefs(API));
        }

        private static string GetOrCreateDatastore(iWebsite website)
        {
            website.Datastores.GetOrCreate(new Datastore.Model { Name = LayoutCategory.Spid, DatabaseTable = LayoutCategory.Table });
            return LayoutCategory.Spid;
        }

        private API API { get; }

        public override LayoutCategory CreateInstance(DatastoreItem datastoreItem) => new LayoutCategory(API, datastoreItem);

        private Lazy<LayoutsCategoriesXrefs> _Xrefs { get; }
        /// <summary>
        /// The links between categories and layouts.
        /// </summary>
        public LayoutsCategoriesXrefs Xrefs => _Xrefs.Value;
    } // LayoutsCategories

    /// <summary>
    /// The links between layout categories and layouts (datastore "page-layout-category-xref").
    /// </summary>
    public class LayoutsCategoriesXrefs : OfItems<LayoutCategoryXref>
    {
        public const string Spid = "page-layout-category-xref";

        public LayoutsCategoriesXrefs(API api) : base(api.WEBSITE, Spid)
        {
            API = api;
        }

        private API API { get; }

        public override LayoutCategoryXref CreateInstance(DatastoreItem datastoreItem) => new LayoutCategoryXref(API, datastoreItem);
    } // LayoutsCategoriesXrefs

    /// <summary>
    /// A link between a layout and a category; a disabled link hides the layout from the category.
    /// </summary>
    public class LayoutCategoryXref : OfItem
    {
        public LayoutCategoryXref(API api, DatastoreItem item) : base(item)
        {
            API = api;
        }

        private API API { get; }

        public int LayoutId => Data.Get<int>("layoutid");

        public int CategoryId => Data.Get<int>("categoryid");

        /// <summary>
        /// The linked category; null when it no longer exists.
        /// </summary>
        public LayoutCategory Category => API.Layouts.Categories.Get(CategoryId);
    } // LayoutCategoryXref
}
