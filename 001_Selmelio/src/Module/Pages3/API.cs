using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Libraries;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The Pages (version 3) API provides access to the data and functionality of the Pages module. Typically you gain access to this API using the extension method "PagesAPI" on the website instance.
    /// </summary>
    public class API
    {
        #region Constructors

        /// <summary>
        /// The Pages (version 3) API provides access to the data and functionality of the Pages module.
        /// </summary>
        public API(iWebsite website)
        {
            // WEBSITE must be set first, because the getters and the logger below read it.
            WEBSITE = website;
            // Each member is wrapped in a lazy so that constructing the API does not load any
            // datastore. Every collection receives this instance so it can reach the others.
            _Settings = ApplicationExtensions.GetLazy(SettingsGetter);
            _MediaQueries = ApplicationExtensions.GetLazy(MediaQueriesGetter);
            _Logger = WEBSITE.GetConsoleLogger(this);
            _CSSFiles = ApplicationExtensions.GetLazy(() => new CSSFiles(this));
            _FontStyles = ApplicationExtensions.GetLazy(() => new FontStyles(this));
            _JavascriptFiles = ApplicationExtensions.GetLazy(() => new JavascriptFiles(this));
            _JavascriptCompilers = ApplicationExtensions.GetLazy(() => new JavascriptCompilers(this));
            _Pages = ApplicationExtensions.GetLazy(() => new Pages(this));
            _Layouts = ApplicationExtensions.GetLazy(() => new Layouts(this));
            _LayoutsSections = ApplicationExtensions.GetLazy(() => new LayoutsSections(this));
            _LibrarySections = ApplicationExtensions.GetLazy(() => new LibrarySections(this));
            _LibrarySectionsCategories = ApplicationExtensions.GetLazy(() => new LibrarySectionsCategories(this));
            _CustomCssEntries = ApplicationExtensions.GetLazy(() => new CustomCsss(this));
            _Redirects = ApplicationExtensions.GetLazy(() => new Redirects(this));
            _Scaffoldings = ApplicationExtensions.GetLazy(() => new Scaffoldings(this));
            _SiteColours = ApplicationExtensions.GetLazy(() => new SiteColours(this));
            _StyleOverrides = ApplicationExtensions.GetLazy(() => new StyleOverrides(this));
            _Templates = ApplicationExtensions.GetLazy(() => new Templates(this));
            _f404s = ApplicationExtensions.GetLazy(() => new f404s(this));
            _ViewsControllers = ApplicationExtensions.GetLazy(() => new LegacyViewsControllers(this));
            _Visitors = ApplicationExtensions.GetLazy(() => new Visitors(this));
            _WebResourcePacks = ApplicationExtensions.GetLazy(() => new WebResourcePacks(this));
            // The pages searcher is the one the Search module made.
            _Searcher = ApplicationExtensions.GetLazy(() => Selmelio.Module.Search.APIExtensions.SearchAPI(WEBSITE).Searchers.Get(out PagesSearcher searcher) ? searcher : null);
            // This is the only member forced during construction: the views controllers start
            // immediately.
            ViewsControllers.Start();
        }

        public const string Module = "pages3";

        /// <summary>
        /// The current website instance.
        /// </summary>
        public iWebsite WEBSITE { get; }

        #endregion

        #region Lazy CacheWrite

        private Lazy<CSSFiles> _CSSFiles { get; }
        /// <summary>
        /// The collection of registered CSSFile instances.
        /// </summary>
        public CSSFiles CSSFiles => _CSSFiles.Value;

        private Lazy<JavascriptFiles> _JavascriptFiles { get; }
        /// <summary>
        /// A collection of registered javascript files.
        /// </summary>
        public JavascriptFiles JavascriptFiles => _JavascriptFiles.Value;

        private Lazy<LegacyViewsControllers> _ViewsControllers { get; }
        /// <summary>
        /// A collection of PagesViewsController
        /// </summary>
        public LegacyViewsControllers ViewsControllers => _ViewsControllers.Value;

        private Lazy<FontStyles> _FontStyles { get; }
        /// <summary>
        /// The collection of fonts availanle to websites.
        /// </summary>
        public FontStyles FontStyles => _FontStyles.Value;

        private Lazy<Pages> _Pages { get; }
        /// <summary>
        /// Represents all pages registered with the application..
        /// </summary>
        public Pages Pages => _Pages.Value;

        private Lazy<JavascriptCompilers> _JavascriptCompilers { get; }
        /// <summary>
        /// The collection of Javascript compilers available to websites.
        /// </summary>
        public JavascriptCompilers JavascriptCompilers => _JavascriptCompilers.Value;

        private Lazy<Layouts> _Layouts { get; }
        /// <summary>
        /// The collection of Layout instances. A layout is an HTML template which pages are built into.
        /// </summary>
        public Layouts Layouts => _Layouts.Value;

        private Lazy<LayoutsSections> _LayoutsSections { get; }
        /// <summary>
        /// The collection of LayoutSection entries. A layout is an HTML template which pages are built into by Sections, which are cached file stores on the website.
        /// </summary>
        public LayoutsSections LayoutsSections => _LayoutsSections.Value;

        private Lazy<LibrarySections> _LibrarySections { get; }
        /// <summary>
        /// A library is a collection of sections from the code using the module.
        /// </summary>
        public LibrarySections LibrarySections => _LibrarySections.Value;

        private Lazy<LibrarySectionsCategories> _LibrarySectionsCategories { get; }
        /// <summary>
        /// The name of Categories that LibrarySection instances can be assigned to masquerading as templates for new Pages.
        /// </summary>
        public LibrarySectionsCategories LibrarySectionsCategories => _LibrarySectionsCategories.Value;

        private Lazy<MediaQueriesSettings> _MediaQueries { get; }
        /// <summary>
        /// A class that makes media queries used in scss files available to the API.
        /// </summary>
        public MediaQueriesSettings MediaQueries => _MediaQueries.Value;

        /// <summary>
        /// Media query settings come from the single item in the "pages3-mediaqueries" datastore,
        /// which is created if missing.
        /// </summary>
        private MediaQueriesSettings MediaQueriesGetter() => new (WEBSITE.Datastores.GetOrCreate("pages3-mediaqueries").Items.FirstOrCreate());

        private Lazy<CustomCsss> _CustomCssEntries { get; }
        /// <summary>
        /// The collection of CustomCss instances. A sheet is an scss string (optional or required) which applies to all pages. Markers can be used to determine whether a CustomCss instance will be included or not on a per-page basis.
        /// </summary>
        public CustomCsss CustomCssEntries => _CustomCssEntries.Value;

        private Lazy<Scaffoldings> _Scaffoldings { get; }
        /// <summary>
        /// A collection of page scaffolds to use with new pages. This can be used to add sections and redirects to pages when they are created, as well as set meta, title and header image of pages.
        /// </summary>
        public Scaffoldings Scaffoldings => _Scaffoldings.Value;

        private Lazy<PagesSearcher> _Searcher { get; }
        /// <summary>
        /// A service to search pages by text.
        /// </summary>
        public PagesSearcher Searcher => _Searcher.Value;

        private Lazy<f404s> _f404s { get; }
        /// <summary>
        /// A collection of 404 HTML responses for the site.
        /// </summary>
        public f404s f404s => _f404s.Value;

        private Lazy<Redirects> _Redirects { get; }
        /// <summary>
        /// The collection of Redirect entries, which redirect one url to another.
        /// </summary>
        public Redirects Redirects => _Redirects.Value;

        private Lazy<Settings> _Settings { get; }
        /// <summary>
        /// The Settings instance. Holds values like SiteName, DeveloperName, etc.
        /// </summary>
        public Settings Settings => _Settings.Value;

        /// <summary>
        /// Settings come from the single item in the "pages3-settings" datastore, which is created
        /// if missing.
        /// </summary>
        private Settings SettingsGetter() => new (this, WEBSITE.Datastores.GetOrCreate("pages3-settings").Items.FirstOrCreate());

        private Lazy<SiteColours> _SiteColours { get; }
        /// <summary>
        /// A collection of SiteColour instances which represent colours available to use on websites.
        /// </summary>
        public SiteColours SiteColours => _SiteColours.Value;

        private Lazy<StyleOverrides> _StyleOverrides { get; }
        /// <summary>
        /// This class used to generate style overrides files on pages in the form of CSS. This class takes the SiteColour values, and puts them in CSS/SCSS ready to be included on pages.
        /// </summary>
        public StyleOverrides StyleOverrides => _StyleOverrides.Value;

        private Lazy<Templates> _Templates { get; }
        /// <summary>
        /// A collection of template pages (which refer to a layout) which are used to create new pages with.
        /// </summary>
        public Templates Templates => _Templates.Value;

        private Lazy<Visitors> _Visitors { get; }
        /// <summary>
        /// Represents a collection of Visitor instances. A visitor is a browser/person who has visited the website. Each visitor has an individual cookie.
        /// </summary>
        public Visitors Visitors => _Visitors.Value;

        private Lazy<WebResourcePacks> _WebResourcePacks { get; }
        /// <summary>
        /// A collection of pre-defined scss and javascript packages which can be included in any page that uses a layout with the same name.
        /// </summary>
        public WebResourcePacks WebResourcePacks => _WebResourcePacks.Value;

        #endregion

        #region Methods

        /// <summary>
        /// Scans and imports the library sections, installs the pages defined by every resource controller and cleans up duplicates.
        /// </summary>
        public Task InstallPageContainers()
        {
            // Library sections are scanned before importing and installing, so that InstallPages
            // can resolve every page definition against a known section.
            LibrarySections.Scan();

            LibrarySectionsImporter importer = new (this);
            importer.Import();

            // Each controller installs the pages added through AddPageDefinition. Because that
            // list is static, every controller walks the same shared list.
            foreach (iResourceController controller in WEBSITE.RESOURCES.Controllers.All)
                controller.InstallPages();

            // Duplicates created by the import and install steps are removed before the style
            // overrides are regenerated.
            CleanUp();

            StyleOverrides.Invalidate();
            Logger.Important("Finished.");

            return Task.CompletedTask;
        }

        private Lazy<ConsoleLogger> _Logger { get; }
        /// <summary>
        /// Logs activities to the website console.
        /// </summary>
        public ConsoleLogger Logger => _Logger.Value;

        /// <summary>
        /// Deletes all pre-rendered HTML and data.js and data.txt files.
        /// </summary>
        public void ClearLiveSiteCache()
        {
            // The work is queued and runs later, so this method returns before any file has been
            // deleted.
            WEBSITE.ActionQueue.Add(() =>
            {
                Logger.Important("Deleting Cached Page Files...");

                Folder folder = new Folder(WEBSITE.CONTEXT, WEBSITE.CONTEXT.ROOT);

                // Every data.js, data.txt and index.html under the site root is deleted, so pages
                // are rendered again on their next request.
                folder.RecursiveFiles.Values.Where(f => f.Name == "data.js" || f.Name == "data.txt" || f.Name == "index.html").Process(pct => Logger.Important($"{pct}% Deleting Cached Page Files..."), file =>
                {
                    try
                    {
                        // A file that fails to delete is skipped silently, so one locked file does
                        // not stop the rest.
                        file.Delete();
                    }
                    catch { }
                });

                Logger.Important("Deleting Cached Page Files Completed...");

                return Task.CompletedTask;
            });
        }

        public void CleanUp()
        {
            // Library sections are de-duplicated first. Page sections that point at missing pages
            // are then removed before the pages themselves are de-duplicated.
            LibrarySections.DeDupe();
            Pages.Sections.RemoveNonExistantPages();
            Pages.DeDupe();
        }

        #endregion

        public static bool AutoCreatePagesOnItemCreate { get; set; } = true;
    }

    public static class APIExtensions
    {
        private const string ReverseLinkedPageSectionKey = "reverselinkedpagesectionid";

        private static API? API = null;

        public static API PagesAPI(this iWebsite website)
        {
            // Double-checked locking: the fast path avoids the lock once the API exists, and the
            // second check inside the lock stops two threads from both creating it. Only one API
            // exists per process, built from the first website passed in. Later websites receive
            // that same instance.
            if (API != null) return API;

            lock (APIInitializationLocker)
            {
                if (API != null) return API;

                return API = new API(website);
            }
        }

        public static LegacyViewsControllers ViewsControllers(this iWebsite website) => website.PagesAPI().ViewsControllers;

        #region Include Resources

        public static void AddTo(this ResourceControllers resourceControllers, JavascriptBuilder javascriptBuilder)
        {
            foreach (var controller in resourceControllers.All.Where(c => c.AddPageHeaders))
                controller.AddTo(javascriptBuilder);
        }
        public static void AddTo(this iResourceController resourceController, JavascriptBuilder javascriptBuilder)
        {
            // Only .js resources under the controller's own path are added, and any path
            // containing "cms" is skipped.
            foreach (var path in resourceController.Find(resourceController.Path).Where(p => p.EndsWith(".js") && !p.Contains("cms")))
                javascriptBuilder.AddResource(path);
        }

        /// <summary>
        /// The array is serialised to JSON with its quotes encoded as &amp;quot;, so it can sit
        /// inside a double-quoted HTML attribute. For example, ["a.js"] becomes
        /// [&amp;quot;a.js&amp;quot;].
        /// </summary>
        public static string ToJavascriptsAttribute(this IEnumerable<string> javascriptResources) => " data-requires-javascript=\"" + JsonConvert.SerializeObject(javascriptResources).DoReplace("\"", "&quot;") + "\"";
        public static string ToCssAttribute(this IEnumerable<string> cssResources) => " data-requires-css=\"" + JsonConvert.SerializeObject(cssResources).DoReplace("\"", "&quot;") + "\"";
        public static string AddJavascriptsAttribute(this string template, string[] javascriptResources)
        {
            if (javascriptResources.Length == 0)
                return template;

            // If the template contains a {JAVASCRIPTRESOURCES} placeholder, the encoded array goes
            // there. Otherwise it is added as a data-requires-javascript attribute. An empty array
            // leaves the template unchanged.
            if (template.Contains("{JAVASCRIPTRESOURCES}", StringComparison.OrdinalIgnoreCase))
                return template.ReplacePlaceholder("javascriptresources", JsonConvert.SerializeObject(javascriptResources).DoReplace("\"", "&quot;"));

            return template.AddAttributes(javascriptResources.ToJavascriptsAttribute());
        }

        #endregion

        #region Datastore Items In Output

        /// <summary>
        /// The page settings of each datastore, keyed by the datastore's id.
        /// </summary>
        private static ConcurrentDictionary<string, DatastorePageSettings> DatastorePageSettings { get; } = new ConcurrentDictionary<string, DatastorePageSettings>();

        /// <summary>
        /// Publishes the item from the database, if the datastore has publishing enabled.
        /// </summary>
        /// <param name="datastoreItem">The item to publish.</param>
        public static void Publish(this DatastoreItem datastoreItem)
        {
            if (!datastoreItem.Datastore.IsPublishingEnabled)
                return;

            // Items from the "sitepages" table are skipped even when publishing is enabled.
            if (datastoreItem.Datastore.Table == "sitepages")
                return;

            if (datastoreItem.Page() == null)
                return;

            datastoreItem.Page().Publish();
        }

        public static DatastoreItemAttachedPage Page(this DatastoreItem datastoreItem)
            => datastoreItem.Datastore.PageSettings().For(datastoreItem);

        public static DatastorePageSettings PageSettings(this Datastore datastore)
        {
            // Settings are cached per datastore Spid. Two threads that race here may each build an
            // instance, but TryAdd keeps only the first, so a caller can be given one that is not
            // stored.
            if (DatastorePageSettings.TryGetValue(datastore.Spid, out var settings))
                return settings;

            settings = new DatastorePageSettings(datastore);
            DatastorePageSettings.TryAdd(datastore.Spid, settings);

            return settings;
        }

        /// <summary>
        /// Reads the section id stored on the item. Get&lt;int&gt; is used for the lookup, so a
        /// missing value is passed on as whatever Get returns.
        /// </summary>
        private static int ReverseLinkedPageSectionId(this DatastoreItem datastoreItem) => datastoreItem.Data.Get<int>(ReverseLinkedPageSectionKey);

        /// <summary>
        /// Gets the page section that is linked to the item.
        /// </summary>
        /// <param name="datastoreItem">The datastore item.</param>
        /// <param name="api">The pages api.</param>
        /// <param name="pageSection">The linked page section instance.</param>
        /// <returns>true if the linked page section was found.</returns>
        public static bool GetReverseLinkedPageSection(this DatastoreItem datastoreItem, API api, out PageSection pageSection)
            => api.Pages.Sections.Get(datastoreItem.ReverseLinkedPageSectionId(), out pageSection);

        /// <summary>
        /// Gets the page whose section is linked to the item.
        /// </summary>
        /// <param name="datastoreItem">The datastore item.</param>
        /// <param name="api">The pages api.</param>
        /// <param name="page">The linked page instance.</param>
        /// <returns>true if the linked page was found.</returns>
        public static bool GetReverseLinkedPage(this DatastoreItem datastoreItem, API api, out Page page)
        {
            if (!datastoreItem.GetReverseLinkedPageSection(api, out var pageSection))
            {
                page = null;
                return false;
            }

            return api.Pages.Get(pageSection.PageId, out page);
        }

        #endregion

        #region Setup Pages

        private static ConcurrentDictionary<string, LibrarySection.Model> Pages { get; } = new ConcurrentDictionary<string, LibrarySection.Model>();

        /// <summary>
        /// The page slug is the key, so a second definition for the same slug is ignored and the
        /// first one wins.
        /// </summary>
        public static void AddPageDefinition(this iResourceController controller, string pageSlug, string module, string section) => Pages.TryAdd(pageSlug, new LibrarySection.Model { Section = section, Module = module });

        /// <summary>
        /// Ensures all pages are present as defined by the extensions using the LibrarySection system.
        /// </summary>
        public static void InstallPages(this iResourceController controller)
        {
            controller.EnsureConfigured();

            foreach (var item in Pages)
            {
                // A definition whose library section cannot be found is skipped, so no empty page
                // is created for it.
                if (!controller.WEBSITE.PagesAPI().LibrarySections.Get(item.Value, out var librarySection))
                    continue;

                // GetOrCreate on both the page and its section means running this again does not
                // duplicate pages or sections.
                controller.WEBSITE.PagesAPI().Pages.GetOrCreate(item.Key).PageSections.GetOrCreate(librarySection);
            }
        }

        #endregion

        #region Visitors

        /// <summary>
        /// The visitor is identified only by the "afpv" cookie. Without that cookie no visitor is
        /// found.
        /// </summary>
        private static bool GetVisitorKey(this WebsiteRequest req, out string key) => req.HttpContext.GetCookie("afpv", out key);

        public static bool GetVisitor(this WebsiteRequest req, out Visitor visitor)
        {
            if (!req.GetVisitorKey(out var key))
            {
                visitor = null;
                return false;
            }

            return req.WEBSITE.PagesAPI().Visitors.ByCookie.TryGetValue(key, out visitor);
        }

        #endregion

        #region Responses

        public static WebsiteRequest AddRedirectResponse(this WebsiteRequest req, string url)
        {
            req.Responses.Add(new Responses.Redirect(url));
            return req;
        }

        #endregion

        public static bool ToCss(this string url, iWebsite website, bool includeMixins, out string css, out string errorMessage)
        {
            // The compiled output is cached under /files/css/ with a name made from the slug of
            // the requested url.
            var file = "/files/css/" + url.ToSlug();

            // Outside development a cached file is served without compiling. In development it is
            // always recompiled and never written, so edits show up immediately.
            if (!website.ENVIRONMENT.IsDevelopment && website.FILESYSTEM.fileExists(file))
            {
                css = website.FILESYSTEM.readfile(file);
                errorMessage = null;
                return true;
            }

            if (!url.EndsWith(".scss"))
            {
                css = null;
                errorMessage = "Invalid path requested";
                return false;
            }

            var sassContent = website.RESOURCES.Text(url);

            if (sassContent.IsEmpty())
            {
                css = null;
                errorMessage = "Resource requested is empty";
                return false;
            }

            // Generated style overrides are written first, because the SCSS being compiled may
            // depend on them. The website's API is obtained through PagesAPI.
            website.PagesAPI().StyleOverrides.WriteIfNecessary();

            var compiler = new SassCompiler(website, sassContent)
            {
                AutoPrependMixins = includeMixins,
                IncludeFontStyles = false
            };

            // When compilation fails, nothing is written to the cache and the compiler's error
            // message is passed back to the caller.
            if (!compiler.Compile(out css, out errorMessage))
                return false;

            if (!website.ENVIRONMENT.IsDevelopment)
                website.FILESYSTEM.writeFileURL(file, css);

            return true;
        }

        #region Panels

        public static List<Responses.Response> OpenPanel(this List<Responses.Response> responses, string title, string html, int width)
        {
            responses.Add(new Responses.Panel(title, html, width));
            return responses;
        }

        public static List<Responses.Response> OpenPanel(this List<Responses.Response> responses, string title, string html)
        {
            responses.Add(new Responses.Panel(title, html));
            return responses;
        }

        public static List<Responses.Response> ClosePanel(this List<Responses.Response> responses)
        {
            responses.Add(new Responses.ClosePanel());
            return responses;
        }

        #endregion Panels

        #region Globals

        private static object APIInitializationLocker = new object();

        #endregion Globals
    }
}
