/*
 * Wraps one stored site-page record as a `Page`: it reads fields from `Data` and writes the few
 * editable ones back through `DatastoreItem.Update`. Helpers for the page's sections, path,
 * children, linked items, redirects and search terms are built lazily from the page itself. Inner
 * HTML, the output dictionary and the parent are held in `Cached` values, which `InvalidateHtml`
 * and `Invalidate` clear. Rendering fills a template's placeholders from section HTML, header
 * builders, head-tag hooks and every non-dictionary output entry. Static hook collections let
 * other code add head tags, output fields and index containers for all pages at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Do;
using Selmelio.Module.Pages3.FieldTypes;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A site page backed by a datastore item, with rendering, parent/child navigation and legacy
    /// editor support.
    /// </summary>
    public class Page : OfItem, IPage
    {
        public const string Spid = "pages3";
        public const string Table = "sitepages";

        public API API { get; }

        public Page(API api, DatastoreItem item) : base(item)
        {
            API = api;
            // Each helper receives this page and is created only when its property is first read,
            // so building a `Page` does none of that work up front.
            _PageSections = ApplicationExtensions.GetLazy<PageSections>(() => new PageSections(this));
            _Path = ApplicationExtensions.GetLazy<PagePath>(() => new PagePath(this));
            _InnerHtml = new Cached<string>(this.InnerHtmlGetter);
            _LinkedItems = ApplicationExtensions.GetLazy<PageLinkedItems>(() => new PageLinkedItems(this));
            _Children = ApplicationExtensions.GetLazy<PagePages>(() => new PagePages(this));
            _Output = new Cached<DICT>(this.OutputGetter);
            _Page301s = ApplicationExtensions.GetLazy<Page301s>(() => new Page301s(this));
            _SearchTerms = ApplicationExtensions.GetLazy<PageSearchTerms>(() => new PageSearchTerms(this));
            _Parent = new Cached<Page>(this.ParentGetter);
        }

        private Lazy<PagePath> _Path { get; }
        public PagePath Path => _Path.Value;

        private Lazy<PagePages> _Children { get; }
        public PagePages Children => _Children.Value;

        public IEnumerable<Page> Descendants
        {
            get
            {
                // Collects children and, recursively, their descendants, then drops duplicates.
                // Example: if A has children B and C, and B has child D, then A's descendants are
                // B, C and D.
                return Children.All.Union(Children.All.SelectMany(c => c.Descendants)).Distinct();
            }
        }

        private Lazy<PageLinkedItems> _LinkedItems { get; }
        public PageLinkedItems LinkedItems => _LinkedItems.Value;

        private Lazy<PageSections> _PageSections { get; }
        public PageSections PageSections => _PageSections.Value;

        private Lazy<PageSearchTerms> _SearchTerms { get; }
        public PageSearchTerms SearchTerms => _SearchTerms.Value;

        public int FormId => Data.Get<int>("formid");

        public DateTime LastModified
        {
            get => Data.Get<DateTime>("lastmodified");
            set => DatastoreItem.Update("lastmodified", value);
        }

        public bool IsBlockedFromSearchEngines
        {
            get => Data.Get<bool>("noindexenabled");
            set => DatastoreItem.Update("noindexenabled", value);
        }

        private Cached<Page> _Parent { get; }
        public Page Parent => _Parent.Value;
        /// <summary>
        /// Re-entrancy flag for `ParentGetter`, set only while a parent lookup is in progress.
        /// </summary>
        bool _IsGettingParent = false;
        /// <summary>
        /// Looks up the parent through the site's pages API. If resolving the parent leads back
        /// into this getter for the same page, the flag is already set, so it logs and returns null
        /// instead of recursing. A `ParentId` of 0 or below, or one equal to this page's own id,
        /// means there is no parent.
        /// </summary>
        Page ParentGetter()
        {
            if (_IsGettingParent)
            {
                Logger.Important("ParentGetter infinite loop detected");
                return null;
            }
            _IsGettingParent = true;
            if (ParentId > 0 && ParentId != Id) {
                var rt = APIExtensions.PagesAPI(WEBSITE).Pages.Get(ParentId);
                _IsGettingParent = false;
                return rt;
            }
            _IsGettingParent = false;
            return null;
        }

        /// <summary>
        /// The parent id is stored in the `rootid` column.
        /// </summary>
        public int ParentId => Data.Get<int>("rootid");

        public string CleanUrl => Data.Get("cleanurl");

        public string Keywords => Data.Get("keywords");

        public string Slug => Data.Get("slug");

        public string Description => Data.Get("description");

        public string Body => Data.Get("body");

        public string TitleTag => Data.Get("titletag");

        /// <summary>
        /// Uses the stored title tag unless `OrDefault` substitutes a title generated from `Name`.
        /// </summary>
        public string Title => TitleTag.OrDefault(() => HeadTagBuilder.TitleGenerator(Name));

        /// <summary>
        /// The fallback comes from `ParentLayoutIdGetter`, which always returns 0, so a page with
        /// no stored layout gets layout 0.
        /// </summary>
        public int LayoutId => Data.Get<int>("layoutid").OrDefault(ParentLayoutIdGetter);

        public string ImageUrl => Data.Get("imageurl");

        public int ImageWidth => Data.Get<int>("imagewidth");

        public int ImageHeight => Data.Get<int>("imageheight");

        private int ParentLayoutIdGetter()
        {
            return 0;
        }

        private Lazy<Page301s> _Page301s { get; }
        public Page301s Page301s => _Page301s.Value;

        /// <summary>
        /// Builds the CSS class list from the page id plus one `isin-` class per enabled, non-null
        /// section. Example: page 12 with enabled sections "header" and "footer" gives "pid12
        /// isin-header isin-footer".
        /// </summary>
        public string Class => $"pid{Id} {this.PageSections.All.Where(section => section != null && section.IsEnabled).Select(s => "isin-" + s.Section).Join(" ")}";

        /// <summary>
        /// Concatenates the HTML of the displayable, non-null sections in their listed order and
        /// wraps the result in the root div. The cached `InnerHtml` is filled from here.
        /// </summary>
        public string InnerHtmlGetter()
        {
            return InnerHtmlGetterGenerator(this.PageSections.Displayable.Where(s => s != null).ToArray(), ps => ps.ToHtml(this));
        }

        /// <summary>
        /// Shared by the live and draft renderers; only the section list and the per-section
        /// renderer differ.
        /// </summary>
        string InnerHtmlGetterGenerator(PageSection[] list, Func<PageSection, string> psGen)
        {
            var sb = new StringBuilder();
            foreach (var ps in list)
            {
                sb.Append(psGen(ps));
            }
            return GetWrapper(sb.ToString());
        }

        /// <summary>
        /// The draft version uses the `Ordered` section list and `ToDraftHtml`, and it is not
        /// cached.
        /// </summary>
        string DraftInnerHtmlGetter()
        {
            return InnerHtmlGetterGenerator(this.PageSections.Ordered.Where(s => s != null).ToArray(), ps => ps.ToDraftHtml(this));
        }

        /// <summary>
        /// Example: "&lt;p&gt;x&lt;/p&gt;" becomes "&lt;div
        /// class="root"&gt;&lt;p&gt;x&lt;/p&gt;&lt;/div&gt;".
        /// </summary>
        public static string GetWrapper(string innerHtml)
        {
            return "<div class=\"root\">" + innerHtml + "</div>";
        }

        public string ThemeColor
        {
            // Without a page-level colour, the site-wide theme colour from the settings is used.
            get => Data.Get("themecolor").OrDefault(Selmelio.Module.SolriVan.APIExtensions.ArgyleFoxAPI(WEBSITE).Settings.ThemeColor);
            set => DatastoreItem.Update("themecolor", value);
        }

        private Cached<DICT> _Output { get; }
        /// <summary>
        /// On a live site the cached dictionary is reused; elsewhere it is rebuilt on every read,
        /// so edits show up at once.
        /// </summary>
        private DICT Output => WEBSITE.ENVIRONMENT.IsLive ? _Output.Value : OutputGetter();
        /// <summary>
        /// Both `id` and `pid` hold the page id, and both `slug` and `url` hold the slug. After the
        /// fixed entries are set, each `OnOutput` callback may add or overwrite entries;
        /// `ConcurrentBag` gives no guaranteed order between callbacks.
        /// </summary>
        private DICT OutputGetter()
        {
            var ret = new DICT
            {
                {"id", Id},
                {"pid", Id},
                {"name", Name},
                {"rootid", ParentId},
                {"keywords", Keywords},
                {"slug", Slug},
                {"url", Slug},
                {"description", Description},
                {"body", Body},
                {"title", Title},
                {"class", Class},
            };
            foreach (var cb in OnOutput)
                cb(this, ret);
            return ret;
        }

        #region Html

        /// <summary>
        /// Finds brace-delimited fragments with `JsonPattern`. Only fragments containing a colon
        /// are parsed, after being wrapped in braces. Only those with a `section` key are kept,
        /// with `key` set to the raw matched text for later replacement and `html` set to empty.
        /// </summary>
        static DICT SectionsParser(string fData)
        {
            var ret = new DICT(true);
            var jsonArr = fData.FindPattern(JsonPattern);

            foreach (var json in jsonArr)
            {
                if (json.Contains(":"))
                {
                    var j = new DICT("{" + json + "}");
                    if (j.Exists("section"))
                    {
                        j["key"] = json;
                        j["html"] = "";
                        ret.Push(j);
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Renders a section, then scans its HTML for embedded section references, renders each
        /// one, and swaps it in at its placeholder. This happens one level deep: references inside
        /// the swapped-in HTML are not scanned again.
        /// </summary>
        string Section(DICT fSection)
        {
            var html = this.SectionHtml(fSection);
            var theRest = SectionsParser(html);
            foreach (var key in theRest.K())
            {
                html = html.ReplacePlaceholder(theRest.Get<DICT>(key).Get<string>("key"), SectionHtml(theRest.Get<DICT>(key)));
            }
            return html;
        }

        string SectionHtml(DICT sectionData) => this.API.ViewsControllers.ToHtml(sectionData, this);

        private Cached<string> _InnerHtml { get; }
        public string InnerHtml => _InnerHtml.Value;

        /// <summary>
        /// The lazy `.+?` stops at the first closing brace, so a nested object is not captured
        /// whole.
        /// </summary>
        public const string JsonPattern = @"\{(.+?)\}";

        /// <summary>
        /// Rendering is synchronous; the result is wrapped in a completed task using the template
        /// the pages API picks for this page.
        /// </summary>
        public virtual Task<string> ToHtml() => Task.FromResult(ToHtml(APIExtensions.PagesAPI(WEBSITE).Pages.TemplateFor(this)));

        public override string ToHtml(string html)
        {
            // Outside a live site the cached inner HTML is dropped before each render, so section
            // changes appear without a manual invalidate.
            if (!WEBSITE.ENVIRONMENT.IsLive)
                _InnerHtml.Invalidate();

            return ToHtml(html, InnerHtml);
        }

        private string ToHtml(string html, string innerHtml)
        {
            var headers = APIExtensions.PagesAPI(WEBSITE).Pages.Headers;
            // The fixed placeholders are filled before the output entries below.
            html = html
                .ReplacePlaceholder("data", innerHtml)
                .ReplacePlaceholder("headers", headers.ToHtml(Name, Slug))
                .ReplacePlaceholder("headers-css", headers.ToHtmlCss())
                .ReplacePlaceholder("headers-js", headers.ToHtmlJs(Slug))
                .ReplacePlaceholder("headers-other", headers.ToHtmlOther(Name))
                .ReplacePlaceholder("description", Description)
                .ReplacePlaceholder("keywords", Keywords)
                .ReplacePlaceholder("themecolor", ThemeColor)
                .ReplacePlaceholder("page-head-tags", HeadTags())
                ;

            foreach (var key in Output.K())
            {
                // Dictionary-valued entries are skipped because only plain values can fill a
                // placeholder.
                if (!DICT.IsDict(Output[key]))
                    html = html.ReplacePlaceholder(key, Output.Get<string>(key));
            }
            return html;
        }

        public virtual string ToWebViewHtml() => ToHtml(WEBSITE.RESOURCES.Text("/functions/modules/pages3/templates/index.webview.html"));

        const string DataJsPrefix = "(function() {'use strict';";
        const string DataJsSuffix = "})();";
        /// <summary>
        /// Produces a self-invoking strict-mode script that assigns the serialized page to
        /// `window.page`.
        /// </summary>
        public virtual string ToJavaScript() => new StringBuilder(DataJsPrefix).Append($"window.page={Serialize().ToJson()};").Append(DataJsSuffix).ToString();

        public DICT ToDict() => Serialize();

        /// <summary>
        /// Copies `Output` into a new dictionary and then adds `data` (the inner HTML) and `date`
        /// (the current time as a universal date). Those two keys are set on the copy, not on the
        /// cached output.
        /// </summary>
        public DICT Serialize()
        {
            var innerHtml = InnerHtml;
            var data = new DICT();
            data.Extend(Output);
            data["data"] = innerHtml;
            data["date"] = DateTime.Now.ToUniversalDate();
            return data;
        }

        public string ToJson() => Serialize().ToJson();

        #endregion Html

        #region Functions

        /// <summary>
        /// Walks up the parent chain. A page is not orphaned once it, or an ancestor, is the home
        /// page or a direct child of it. It is orphaned when some parent cannot be found. Example:
        /// if home is id 1, and page 5 has parent 3 whose parent 9 is missing, then 5 → 3 →
        /// `Parent` null gives true.
        /// </summary>
        public bool IsOrphaned()
        {
            if (ParentId == API.Pages.Home.Id || Id == API.Pages.Home.Id)
                return false;

            if (Parent == null)
                return true;

            return Parent.IsOrphaned();
        }

        public bool IsExcludedFromSync => Data.Get<bool>("excludefromsync");

        public List<Page> Parents => ParentsGetter();

        /// <summary>
        /// Returns a new list ordered from the top ancestor down to the direct parent. Example: for
        /// home &gt; about &gt; team, team's list is [home, about].
        /// </summary>
        private List<Page> ParentsGetter()
        {
            var ret = new List<Page>();
            if (Parent != null) {
                ret.AddRange(Parent.Parents);
                ret.Add(Parent);
            }
            return ret;
        }

        public string BreadCrumb => BreadCrumbGetter();

        private string BreadCrumbGetter()
        {
            // `Parents` returns a fresh list each call, so appending this page here changes
            // nothing shared.
            var allParents = Parents;
            allParents.Add(this);
            var sb = new StringBuilder();
            foreach (var p in allParents)
            {
                sb.Append(p.ToAnchorTag());
            }
            return sb.ToString();
        }

        public string ToAnchorTag() => "<a href=\"" + Slug + "\" pid=\"" + Id + "\">" + Name + "</a>";

        public void SetSlug(string cleanUrl)
        {
        }

        /// <summary>
        /// Appends each generator's output in turn. A generator that throws is logged and skipped,
        /// so the remaining tags still render.
        /// </summary>
        public StringBuilder HeadTags()
        {
            var sb = new StringBuilder();
            foreach (var hook in Hooks.HeadTagGenerators)
            {
                try
                {
                    sb.Append(hook(this));
                } catch(Exception ex)
                {
                    Logger.Important("Error generating page head tags from callback. page=" + Slug + ", ex=" + ex);
                }
            }
            return sb;
        }

        /// <summary>
        /// Static, so a callback registered here affects the output of every page.
        /// </summary>
        public static ConcurrentBag<Action<Page, DICT>> OnOutput { get; } = new ConcurrentBag<Action<Page, DICT>>();

        public static class Hooks
        {
            public static ConcurrentBag<Action<HtmlHeadersCss>> OnCss { get; } = new ConcurrentBag<Action<HtmlHeadersCss>>();
            public static ConcurrentBag<Action<JavascriptBuilder>> OnJavascriptBuilder { get; } = new ConcurrentBag<Action<JavascriptBuilder>>();
            public static ConcurrentBag<Action<HtmlHeadersMetaTags>> OnMetaTags { get; } = new ConcurrentBag<Action<HtmlHeadersMetaTags>>();

            /// <summary>
            /// Starts with the robots meta-tag generator, so each page gets one robots tag from it.
            /// </summary>
            public static ConcurrentBag<Func<IPage, StringBuilder>> HeadTagGenerators { get; } = new ConcurrentBag<Func<IPage, StringBuilder>>() {
                NoIndexMetaTag,
            };
            const string IndexMetaTagHtml = "<meta name=\"robots\" content=\"index, follow\" />";
            const string NoIndexMetaTagHtml = "<meta name=\"robots\" content=\"noindex\" />";
            /// <summary>
            /// Emits "noindex" for pages blocked from search engines, and "index, follow"
            /// otherwise.
            /// </summary>
            static StringBuilder NoIndexMetaTag(IPage page)
            {
                if (page.IsBlockedFromSearchEngines)
                    return new StringBuilder(NoIndexMetaTagHtml);

                return new StringBuilder(IndexMetaTagHtml);
            }

            public static class IndexContainers
            {
                /// <summary>
                /// Named HTML producers. `TryAdd` keeps the first function registered under a name,
                /// and removing an unknown name does nothing.
                /// </summary>
                static ConcurrentDictionary<string, Func<string>> All { get; } = new ConcurrentDictionary<string, Func<string>>();
                public static void Add(string name, Func<string> func)
                {
                    All.TryAdd(name, func);
                }

                public static void Remove(string name)
                {
                    All.TryRemove(name, out Func<string> removed);
                }
                public static string Loader { get; set; } = string.Empty;
                public static string ToHtml()
                {
                    // Calls every producer and joins the results with spaces; dictionary order is
                    // not guaranteed.
                    return All.Values.Select(f => f()).Join(" ");
                }
            }

            public static ConcurrentBag<Action> OnInvalidate { get; } = new ConcurrentBag<Action>();
        }


        /// <summary>
        /// Static, so it is shared by all pages in the process. `LegacyReceive` records the last
        /// chosen template here, and `LegacyInput` preselects it.
        /// </summary>
        static private int LastTemplateId = 0;
        /// <summary>
        /// Clears only the rendered HTML and output caches. `Invalidate` also resets the section
        /// and child arrays.
        /// </summary>
        public void InvalidateHtml()
        {
            _InnerHtml.Invalidate();
            _Output.Invalidate();
        }

        public void Invalidate()
        {
            InvalidateHtml();
            this.PageSections.InvalidateArrays();
            this.Children.InvalidateArrays();
        }

        #endregion Functions

        #region Legacy Support Functions

        /// <summary>
        /// Rebuilds the current request URL with its query string plus the draft-preview `action`
        /// and this page's slug as `url`, applied after the copied query values.
        /// </summary>
        public string DraftPreviewUrl(ArgyleFoxRequest req)
        {
            return req.ToUrl(new Dictionary<string, string>()
                .Extend(new Dictionary<string, string>().Extend(req.QueryString))
                .Extend(new Dictionary<string, string>
                {
                    {"action", "pages-datastore-item-draft-preview"},
                    {"url", Slug},
                })
            );
        }

        /// <summary>
        /// Uses the normal template but fills it with uncached draft section HTML.
        /// </summary>
        public string ToDraftPreview() => ToHtml(APIExtensions.PagesAPI(WEBSITE).Pages.TemplateFor(this), DraftInnerHtmlGetter());

        #endregion Legacy Support Functions

        /// <summary>
        /// Carries create/update values. `JsonProperty` names map to the datastore columns, while
        /// the `JsonIgnore` members are not stored and only drive linking after a save.
        /// </summary>
        public class Model : OfItemData<Page>
        {
            public Model(Page parent)
            {
                // Sets `rootid`, so the new page is created under the given parent.
                ParentId = parent.Id;
            }
            public Model(string slug)
            {
                this.Slug = slug;
            }

            internal Model() { }

            [JsonProperty("rootid")]
            public int? ParentId { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("cleanurl")]
            public string CleanUrl { get; set; }
            [JsonProperty("slug")]
            public string Slug { get; set; }
            [JsonProperty("active")]
            public bool? IsEnabled { get; set; }
            [JsonIgnore]
            public List<LibrarySection.Model> PageSections { get; set; }

            [JsonIgnore]
            public string SPID { get; set; }

            [JsonIgnore]
            public int? ItemId { get; set; }

            [JsonProperty("keywords")]
            public string Keywords { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            [JsonProperty("body")]
            public string Body { get; set; }

            public override Dictionary<string, string> ToCreate()
            {
                // The base values are built first, so a derived clean URL is added on top of them;
                // only spaces are replaced, and other characters are kept.
                var toCreate = base.ToCreate();
                // With no clean URL, one is derived from the name: "Contact Us" becomes
                // "contact-us".
                if (CleanUrl.IsEmpty() && !Name.IsEmpty())
                {
                    CleanUrl = Name.ToLower().DoReplace(" ", "-");
                    toCreate["cleanurl"] = CleanUrl;
                }
                return toCreate;
            }

            public override void OnCreate(Page item)
            {
                OnCreateOrUpdate(item);
            }

            public override void OnUpdate(Page item)
            {
                OnCreateOrUpdate(item);
            }

            private void OnCreateOrUpdate(Page item)
            {
                // Links the saved page to another item only when both a SPID and a positive item
                // id were supplied.
                if (!SPID.IsEmpty() && ItemId.HasValue && ItemId > 0)
                {
                    _ = item.LinkedItems.GetOrCreate(SPID, ItemId.Value);
                }
            }
        }

        public Page SetItemTo(string spid, int itemId)
        {
            LinkedItems.GetOrCreate(spid, itemId, false, out _);
            return this;
        }

        /// <summary>
        /// Builds the legacy "new page" form: a required title, an optional slug, and a template
        /// picker shown only when templates exist.
        /// </summary>
        internal static Input LegacyInput(API api, int parentId)
        {
            var input = new Input
            {
                Title = "Create a new Page...",
                Width = 900,
                NumberOfColumns = 1,
            };
            input.AddField("Page Title  (For Example: Contact Us)", InputFieldTypes.UnKnown, "name");
            input.AddField("Slug  (For Example: contact-us) - Optional", InputFieldTypes.UnKnown, "slug").IsRequired = false;
            if (api.Templates.All.Any())
            {
                input.AddField("Template", "templateid", LastTemplateId, api.Templates.All.Values.ToArray(), i => i.Name, i => i.Id.ToString()).IsRequired = false;
            }
            return input;
        }

        /// <summary>
        /// `req.Id` is the parent id; a missing parent sets an error message and returns null.
        /// </summary>
        internal static DatastoreItem LegacyReceive(ArgyleFoxRequest req)
        {
            var parentId = req.Id;
            if (!APIExtensions.PagesAPI(req.WEBSITE).Pages.Get(parentId, out Page parent))
            {
                req.SetErrorMessage("Parent page not found.");
                return null;
            }

            // Uses the `slug` parameter, or the name when no slug is given, converts it with
            // `ToSlug`, and appends it with a trailing slash to the parent's slug. Example: parent
            // "/about/" and slug "team" give "/about/team/".
            var fullUrl = parent.Slug + (req.P("slug").OrDefault(() => req.P("name"))).ToSlug() + "/";

            var reqNewPage = new Page.Model(fullUrl) { Name = req.P("name") };

            var page2 = parent.Children.Create(reqNewPage);

            var templateId = req.PInt("templateid");
            // The template is installed, and remembered in `LastTemplateId`, only when the posted
            // id matches an existing template.
            if (APIExtensions.PagesAPI(req.WEBSITE).Templates.Get(templateId, out Template template))
            {
                LastTemplateId = templateId;
                template.InstallTo(page2);
            }

            return page2.DatastoreItem;
        }

        public override string[] WordsToSearch()
        {
            // Adds the page name and slug to the search terms.
            var ret = SearchTerms.WordsToSearch.ToList();
            ret.Add(Name);
            ret.Add(Slug);
            return ret.ToArray();
        }

        /// <summary>
        /// Keywords are split on single spaces.
        /// </summary>
        public override string[] SecondarySearchPhrases() => Keywords.Split(' ');

        public void AddTo(Editor editor)
        {
            // The layout tab is cleared before its field is added, so repeated calls don't stack
            // layout editors. The other tabs are added to without clearing.
            var layoutEditor = editor.Tabs.GetOrCreate("Page Layout");
            layoutEditor.Fields.Clear();
            layoutEditor.AddFields(Spid, Id, new DatastoreField.Model[] {
                PageLayout.ToModel("layouteditor", "Page Layout Editor"),
            });

            editor.Tabs.GetOrCreate("Page Manager").AddFields(Spid, Id, new DatastoreField.Model[] {
                new ManagementField("page-manager")
            });

            // `cleanurl` is editable under the label "Slug", while the stored `slug` is shown as a
            // disabled "Page URL" field.
            editor.Tabs.GetOrCreate("Page Settings").AddFields(Spid, Id, new DatastoreField.Model[] {
                new TextField("name", "Page Title"),
                new ToggleField("active", "Page Status"),
                new TextField("cleanurl", "Slug"),
                new TextField("slug", "Page URL")
                {
                    IsDisabled=true,
                },
            });
        }

    }
}
