/*
 * Builds a site's CSS by collecting Sass and CSS fragments, running them through a Sass compiler
 * and writing the result to a file URL. Callers set up an instance with Include, WithFoundation
 * and the Add and Prepend methods, then call Write, which calls ToString. ToString first runs
 * Generate, which pulls custom entries, displayable resource packs, "style-overrides" hook
 * handlers and font styles into the collections. It then writes imports, Sass variables and font
 * styles to side files, joins everything in a fixed order and passes it to Compile. Only a
 * successful compile writes the target URL and pushes the collected variables to settings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Libraries;

namespace Selmelio.Module.Pages3
{
    [HookEmitter("style-overrides", typeof(CssStyleOverrideWriter))]
    public class CssStyleOverrideWriter
    {
        /// <summary>
        /// Holds the error in a comment followed by the full Sass input from the last failed
        /// compile; Compile deletes it before each attempt.
        /// </summary>
        public const string ErrorsPath = "/files/css/style-overrides-errors.scss";
        /// <summary>
        /// Gets the base Sass definitions plus the SassVariables output on every ToString, whether
        /// or not the compile then succeeds.
        /// </summary>
        public const string SassVariablesPath = "/files/css/variables.scss";
        /// <summary>
        /// Gets the Imports joined by spaces on every ToString.
        /// </summary>
        private const string ImportsPath = "/files/css/imports.css";

        /// <summary>
        /// Gets all queued font style CSS joined by newlines on every ToString.
        /// </summary>
        public const string FontStylesPath = "/files/css/font-styles.scss";

        /// <summary>
        /// Marker file holding a run's start time; Generate creates it before collecting and
        /// deletes it afterwards, and IsGenerating reads it.
        /// </summary>
        private const string GeneratingNotificationPath = "/files/css/sass-overrides-generating.date";

        /// <summary>
        /// Set at the end of Generate so a second ToString on the same instance does not enqueue
        /// the custom entries, packs and hook output again.
        /// </summary>
        private bool IsGenerated;

        /// <summary>
        /// Uses a CssWriterProfile with its default colours.
        /// </summary>
        public static bool Write(API api, string url)
        {
            var profile = new CssWriterProfile();
            var writer = new CssStyleOverrideWriter(api, profile, url);
            return writer.Write();
        }

        public static bool Write(API api, CssWriterProfile profile, string url)
        {
            var writer = new CssStyleOverrideWriter(api, profile, url);
            return writer.Write();
        }

        private API API { get; }

        private iWebsite WEBSITE { get => API.WEBSITE;}

        /// <summary>
        /// Emitted first in the compiled content and also written to ImportsPath, joined by spaces.
        /// </summary>
        private ConcurrentQueue<string> Imports { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// AddSassVariable uses TryAdd, so the first value for a key wins and later ones are
        /// dropped; each entry is emitted both as a $ Sass variable and as a -- custom property.
        /// </summary>
        private ConcurrentDictionary<string, string> Variables { get; } = new ConcurrentDictionary<string, string>();

        private ConcurrentQueue<string> Fonts { get; } = new ConcurrentQueue<string>();

        private ConcurrentQueue<string> FontStyles { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// The main body in append order; Generate adds the common custom CSS and then three media
        /// query blocks after the hook output. Clear swaps in a new queue, so this is a plain
        /// field.
        /// </summary>
        private ConcurrentQueue<string> List = new ConcurrentQueue<string>();

        /// <summary>
        /// Emitted after the fonts and before the CSS variables; as a stack, enumeration yields the
        /// most recent Prepend first.
        /// </summary>
        private ConcurrentStack<string> Top { get; } = new ConcurrentStack<string>();

        /// <summary>
        /// Small, Medium and Large gather rules that Generate wraps in the matching media query;
        /// anything enqueued after Generate has built those blocks is not emitted.
        /// </summary>
        private ConcurrentQueue<string> Small { get; } = new ConcurrentQueue<string>();

        private ConcurrentQueue<string> Medium { get; } = new ConcurrentQueue<string>();

        private ConcurrentQueue<string> Large { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Emitted in list order; PrependSassDefinitions inserts at index 0, so its files come
        /// first.
        /// </summary>
        private List<SassDefinitions> SassDefinitions { get; } = new List<SassDefinitions>();

        /// <summary>
        /// Emitted right after the variables in SassVariables, so a mixin can refer to any
        /// variable.
        /// </summary>
        private List<string> Mixins { get; } = new List<string>();

        /// <summary>
        /// CSS resources whose comment-stripped text is emitted after the Sass definitions.
        /// </summary>
        private List<string> CssResourcePaths { get; set; } = new List<string>();

        private ConsoleLogger Logger { get; }

        public CssStyleOverrideWriter(API api, CssWriterProfile profile, string url)
        {
            API = api;
            Profile = profile;
            Url = url;
            Logger = WEBSITE.SERVICE.GetLogger(this);
        }

        public string Url { get; }

        public CssWriterProfile Profile { get; }

        public bool IncludeFoundation { get; set; }

        /// <summary>
        /// True only when this writer targets the default style overrides file.
        /// </summary>
        public bool IsDefault => Url == "/files/css/style-overrides.css";

        /// <summary>
        /// Adds the definitions at the end of the list; nothing is added when CreateFrom returns
        /// null.
        /// </summary>
        public void AddSassDefinitions(string url)
        {
            var created = Selmelio.Sitepages.CMS.SassDefinitions.CreateFrom(WEBSITE.RESOURCES.Text(url));
            if (created != null)
            {
                SassDefinitions.Add(created);
            }
        }

        public CssStyleOverrideWriter WithFoundation()
        {
            IncludeFoundation = true;
            return this;
        }

        public CssStyleOverrideWriter WithFontAwesome()
        {
            // The check means repeated calls add the path once; AddCssResourcePath has no such
            // check.
            if (!CssResourcePaths.Contains("/functions/modules/fontawesome/css/font-awesome.css"))
            {
                CssResourcePaths.Add("/functions/modules/fontawesome/css/font-awesome.css");
            }

            return this;
        }

        /// <summary>
        /// Returns the created definitions, which are null when nothing was added.
        /// </summary>
        public SassDefinitions PrependSassDefinitions(string url)
        {
            var created = Selmelio.Sitepages.CMS.SassDefinitions.CreateFrom(WEBSITE.RESOURCES.Text(url));
            if (created != null)
            {
                SassDefinitions.Insert(0, created);
            }

            return created;
        }

        /// <summary>
        /// Starts with the profile's Sass and :root block, then adds each variable as "$name:
        /// value;" and each mixin verbatim; ToString uses the result both for the SassVariablesPath
        /// file and for the compiled content.
        /// </summary>
        private string SassVariables()
        {
            var content = new StringBuilder(Profile.ToSass());

            foreach (var value in Variables)
            {
                content.Append(ToSassVariable(value.Key) + ": " + value.Value + ";");
            }

            foreach (var value in Mixins)
            {
                content.Append(value);
            }

            return content.ToString();
        }

        private string CssVariables()
        {
            // Keys are used unconverted here, so key "Header_Bg" with value "#fff" becomes
            // "--Header_Bg: #fff;" while its Sass form is $header-bg.
            var content = new StringBuilder("\n:root{");

            foreach (var value in Variables)
            {
                if (value.Key.IsEmpty() || value.Value.IsEmpty())
                {
                    continue;
                }
                content.Append($"--{value.Key}: {value.Value};");
            }

            return content.AppendLine("}").ToString();
        }

        private static string StripCommentsFrom(string css)
        {
            if (css.IsEmpty())
            {
                return string.Empty;
            }

            var blockComments = @"(/\*([^*]|[\r\n]|(\*+([^*/]|[\r\n])))*\*+/)";
            return Regex.Replace(css, blockComments, string.Empty, RegexOptions.Singleline);
        }

        private string ToSassVariable(string field)
        {
            // For example "Header_Bg" becomes "$header-bg": underscores turn into dashes and the
            // result is lowercased.
            return "$" + field.DoReplace("_", "-").ToLowerInvariant();
        }

        private bool IsGenerating()
        {
            // No marker file means no other run is in progress.
            if (!API.WEBSITE.FILESYSTEM.fileExists(GeneratingNotificationPath))
            {
                return false;
            }
            
            var started = API.WEBSITE.FILESYSTEM.readfile(GeneratingNotificationPath).ToDateTime();
            if (started.IsBefore(DateTime.Now.AddMinutes(30)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the pack of type T only when the registry returns one; otherwise nothing is added
        /// and this is still returned for chaining.
        /// </summary>
        public CssStyleOverrideWriter Include<T>() where T : WebResourcePack
        {
            if (API.WebResourcePacks.Get<T>(out var feature))
            {
                feature.AddTo(this);
            }
            return this;
        }

        /// <summary>
        /// Order matters: the size-specific entries, packs and hook handlers must all run before
        /// the Small, Medium and Large queues are wrapped into media queries, and the common
        /// entries go into List ahead of those blocks.
        /// </summary>
        private async Task Generate()
        {
            if (IsGenerated)
            {
                return;
            }

            // Returning here leaves IsGenerated unset, and ToString carries on with whatever has
            // been queued so far.
            if (IsGenerating())
            {
                Logger.Important("Already generating...avoiding generating as well...");
                return;
            }

            // Written before any collecting so that another writer sees the marker for the whole
            // run.
            API.WEBSITE.FILESYSTEM.writeFileURL(GeneratingNotificationPath, DateTime.Now.ToString());

            Small.Enqueue(API.CustomCssEntries.Small());
            Medium.Enqueue(API.CustomCssEntries.Medium());
            Large.Enqueue(API.CustomCssEntries.Large());


            foreach (var pack in API.WebResourcePacks.Displayable())
            {
                pack.AddTo(this);
            }

            // Handlers receive this instance and may call any of its Add, Append or Prepend
            // methods.
            await API.WEBSITE.HOOKS.Trigger("style-overrides", this);

            List.Enqueue(API.CustomCssEntries.Common());

            // Each block is the query text with the joined rules in braces; a size with nothing
            // queued still yields the query with empty braces.
            List.Enqueue(API.MediaQueries.Small.ToMediaQuery() + "{" + Small.Join(Environment.NewLine) + "}");
            List.Enqueue(API.MediaQueries.Medium.ToMediaQuery() + "{" + Medium.Join(Environment.NewLine) + "}");
            List.Enqueue(API.MediaQueries.LargeUp.ToMediaQuery() + "{" + Large.Join(Environment.NewLine) + "}");

            // Runs after the body is built but appears earlier in the output, because ToString
            // places FontStyles before Top and List.
            API.FontStyles.AddTo(this);

            IsGenerated = true;


            
            // Removing the marker lets the next run proceed.
            API.WEBSITE.FILESYSTEM.deleteFile(GeneratingNotificationPath);
        }

        public void Add(FontStyle style)
        {
            FontStyles.Enqueue(style.ToCss());
        }

        public void AddFontStyle(string css)
        {
            FontStyles.Enqueue(css);
        }

        /// <summary>
        /// Resets only the body and the Sass definitions; imports, variables, fonts, font styles,
        /// mixins, Top and resource paths keep their contents.
        /// </summary>
        public void Clear()
        {
            List = new ConcurrentQueue<string>();
            SassDefinitions.Clear();
        }

        /// <summary>
        ///     Appends css content to the ends of the styleoverrides.
        /// </summary>
        public void Append(string css)
        {
            List.Enqueue(css);
        }

        /// <summary>
        ///     Appends css content to the beginning of the styleoverrides.
        /// </summary>
        public void Prepend(string css)
        {
            Top.Push(css);
        }

        /// <summary>
        ///     Adds an import, written before everything else in the styleoverrides.
        /// </summary>
        public void AddImport(string css)
        {
            Imports.Enqueue(css);
        }

        /// <summary>
        ///     Adds font css content to the styleoverrides.
        /// </summary>
        public void AddFont(string css)
        {
            Fonts.Enqueue(css);
        }

        /// <summary>
        ///     Adds a sass variable key and value to the StyleOverrides, they must be in valid sass format.
        /// </summary>
        public void AddSassVariable(string key, string value)
        {
            if (value.IsEmpty() || key.IsEmpty())
            {
                return;
            }

            // TryAdd keeps the first value stored for a key.
            Variables.TryAdd(key, value);
        }

        /// <summary>
        ///     Appends the content from the urlPath if found.
        /// </summary>
        public void AddCssResourcePath(string resourcePath)
        {
            // Not deduplicated, so a path added twice is emitted twice.
            CssResourcePaths.Add(resourcePath);
        }

        /// <summary>
        ///     Appends the content from the urlPath if found.
        /// </summary>
        public void AddCssResourcePaths(string[] resourcePaths)
        {
            CssResourcePaths.AddRange(resourcePaths);
        }

        /// <summary>
        ///     Adds a mixin blob to the style overrides. This mixin will be added to the sass compiler. 
        /// </summary>
        public void AddMixin(string mixin)
        {
            if (mixin.IsEmpty())
            {
                return;
            }

            Mixins.Add(mixin);
        }

        /// <summary>
        ///     Adds a mixin blob to the style overrides, sourced from a resource path, This mixin will
        ///     be added to the sass compiler. 
        /// </summary>
        public void AddMixinResourcePath(string mixinResourcePath)
        {
            if (mixinResourcePath.IsEmpty())
            {
                return;
            }

            // Stored as read, without stripping comments, unlike AddMixinResourcePaths.
            Mixins.Add(WEBSITE.RESOURCES.Text(mixinResourcePath));
        }

        /// <summary>
        ///     Adds a mixin blob to the style overrides, sourced from a resource path, This mixin will
        ///     be added to the sass compiler. 
        /// </summary>
        public void AddMixinResourcePaths(string[] resourcePaths)
        {
            foreach (var resourcePath in resourcePaths)
            {
                // The markers make every blob non-empty, so AddMixin keeps these even when the
                // resource is missing.
                var start = "\r\n/* MIXIN START: " + resourcePath + " */ \r\n";
                var end = "\r\n/* MIXIN END: " + resourcePath + " */ \r\n";

                AddMixin(start + StripCommentsFrom(WEBSITE.RESOURCES.Text(resourcePath)) + end);
            }
        }

        /// <summary>
        /// Generate must run first because it fills the collections read below; the side files are
        /// written before compiling, so they reflect this run even when the compile fails.
        /// </summary>
        private bool ToString(out string css)
        {
            Generate().GetAwaiter().GetResult();
            WEBSITE.FILESYSTEM.writeFileURL(ImportsPath, Imports.Join(" "));

            var mixins = SassVariables();
            WEBSITE.FILESYSTEM.writeFileURL(SassVariablesPath, BaseSassDefinitions() + "\n" + mixins);
            
            var fontStyles = FontStyles.Join("\n");
            WEBSITE.FILESYSTEM.writeFileURL(FontStylesPath, fontStyles);
            
            var content = new StringBuilder();
            // Output order is imports, foundation Sass, profile and variables with mixins, Sass
            // definitions and resource CSS, fonts, font styles, Top, :root custom properties, then
            // the body.
            content.Append(Imports.Join(" ")) // No bracket.
                   .Append(BaseSassDefinitions())
                   .Append("\n")
                   .Append(mixins)
                   .Append("\n")
                   .Append(CompileSassDefinitions())
                   .Append(Fonts.Join(" "))
                   .Append(fontStyles)
                   .Append(Top.Join(" "))
                   .Append(CssVariables())
                   .Append(List.Join(Environment.NewLine));

            return Compile(content.ToString(), out css);
        }

        /// <summary>
        /// The foundation resource is read and comment-stripped on each call, and ToString calls
        /// this twice.
        /// </summary>
        private string BaseSassDefinitions()
        {
            if (IncludeFoundation)
            {
                return API.MediaQueries.ToSass() + StripCommentsFrom(WEBSITE.RESOURCES.Text("/functions/modules/pages3/sass/minimum-foundation.scss"));
            }

            return string.Empty;
        }

        /// <summary>
        /// Joins text rather than compiling it: each definition set's files, then each CSS
        /// resource, wrapped in name comments; ToArray snapshots both lists before reading.
        /// </summary>
        public string CompileSassDefinitions()
        {
            var content = new StringBuilder();

            foreach (var definition in SassDefinitions.ToArray())
            {
                content.Append($"/*{definition.Name}*/\r\n{ReadSassDefinitions(definition)}\r\n/* end of {definition.Name} */\r\n");
            }

            foreach (var resourcePath in CssResourcePaths.ToArray())
            {
                content.Append($"/*{resourcePath}*/\r\n{StripCommentsFrom(WEBSITE.RESOURCES.Text(resourcePath))}\r\n/* end of {resourcePath} */\r\n");
            }

            return content.ToString();
        }

        private string ReadSassDefinitions(SassDefinitions defs)
        {
            var content = new StringBuilder();
            foreach (var file in defs.Files)
            {
                var sass = StripCommentsFrom(WEBSITE.RESOURCES.Text(file));
                // A missing or empty file is only logged; its markers are still appended.
                if (sass.IsEmpty())
                {
                    Logger.Important("WARNING: File does not exist or is empty. " + file);
                }

                content.Append("/*" + file + " */ \n" + sass + "\n/* end of " + file + " */ \n");
            }

            return content.ToString();
        }

        /// <summary>
        /// On failure the dump at ErrorsPath starts with the compiler error in a comment, followed
        /// by the input that failed.
        /// </summary>
        private bool Compile(string sassContent, out string result)
        {
            //Clear the errors.
            WEBSITE.FILESYSTEM.deleteFile(ErrorsPath);

            Logger.Important("Compiling " + Url + "...");

            var compiler = new SassCompiler2(API.WEBSITE, sassContent);
            if (compiler.Compile(out result, out var error))
            {
                Logger.Important("Compiling SASSv2 Finished successfuly.");
                return true;
            }

            Logger.Important("Error compiling Sassv2 error=" + error);
            API.WEBSITE.FILESYSTEM.writeFileURL(ErrorsPath, "/* " + error + "*/\n" + sassContent);

            return false;
        }

        /// <summary>
        /// When the compile fails nothing is written to Url, so the previous file stays in place,
        /// and settings are not updated.
        /// </summary>
        public bool Write()
        {
            if (ToString(out var css))
            {
                API.WEBSITE.FILESYSTEM.writeFileURL(Url, css);
                API.Settings.UpdateSassVariables(Variables);
                return true;
            }

            return false;
        }
    }
}
