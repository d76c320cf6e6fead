/*
 * Assembles the ordered list of script tags a page needs and feeds the bundling step that writes
 * one merged file. The constructor fills the list synchronously through Initialize. Initialize
 * adds the default resources first, then runs the static pre-hooks, the resource packs, the
 * controller scripts, the triggered hook event and the static post-hooks, and compiles last if the
 * merged file does not exist. jQuery is kept apart from the list so that ToHtml and Compileables
 * put it ahead of every other script. The url identifies each script: the first Add of a url wins,
 * and later Add* calls on that url change the flags of the stored element. Invalidate deletes the
 * merged file so the next builder recompiles it.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.HtmlElements;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Represents a script(s) that will be downloaded to the site.
    /// </summary>
    [HookEmitter("pages3-javascript-builder", typeof(JavascriptBuilder))]
    public class JavascriptBuilder
    {
        /// <summary>
        /// Path of the merged bundle. Whether this file exists on the site filesystem decides if
        /// construction compiles, and Invalidate deletes it.
        /// </summary>
        public const string MergedJsUrl = "/js/merged.min.js";

        /// <summary>
        /// Held outside Elements so it can be placed first in ToHtml and in Compileables; when it
        /// is null, Compileables logs that no jQuery is configured.
        /// </summary>
        private Script? _CurrentJquery = null;

        public iWebsite WEBSITE { get; }
        /// <summary>
        /// Resolved from the website on each access.
        /// </summary>
        private API API => WEBSITE.PagesAPI();

        /// <summary>
        /// Insertion order is the output order for ToHtml and the order Compileables returns; Add
        /// keeps the urls in this list unique.
        /// </summary>
        private List<Script> Elements = new List<Script>();

        public static class DefaultResources
        {
            /// <summary>
            /// Lists the core scripts in a fixed order, followed by the model view, response and
            /// content lists. Initialize adds them in this order, so they take these positions in
            /// Elements.
            /// </summary>
            public static string[] All()
            {
                List<string> values = new List<string>();
                values.Add("/functions/modules/pages3/js/api-manager.js");
                values.Add("/functions/modules/pages3/js/touch.js");
                values.Add("/functions/modules/pages3/js/utils.js");
                values.Add("/functions/modules/pages3/js/jquery-abstracts.js");
                values.Add("/functions/modules/pages3/js/address.functions.js");
                values.Add("/functions/modules/pages3/js/jquery.address-1.5.js");
                values.Add("/functions/modules/pages3/sections/js/jquery.izimodal.js");
                values.Add("/functions/modules/pages3/sections/js/modal2.js");
                values.Add("/functions/modules/pages3/js/fields-api.js");
                values.Add("/functions/modules/pages3/fields/contact-form-plugin.js");
                values.Add("/functions/modules/pages3/fields/table-selection/table-selection.js");
                values.Add("/functions/modules/pages3/js/jquery.mask.js");
                values.Add("/functions/modules/pages3/js/localstorageapi.js");
                values.Add("/functions/modules/pages3/js/moment.js");
                values.Add("/functions/modules/pages3/js/loader-manager.js");
                values.Add("/functions/modules/pages3/toast/toast.js");
                values.Add("/functions/modules/pages3/js/page-controller.js");
                values.Add("/functions/modules/pages3/js/serializable-api.js");
                values.Add("/functions/modules/pages3/js/paging.js");
                values.Add("/functions/modules/pages3/js/scriptinstaller.js");
                values.Add("/functions/modules/pages3/js/windowsizeapi.js");
                values.Add("/functions/modules/pages3/phoneinput/js/intltelinput-jquery.js");
                values.Add("/functions/modules/pages3/sections/js/detachablecontainer.js");
                values.Add("/functions/modules/pages3/sections/js/imagelazyloader.js");
                values.Add("/functions/modules/pages3/sections/js/jquery.appear.js");
                values.Add("/functions/modules/pages3/sections/js/lazyload.js");
                values.Add("/functions/modules/pages3/sections/js/page-section.js");
                values.Add("/functions/modules/pages3/js/tabs.js");
                values.Add("/functions/modules/pages3/js/downloader.js");
                values.AddRange(ModelViews());
                values.AddRange(Responses());
                values.AddRange(Content());
                return values.ToArray();
            }
            public static string[] Responses()
            {
                return new string[]
                {
                    "/functions/modules/pages3/responses/responses.js",
                    "/functions/modules/pages3/responses/click.js",
                    "/functions/modules/pages3/responses/download.js",
                    "/functions/modules/pages3/responses/insert-html.js",
                    "/functions/modules/pages3/responses/listen-for-click.js",
                    "/functions/modules/pages3/responses/modal.js",
                    "/functions/modules/pages3/responses/modify-element.js",
                    "/functions/modules/pages3/responses/panel.js",
                    "/functions/modules/pages3/responses/redirect.js",
                    "/functions/modules/pages3/responses/remove-dom.js",
                    "/functions/modules/pages3/responses/set-html.js",
                    "/functions/modules/pages3/responses/set-location-hash.js",
                    "/functions/modules/pages3/responses/toast.js"
                };
            }
            public static string[] Content()
            {
                return new string[]
                {
                    "/functions/modules/pages3/content/content.js",
                    "/functions/modules/pages3/content/plugins/accordion.js",
                    "/functions/modules/pages3/content/plugins/action-button.js",
                    "/functions/modules/pages3/content/plugins/data-table.js",
                    "/functions/modules/pages3/content/plugins/div.js",
                    "/functions/modules/pages3/content/plugins/field.js",
                    "/functions/modules/pages3/content/plugins/form.js",
                    "/functions/modules/pages3/content/plugins/h.js",
                    "/functions/modules/pages3/panels/panels.js",
                    "/functions/modules/pages3/factories/icon-factory.js",
                    "/functions/modules/pages3/factories/button-factory.js",
                    "/functions/modules/pages3/factories/help-button-factory.js",
                    "/functions/modules/pages3/factories/table-factory.js"
                };
            }
            public static string[] ModelViews()
            {
                return new string[]
                {
                    "/functions/modules/pages3/modelviews/js/app.js",
                    "/functions/modules/pages3/modelviews/js/apptable.js",
                    "/functions/modules/pages3/modelviews/js/appserializable.js",
                    "/functions/modules/pages3/modelviews/js/apptoggle.js",
                    "/functions/modules/pages3/modelviews/js/appwidgets.js"
                };
            }
            /// <summary>
            /// Asks the Do module hooks for their scripts; this list is not included in All.
            /// </summary>
            public static string[] Ajax()
            {
                return Do.Hooks.GetJavascripts();
            }
            /// <summary>
            /// Added only through WithFullCalendarPlugin.
            /// </summary>
            public static string[] FullCalendar()
            {
                return new string[]
                {
                    "/functions/modules/pages3/plugins/fullcalendar/v615/index.global.js"
                };
            }
        }

        /// <summary>
        /// Constructor. Is initialized with useful default elements (jQuery).
        /// </summary>
        public JavascriptBuilder(iWebsite website)
        {
            // Set first because DefaultJqueryGetter and Initialize both create Script objects
            // against this website.
            WEBSITE = website;
            // Elements is still empty at this point, so GetElement returns a new Script rather
            // than a stored one.
            _CurrentJquery = DefaultJqueryGetter();
            // Blocks until every hook has run, so the builder is fully populated, and the merged
            // file compiled if it was missing, before the constructor returns. An exception thrown
            // by the triggered hook event surfaces here, because only the pre-hooks and post-hooks
            // are wrapped in try/catch.
            Initialize().GetAwaiter().GetResult();
        }

        private Script? DefaultJqueryGetter()
        {
            Script i = GetElement("/functions/modules/pages3/js/jquery-3.6.4.js", false);
            i.IsResource = true;
            i.IsIncludedInCompile = true;
            return i;
        }

        /// <summary>
        /// When jQuery is already set, only its url changes and its resource and compile flags are
        /// kept; otherwise a new compiled resource is created for the path.
        /// </summary>
        public JavascriptBuilder SetJqueryResourceTo(string resourcePath)
        {
            if (_CurrentJquery == null)
            {
                _CurrentJquery = GetElement(resourcePath, false);
                _CurrentJquery.IsResource = true;
                _CurrentJquery.IsIncludedInCompile = true;
            }
            else
            {
                _CurrentJquery.Url = resourcePath;
            }
            return this;
        }

        /// <summary>
        /// Skips any element whose url is already present, so a repeated url keeps its first
        /// position and its first object.
        /// </summary>
        public JavascriptBuilder Add(Script element)
        {
            if (!Elements.Any(e => e.Url == element.Url))
            {
                Elements.Add(element);
            }
            return this;
        }

        /// <summary>
        /// Returns the stored element for a url when there is one, so callers that then set flags
        /// change that element in place; otherwise returns a fresh Script that is not yet stored.
        /// </summary>
        private Script GetElement(string url, bool isAsync)
        {
            var element = Elements.FirstOrDefault(el => el.Url == url);
            if (element != null)
            {
                return element;
            }
            return new Script(WEBSITE, url, isAsync);
        }

        /// <summary>
        /// Marks the url as an external script that is left out of the compile and has existence
        /// checking turned off. Example: AddResource(x) followed by AddExternal(x) flips the stored
        /// element to external, so it drops out of Compileables and appears in ToProductionHtml.
        /// </summary>
        public JavascriptBuilder AddExternal(string url)
        {
            var element = GetElement(url, false);
            element.IsIncludedInCompile = false;
            element.IsResource = false;
            element.ExistenceChecking = false;
            Add(element);
            return this;
        }
        /// <summary>
        /// Marks the url as a compiled resource. ExistenceChecking is not touched here, so a url
        /// first added with AddExternal keeps existence checking off.
        /// </summary>
        public JavascriptBuilder AddResource(string url)
        {
            var element = GetElement(url, false);
            element.IsResource = true;
            element.IsIncludedInCompile = true;
            Add(element);
            return this;
        }

        /// <summary>
        /// Development output: a tag for jQuery and one for every element, then a single inline
        /// script built from the output of every compilable hook, written only when that output is
        /// non-empty.
        /// </summary>
        public string ToHtml()
        {
            var sb = new StringBuilder();

            // Add default items.
            if (_CurrentJquery != null)
            {
                sb.Append(_CurrentJquery.ToHtml());
            }

            foreach (var element in Elements.ToArray())
            {
                sb.Append(element.ToHtml());
            }

            var compilingJavascript = new StringBuilder();
            // Each compilable hook is called, and the texts they return are concatenated with no
            // separator.
            foreach (var hook in JavascriptCompiler.Hooks.Compilables.ToArray())
            {
                compilingJavascript.Append(hook());
            }

            if (!compilingJavascript.IsEmpty())
            {
                sb.Append($"<script type=\"text/javascript\">{compilingJavascript}</script>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Production output: only elements left out of the compile, such as those added with
        /// AddExternal. jQuery and the compiled resources get no tag here.
        /// </summary>
        public string ToProductionHtml()
        {
            var sb = new StringBuilder();
            foreach (var element in Elements.Where(i => i.IsIncludedInCompile == false).ToArray())
            {
                sb.Append(element.ToHtml());
            }
            return sb.ToString();
        }
        /// <summary>
        /// Input for the compiler: jQuery first when it is set, then each element flagged for
        /// compile, in list order.
        /// </summary>
        public Script[] Compileables()
        {
            var list = new List<Script>();
            if (_CurrentJquery != null)
            {
                list.Add(_CurrentJquery);
            }
            else
            {
                ConsoleLogger.Important(this, "No jQuery configured.");
            }
            foreach (var e in Elements.ToArray())
            {
                if (e.IsIncludedInCompile)
                {
                    list.Add(e);
                }
            }
            return list.ToArray();
        }

        public JavascriptBuilder WithFullCalendarPlugin()
        {
            AddJavascriptResources(DefaultResources.FullCalendar());
            return this;
        }

        /// <summary>
        /// Does nothing when no pack of type T is registered.
        /// </summary>
        public JavascriptBuilder Include<T>() where T : WebResourcePack
        {
            if (API.WebResourcePacks.Get<T>(out var pack))
            {
                pack.AddTo(this);
            }
            return this;
        }

        /// <summary>
        /// Runs the Hooks that add the default javascript files.
        /// </summary>
        public async Task Initialize()
        {
            // Defaults go in first, so they lead the output order; a hook that adds one of these
            // urls again does not move it.
            foreach (var defaultResource in DefaultResources.All())
            {
                AddResource(defaultResource);
            }
            // A pre-hook that throws is recorded in the website's exceptions and logged to the
            // console, and the remaining hooks still run. A ConcurrentBag does not enumerate in
            // subscription order.
            foreach (var hook in PreHooks) // pre-hooks 
            {
                try
                {
                    hook.Invoke(this);
                }
                catch (Exception ex)
                {
                    WEBSITE.Exceptions.Add(ex, null);
                    ConsoleLogger.Important(WEBSITE, GetType(), ex.ToString());
                }
            }
            // Displayable resource packs add their scripts after the pre-hooks.
            foreach (var resourcePack in API.WebResourcePacks.Displayable())
            {
                resourcePack.AddTo(this);
            }
            // Add the modules's controller js.
            WEBSITE.RESOURCES.Controllers.AddTo(this);
            // Add the packages's controller js.
            await WEBSITE.HOOKS.Trigger("pages3-javascript-builder", this);
            // Post-hooks run after packages have added their scripts through the triggered event;
            // their errors are handled the same way as for pre-hooks.
            foreach (var hook in Hooks)
            {
                try
                {
                    hook.Invoke(this);
                }
                catch (Exception ex)
                {
                    WEBSITE.Exceptions.Add(ex, null);
                    ConsoleLogger.Important(WEBSITE, GetType(), ex.ToString());
                }
            }
            // Runs only once the list is complete, so a compile started here includes everything
            // registered above.
            CompileJavascriptsIfNecessary();
        }

        /// <summary>
        /// Allows an external object to add Javascript resources to the output.
        /// </summary>
        public static void PreSubscribe(Action<JavascriptBuilder> callback)
        {
            // The list is static, so a subscription affects every builder constructed after it,
            // whatever its website; builders that already exist are not changed.
            PreHooks.Add(callback);
        }

        /// <summary>
        /// Allows an external objects to add/ remove Javascript
        /// callbacks that will be beamed to the output page.
        /// </summary>
        /// <param name="callback"></param>
        public static void Subscribe(Action<JavascriptBuilder> callback)
        {
            Hooks.Add(callback);
        }

        private static ConcurrentBag<Action<JavascriptBuilder>> PreHooks { get; } = new ConcurrentBag<Action<JavascriptBuilder>>();
        private static ConcurrentBag<Action<JavascriptBuilder>> Hooks { get; } = new ConcurrentBag<Action<JavascriptBuilder>>();

        public JavascriptBuilder AddJavascriptResources(string[] paths)
        {
            foreach (var path in paths)
            {
                AddResource(path);
            }
            return this;
        }

        public JavascriptBuilder AddJavascriptResource(string path)
        {
            AddResource(path);
            return this;
        }
        /// <summary>
        /// Compiles only when the merged file is missing. CompileJavascripts logs any failure, and
        /// the result is otherwise ignored here.
        /// </summary>
        public void CompileJavascriptsIfNecessary()
        {
            if (!WEBSITE.FILESYSTEM.fileExists(MergedJsUrl))
            {
                CompileJavascripts(out _);
            }
        }
        public bool CompileJavascripts(out string errorMessage)
        {
            if (!Compile(MergedJsUrl, out errorMessage))
            {
                ConsoleLogger.Important(WEBSITE, this.GetType(), errorMessage);
                return false;
            }
            return true;
        }

        /// <summary>
        /// IsCompiling and CompileLocker are static, so only one compile runs at a time across all
        /// builders. A caller that sees a compile in progress gets false at once instead of
        /// waiting, and the finally block resets the flag even when the compiler throws.
        /// </summary>
        private bool Compile(string url, out string errorMessage)
        {
            if (IsCompiling)
            {
                errorMessage = "There is already a compile in progress.";
                return false;
            }
            lock (CompileLocker)
            {
                IsCompiling = true;
                try
                {
                    return WEBSITE.PagesAPI().JavascriptCompilers.Compile(this, url, out errorMessage);
                }
                finally
                {
                    IsCompiling = false;
                }
            }
        }

        private static bool IsCompiling = false;
        private static object CompileLocker = new object();

        public void Invalidate()
        {
            Invalidate(WEBSITE);
        }
        /// <summary>
        /// Static so that code holding only a website can delete the merged file; the next builder
        /// constructed for that site then recompiles it.
        /// </summary>
        internal static void Invalidate(iWebsite website)
        {
            website.FILESYSTEM.deleteFile(MergedJsUrl);
        }
    }
}
