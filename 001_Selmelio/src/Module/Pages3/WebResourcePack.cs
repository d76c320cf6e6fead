/*
 * Abstract base for a singleton stored item that bundles JavaScript, CSS and Sass mixin resource
 * paths and names other packs it depends on, by type. A pack can push its own paths into a
 * JavascriptBuilder or CssStyleOverrideWriter, or build one combined JS or CSS source itself. In
 * that case it pulls in its dependencies' resources recursively through the site's lookup by type
 * full name. Built sources are cached outside development, and in development resource reads can
 * be pointed at a local folder. Model seeds a new item from a type and its optional
 * WebResourcePackAttribute.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Selmelio.Module.Pages3
{
    [Singleton]
    public abstract class WebResourcePack : OfItem
    {
        internal const string Spid = "pages3-webresourcepacks";

        /// <summary>
        /// Caches for the built sources. They are filled by ToJavascriptSource and ToCssSource and
        /// read only outside development; nothing in this class clears them.
        /// </summary>
        private string _JS;
        private string _CSS;

        
        public WebResourcePack(DatastoreItem d) : base(d)
        {
        }


        /// <summary>
        /// Filled by AddDependency. Dependencies returns these types as a new array in the order
        /// they were added.
        /// </summary>
        private List<Type> _Dependencies { get; } = new List<Type>();

        private string ResourcesPath => Data.Get("resourcespath");
        private string LocalDevelopmentPath => Data.Get("localdevelopmentpath");
        public string Description => Data.Get("description");

        public abstract string[] Javascript();
        public abstract string[] Css();

        public virtual string[] SassMixins() => new string[] { };

        public virtual Dictionary<string,string> CssVariables() => new Dictionary<string, string>();

        /// <summary>
        /// Adds only this pack's own scripts; dependencies are added as separate packs, and
        /// WebResourcePacks.Ordered places them ahead of the packs that need them.
        /// </summary>
        public virtual void AddTo(JavascriptBuilder javascriptBuilder)
        {
            javascriptBuilder.AddJavascriptResources(Javascript());
        }

        /// <summary>
        /// Order matters for Sass: mixins go in first, then stylesheets, then each variable as a
        /// Sass variable.
        /// </summary>
        public virtual void AddTo(CssStyleOverrideWriter cssBuilder)
        {
            cssBuilder.AddMixinResourcePaths(SassMixins());
            cssBuilder.AddCssResourcePaths(Css());
            foreach (var c in CssVariables())
            {
                cssBuilder.AddSassVariable(c.Key,c.Value);
            }
        }

        internal Type[] Dependencies()
        {
            return _Dependencies.ToArray();
        }

        protected void AddDependency<T>() where T : WebResourcePack
        {
            _Dependencies.Add(typeof(T));
        }

        #region JAVSCRIPT

        /// <summary>
        /// The final order is: the jQuery file, the default "All" and "Ajax" resources, dependency
        /// scripts, then this pack's own scripts. Repeats across these groups are not removed here.
        /// </summary>
        private string[] GetJavascriptResourcePaths()
        {
            var rts = new List<string>()
            {
                "/functions/modules/pages3/js/jquery-3.6.4.js"
            };
            
            rts.AddRange(JavascriptBuilder.DefaultResources.All());
            rts.AddRange(JavascriptBuilder.DefaultResources.Ajax());
            rts.AddRange(GetDependenciesJavascriptResourcePaths());
            rts.AddRange(Javascript());
            return rts.ToArray();
        }
        
        

        /// <summary>
        /// For each dependency found by type full name, adds that pack's own scripts and then its
        /// dependencies' scripts, skipping any path already listed. If A depends on B and B on C, A
        /// gets B's scripts followed by C's. A dependency with no matching pack is logged and
        /// skipped.
        /// </summary>
        private string[] GetDependenciesJavascriptResourcePaths()
        {
            var rts = new List<string>();
            var lookup = WEBSITE.PagesAPI().WebResourcePacks.ByTypeFullName;
            
            foreach (var t in Dependencies())
            {
                if (lookup.TryGetValue(t.FullName, out var rp))
                {
                    foreach (var r in rp.Javascript())
                    {
                        if (rts.Contains(r))
                        {
                            continue;
                        }
                        rts.Add(r);
                    }

                    foreach (var r in rp.GetDependenciesJavascriptResourcePaths())
                    {
                        if (rts.Contains(r))
                        {
                            continue;
                        }
                        rts.Add(r);
                    }

                    continue;
                }
                Logger.Important("[" + t.FullName + "] Dependency not found: " + t.FullName);
            }
            return rts.ToArray();
        }

        /// <summary>
        /// In development, the output starts with a block comment listing every resource path, one
        /// per line. The output of each registered compilable hook comes next, then the text of
        /// every resource. The result is stored in _JS even in development, but GetCachedJs ignores
        /// it there.
        /// </summary>
        public string ToJavascriptSource()
        {
            if (GetCachedJs(out var js))
            {
                return js;
            }
            var j = new StringBuilder();
            if (WEBSITE.ENVIRONMENT.IsDevelopment)
            {
                j.Append("/")
                .Append("*\n")
                .AppendLine(GetJavascriptResourcePaths().Join("\n"))
                .Append("*")
                .Append("/")
                .AppendLine();
            }
            foreach (var hook in JavascriptCompiler.Hooks.Compilables)
            {
                j.Append(hook.Invoke());
            }
            foreach (var path in GetJavascriptResourcePaths())
            {
                j.Append(GetResourceText(path));
            }

            return _JS = j.ToString();
        }

        /// <summary>
        /// The local redirect needs all four conditions. With ResourcesPath
        /// "/functions/modules/mymodule" and LocalDevelopmentPath "D:\src\mymodule",
        /// "/functions/modules/mymodule/js/a.js" becomes "D:\src\mymodule\js\a.js". DoReplace
        /// changes every occurrence, and then every "/" becomes "\".
        /// </summary>
        private string GetResourceText(string resourceUrl)
        {
            if (WEBSITE.ENVIRONMENT.IsDevelopment
                && !ResourcesPath.IsEmpty()
                && !LocalDevelopmentPath.IsEmpty()
                && resourceUrl.StartsWith(ResourcesPath)
                )
            {
                var file = resourceUrl
                    .DoReplace(ResourcesPath, LocalDevelopmentPath)
                    .DoReplace("/", "\\");
                return new FileInfo(file).Read().ToString();
            }

            return WEBSITE.RESOURCES.Text(resourceUrl);
        }

        /// <summary>
        /// Never uses the cache in development, so edits show up on each request. An empty _JS
        /// counts as not cached, so an empty build is redone on every call.
        /// </summary>
        private bool GetCachedJs(out string js)
        {
            if (WEBSITE.ENVIRONMENT.IsDevelopment)
            {
                js = default;
                return false;
            }

            if (_JS.IsEmpty())
            {
                js = default;
                return false;
            }

            js = _JS;
            return true;
        }

        #endregion

        #region CSS

        /// <summary>
        /// A failed build is logged and returned as a CSS comment with the error, and it is not
        /// cached, so the next call tries again.
        /// </summary>
        public string ToCssSource()
        {
            if (GetCachedCss(out var css))
            {
                return css;
            }

            var sb = GetCssBuilder();
            if (!sb.Build(WEBSITE, out css,out var errorMessage))
            {
                ConsoleLogger.Important(WEBSITE, GetType(), "CSS builder failed because " + errorMessage);
                return "/* CSS builder failed because " + errorMessage + " */";
            }

            return _CSS = css;
        }

        /// <summary>
        /// Only this pack's own mixins are added, not its dependencies' mixins, while dependency
        /// stylesheets come before the pack's own.
        /// </summary>
        private CSSBuilder GetCssBuilder()
        {
            var sb = new CSSBuilder()
                .WithFoundation()
                .WithMediaQueries()
                .WithFontAwesome()
                .ForPlugin();
            // Then the pack's mixins, its dependencies' stylesheets and its own.
            sb.MixinResourcePaths.AddRange(SassMixins());
            sb.CssResourcePaths.AddRange(GetDependenciesCssResourcePaths());
            sb.CssResourcePaths.AddRange(Css());

            return sb;
        }

        private bool GetCachedCss(out string css)
        {
            if (WEBSITE.ENVIRONMENT.IsDevelopment)
            {
                css = default;
                return false;
            }

            if (_CSS.IsEmpty())
            {
                css = default;
                return false;
            }

            css = _CSS;
            return true;
        }


        private string[] GetCssResourcePaths()
        {
            var rts = new List<string>();
            rts.AddRange(JavascriptBuilder.DefaultResources.All());
            rts.AddRange(JavascriptBuilder.DefaultResources.Ajax());
            rts.AddRange(GetDependenciesCssResourcePaths());
            rts.AddRange(Css());
            return rts.ToArray();
        }

        /// <summary>
        /// Uses the same recursion and de-duplication as the JavaScript version, but over Css(): a
        /// dependency's own stylesheets come first, then those of its dependencies.
        /// </summary>
        private string[] GetDependenciesCssResourcePaths()
        {
            var lookup = WEBSITE.PagesAPI().WebResourcePacks.ByTypeFullName;
            var rts = new List<string>();
            foreach (var t in Dependencies())
            {
                if (lookup.TryGetValue(t.FullName, out var rp))
                {
                    foreach (var r in rp.Css())
                    {
                        if (rts.Contains(r))
                        {
                            continue;
                        }
                        rts.Add(r);
                    }

                    foreach (var r in rp.GetDependenciesCssResourcePaths())
                    {
                        if (rts.Contains(r))
                        {
                            continue;
                        }
                        rts.Add(r);
                    }

                    continue;
                }
                Logger.Important("[" + t.FullName + "] Dependency not found: " + t.FullName);
            }
            return rts.ToArray();

        }

        #endregion

        #region EDITING

        /// <summary>
        /// Shown only in development, because these two paths are used only for the development
        /// redirect in GetResourceText.
        /// </summary>
        public void AddTo(Editor editor)
        {
            if (!WEBSITE.ENVIRONMENT.IsDevelopment)
            {
                return;
            }
            editor.Tabs.Properties.AddFields(Spid, Id
                , new TextField("resourcespath", "Resources Path")
                { Description = "for example: /functions/modules/mymodule"  }
                , new TextField("localdevelopmentpath", "Local Development Path")
                );
        }

        #endregion

        public class Model : OfItemData<WebResourcePack>
        {
            /// <summary>
            /// Name defaults to the type's short name and IsEnabled to true. If the type, or a base
            /// type, has WebResourcePackAttribute, that attribute sets IsEnabled and Description.
            /// Its Name replaces the default only when it is not empty.
            /// </summary>
            public Model(Type type)
            {
                TypeName = type.FullName;
                Name = type.Name;
                IsEnabled = true;
                if (type.IsDefined(typeof(WebResourcePackAttribute),true))
                {
                    var a = type.GetCustomAttribute<WebResourcePackAttribute>();
                    if (a != null)
                    {
                        IsEnabled = a.DefaultEnabled;
                        Description = a.Description;
                        if (!a.Name.IsEmpty())
                        {
                            Name = a.Name;
                        }
                    }
                }
            }

            [JsonProperty("__typename__")]
            public string TypeName { get; set; }

            [JsonProperty("active")]
            public bool? IsEnabled { get; set; }

            [JsonProperty("name")] 
            public string Name { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }
        }
    }
}
