/*
 * Holds the page settings of one datastore: its slug, a base slug combined with the parent
 * datastore's, the Page that serves it, and its library sections. PageGetter finds or creates that
 * page, repairing an orphaned one, and otherwise falls back to the legacy rootpid lookup. Publish
 * adds the base-page library sections to the page once, and Invalidate, registered with the pages
 * API, clears the cached page and the published flag. Pages attached to single items are kept per
 * item id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Selmelio.Core;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS {

    public class DatastorePageSettings {

        const string HomeSlug = "/";
        const string DefaultPageIdField = "pid";

        public DatastorePageSettings(Datastore datastore) {

            Datastore =      datastore;

            // These Lazy values are computed once; Invalidate resets only the Cached page, so
            // BaseSlug and RootId keep their first values.
            _BaseSlug =      ApplicationExtensions.GetLazy<string> (BaseSlugGetter);
            _Page =          new Cached<Page>(PageGetter);
            _RootId =        ApplicationExtensions.GetLazy<int> (() => Datastore.Data.Get<int> ("rootpid"));
            _LibrarySections =  ApplicationExtensions.GetLazy<DatastoreLibrarySections> (() => new DatastoreLibrarySections (datastore, DatastoreLibrarySections.Types.ForItems));
            _BasePageLibrarySections =  ApplicationExtensions.GetLazy<DatastoreLibrarySections> (() => new DatastoreLibrarySections (datastore, DatastoreLibrarySections.Types.ForBasePage));
            _Logger =        ApplicationExtensions.GetLazy<ConsoleLogger> (() => this.Datastore.WEBSITE.SERVICE.GetLogger (this));

            API.Pages.Subscribe (Invalidate);

        }

        Lazy<ConsoleLogger> _Logger { get; }
        ConsoleLogger Logger => _Logger.Value;

        /// <summary>
        /// Plain field, read both before and inside the lock in Publish.
        /// </summary>
        bool HasBeenPublished;
        Datastore Datastore { get; }

        API API => Datastore.WEBSITE.PagesAPI();

        bool GetParentSettings(out DatastorePageSettings settings) {

            if (!Datastore.GetParent (out Datastore parentDatastore)) {
                settings = null;
                return false;
            }

            settings = parentDatastore.PageSettings();
            return true;

        }

        public string Slug => Datastore.Data.Get ("baseslug").OrDefault (HomeSlug);
        Lazy<string> _BaseSlug { get; }
        public string BaseSlug => _BaseSlug.Value;
        /// <summary>
        /// The parent's base slug is joined with this Slug after its leading "/" is stripped,
        /// unless the two are equal; a parent "/" with a Slug of "/" returns "/" through the
        /// equality branch.
        /// </summary>
        private string BaseSlugGetter() {

            var parentBaseSlug = ParentBaseSlug();

            if (parentBaseSlug == Slug) {
                return Slug;
            }

            return parentBaseSlug + Slug.StripStarting("/");

        }

        Lazy<DatastoreLibrarySections> _LibrarySections { get; }
        public DatastoreLibrarySections LibrarySections => _LibrarySections.Value;

        Lazy<DatastoreLibrarySections> _BasePageLibrarySections { get; }
        public DatastoreLibrarySections BasePageLibrarySections => _BasePageLibrarySections.Value;

        /// <summary>
        /// Falls back to the home slug when there is no parent, when the parent uses the same
        /// table, or when the parent's base slug is empty or already home.
        /// </summary>
        string ParentBaseSlug() {

            if (!GetParentSettings (out var parentSettings)) {
                return HomeSlug;
            }

            if (parentSettings.Datastore.Table.IsSameAs(Datastore.Table)) {
                return HomeSlug;
            }

            if (parentSettings.BaseSlug.IsEmpty()) {
                return HomeSlug;
            }

            if (parentSettings.BaseSlug == HomeSlug) {
                return HomeSlug;
            }

            return parentSettings.BaseSlug;

        }

        /// <summary>
        /// The stored field name is lowercased, and an empty one falls back to "pid".
        /// </summary>
        public string IdField { get {

            var @field = Datastore.Data.Get ("pidfield").ToLower();
            if (@field.IsEmpty()) {
                @field = DefaultPageIdField;
            }

            return @field;

        }}

        Cached<Page> _Page { get; }
        public Page Page => _Page.Value;

        /// <summary>
        /// A page found for BaseSlug is returned unless it is orphaned. An orphaned page gets a
        /// suffixed clean URL and an empty slug and is made inactive before GetOrCreate is called
        /// again.
        /// </summary>
        Page PageGetter() {

            if (!BaseSlug.IsEmpty()) {
                var page = API.Pages.GetOrCreate (BaseSlug);
                if (!page.IsOrphaned()) {
                    return page;
                }

                Logger.Important ("De-Orphaning Page by Creating new one id=" + page.Id + ", slug=" + page.Slug);
                page.DatastoreItem.Update (new Dictionary<string, string>() {
                    { "cleanurl", page.Path.CleanUrl + "-deorphaned" + page.Id },
                    { "slug", "" },
                    { "active", "0" }
                });
                return API.Pages.GetOrCreate (BaseSlug);

            }

            return LegacyPageGetter();

        }

        Page LegacyPageGetter() {

	        // A datastore other than pages3 whose parent has a RootId above zero uses the parent's
	        // root page, if that page exists.
	        if ((Datastore.Name != "pages3") && Datastore.GetParent (out Datastore parentDatastore) && parentDatastore.PageSettings().RootId > 0 && API.Pages.Get (parentDatastore.PageSettings().RootId, out Page parentPage)) {
                return parentPage;
            }

            var rootpid = Datastore.Data.Get<int>("rootpid");
            if (rootpid > 1) {
                return API.Pages.Get(rootpid);
            }

	        if (!IdField.IsEmpty() && rootpid < 2) {
                //		  we're using pages3 paging to access datastores (articles, places, resources, etc.)
                //		  but we don't have a page set up for the datastore yet, so create the page
                return CreateLegacyPage();

            }

            return API.Pages.Get(1);

        }

        Lazy<int> _RootId { get; }
        public int RootId => _RootId.Value;

        /// <summary>
        /// Creates an active page named after the datastore label, with the spid as clean URL and
        /// root id 1. It stores the new id as rootpid so the rootpid branch finds it next time, but
        /// an already computed RootId keeps its old value.
        /// </summary>
        Page CreateLegacyPage() {
            var data = new Dictionary<string, string> {
                ["active"] = "1",
                ["cleanurl"] = Datastore.Spid,
                ["name"] = Datastore.Label,
                ["rootid"] = "1"
            };

            var page = API.Pages.Create (data);
            Datastore.Update ("rootpid", page.Id.ToString());
            return page;
        }

        /// <summary>
        /// Double-checked lock: the flag is set before the page checks, so a missing page or page 1
        /// returns false once and then true on later calls until Invalidate clears the flag.
        /// Section models that the API cannot resolve are skipped.
        /// </summary>
        public bool Publish() {

            if (HasBeenPublished) {
                return true;
            }

            lock (this) {

                if (HasBeenPublished) {
                    return true;
                }

                HasBeenPublished = true;

                if (Page == null) {
                    return false;
                }

                if (Page.Id == 1) {
                    return false;
                }

                //Create sections for additional libraries on this page
                foreach (var model in BasePageLibrarySections.All) {
                    if (!API.LibrarySections.Get (model, out LibrarySection librarySection)) {
                        continue;
                    }

                    Page.PageSections.GetOrCreate (librarySection);
                }

            }

            return true;
        }

        /// <summary>
        /// Forces the page to be looked up again and lets Publish run once more.
        /// </summary>
        public void Invalidate() {
            _Page.Invalidate();
            HasBeenPublished = false;
        }

        /// <summary>
        /// One attached page per item id, kept for the life of this object; Invalidate does not
        /// clear it.
        /// </summary>
        ConcurrentDictionary<int, DatastoreItemAttachedPage> AttachedPages = new ConcurrentDictionary<int, DatastoreItemAttachedPage>();

        public DatastoreItemAttachedPage For(DatastoreItem datastoreItem) {
            if (AttachedPages.TryGetValue (datastoreItem.Id, out DatastoreItemAttachedPage page)) {
                return page;
            }

            page = new DatastoreItemAttachedPage (API, datastoreItem);
            AttachedPages.TryAdd (datastoreItem.Id, page);

            return page;
        }

    }
}
