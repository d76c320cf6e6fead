/*
 * Base for CMS section views that turn page sections, library sections or raw section data into
 * HTML. Templates are HTML resources found under the module's sections folder, or under a shared
 * functions folder when the module is empty, and their placeholders are filled from section data.
 * Parse scans finished HTML for brace-wrapped JSON that names a section and swaps each one for
 * that library section's rendered HTML. The logger and the template list are created lazily on
 * first use, and hooks are wired up when a view is constructed.
 */
using Selmelio.Module.Pages3;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using System;
using System.Net;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
	public abstract class View : iWebsiteSection, iWebsiteHooks
    {
        /// <summary>
        /// Lazily matches the shortest text between a '{' and the next '}', so each candidate ends
        /// at its first closing brace.
        /// </summary>
        const string JsonPattern = "\\{(.+?)\\}";
        public static Func<PageSection, string> AddCustomAttributes { get; set; }
        public abstract string Module { get; }
        public abstract string Section { get; }
        public iWebsite Application => WEBSITE;
        public iWebsite WEBSITE { get; }
        public View(iWebsite website)
        {
            WEBSITE = website;
            // Both lazies capture this instance, so WEBSITE must be assigned first; nothing is
            // loaded until Logger or Templates is read.
            _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
            _Templates = ApplicationExtensions.GetLazy(() => TemplatesGetter());
            WebsiteAssemblyExtensions.WireUpHooks(this);
        }

        /// <summary>
        /// For Section "gallery" this gives the module folder from Config followed by
        /// "/sections/gallery".
        /// </summary>
        public virtual string Folder => Config.ModuleFolder(Module) + "/sections/" + Section;

        public virtual string[] GetJavascriptResourcePaths()
        {
            return new string[] { };
        }
        internal string AddJavascriptsAttributeTo(string html)
        {
            return PageSection.AddJavascriptsAttributeTo(html, GetJavascriptResourcePaths());
        }

        public abstract string ToHtml(PageSection section, Page page);
        public abstract string ToDraftHtml(PageSection section, Page page);
        public abstract bool LinkedItem(PageSection section, out iOfItem result);
        /// <summary>
        /// Fills the "section" placeholder with this view's Section and the "displayname"
        /// placeholder with the library section's display name in its container template.
        /// </summary>
        public virtual string ToHtml(LibrarySection section, Page page)
        {
            string html = section.ContainerTemplate;
            html = html.ReplacePlaceholder("section", this.Section);
            html = html.ReplacePlaceholder("displayname", section.DisplayName);
            return html;
        }

        /// <summary>
        /// Tries three sources in order. First a stored legacy page section when the data carries a
        /// positive "id", then a library section found by the data's "module" and "section", and
        /// last this view's container template with each data key used as a placeholder.
        /// </summary>
        public virtual string ToHtml(iDict sectionData, Page page)
        {
            LegacyPageSection pageSection = null;
            if (sectionData.Get<int>("id") > 0)
            {
                // The cast yields null for a stored section of any other type, which then falls
                // through to the library lookup.
                pageSection = this.WEBSITE.PagesAPI().Pages.Sections.Get(sectionData.Get<int>("id")) as LegacyPageSection;
            }
            if (pageSection != null)
            {
                // The incoming data is merged into the stored section's output before rendering,
                // so the caller's values reach the template.
                pageSection.Output.Extend(sectionData.ToDict());
                return this.ToHtml(pageSection, page);
            }
            LibrarySection section = WEBSITE.PagesAPI().LibrarySections.Find(sectionData.Get<string>("module"), sectionData.Get<string>("section"));
            if (section != null)
            {
                return ToHtml(section, page);
            }
            Logger.Important("Could not find PageSection nor LibrarySection " +
                "sectionData=" + sectionData.ToFormattedJSON());
            return ReplacePlaceholders(this.Template(), sectionData);
        }
        private string ReplacePlaceholders(string data, iDict dict)
        {
            // Each key replaces its own placeholder, and its value is converted to a string first.
            foreach (var k in dict.K())
            {
                string value = Converters.ToString(dict[k]);
                data = data.ReplacePlaceholder(k, value);
            }
            return data;
        }
        public virtual string Template() => GetTemplate("container");

        public virtual string Template(string fType) => GetTemplate(fType);

        public virtual bool TemplateExists(string fTemplate)
        {
            return SectionTemplateExists(this.Module, this.Section, fTemplate);
        }
        public virtual string ItemTemplate()
        {
            return this.Template("item");
        }
        /// <summary>
        /// Returns the resource text for the named template, or an empty string when no such
        /// resource exists.
        /// </summary>
        public virtual string GetTemplate(string fTemplate)
        {
            string template = string.Empty;
            if (template.IsEmpty())
            {
                template = SectionTemplate(this.Module, this.Section, fTemplate);
            }
            return template;
        }

        string SectionTemplate(string fModule, string fSection, string fTemplate)
        {
            string URL = SectionTemplateURL(fModule, fSection, fTemplate);
            if (WEBSITE.RESOURCES.Exists(URL))
            {
                return WEBSITE.RESOURCES.Text(URL);
            }
            return string.Empty;
        }
        public virtual bool SectionTemplateExists(string fModule, string fSection, string fTemplate)
        {
            string URL = SectionTemplateURL(fModule, fSection, fTemplate);
            if (WEBSITE.RESOURCES.Exists(URL))
            {
                return true;
            }
            return WEBSITE.RESOURCES.Exists(URL);
        }
        /// <summary>
        /// With an empty module the shared path is used, so section "gallery" and template "item"
        /// give "/functions/sections/gallery/item.html". Otherwise the path comes from Folder,
        /// which is built from this view's Module and not from fModule.
        /// </summary>
        string SectionTemplateURL(string fModule, string fSection, string fTemplate)
        {
            if (fModule.IsEmpty())
            {
                return "/functions/sections/" + fSection + "/" + fTemplate + ".html";
            }
            return Folder + "/" + fTemplate + ".html";
        }

        private Lazy<List<string>> _Templates { get; }
        public List<string> Templates => _Templates.Value;
        /// <summary>
        /// Gathers names from two sources: .html resources the resource controllers find under
        /// Folder, and .html files in that folder on disk, each with its extension stripped. A name
        /// found in both sources is added twice. The list is built once per view.
        /// </summary>
        private List<string> TemplatesGetter()
        {
            List<string> templates = new List<string>();
            foreach (var template in WEBSITE.RESOURCES.Controllers.Find(Folder).Where(r => r.EndsWith(".html")))
            {
                var name = WEBSITE.FILESYSTEM.getURLFilename(template);
                templates.Add(name.StripTrailing(".html"));
            }
            if (WEBSITE.FILESYSTEM.folderExists(Folder))
            {
                var folder = new Folder(WEBSITE.CONTEXT, Folder);
                foreach (var file in folder.Files.Values.Where(f => f.Name.EndsWith(".html")))
                {
                    templates.Add(file.Name.StripTrailing(".html"));
                }
            }

            return templates;
        }

        /// <summary>
        /// The "key" property produces no attribute. Any other value becomes an HTML-encoded data
        /// attribute with a leading space, and a value that converts to "True" or "False" is
        /// lowercased, so "visible" with true gives  data-visible="true".
        /// </summary>
        public virtual string ToAttribute(string fProp, dynamic value)
        {

            string val = Converters.ToString(value);
            string attribute = string.Empty;
            if (fProp == "key")
            {
                attribute = string.Empty;
            }
            else
            {
                if (val == "True" || val == "False")
                {
                    val = val.ToLowerInvariant();
                }
                attribute = " data-" + fProp + "=\"" + WebUtility.HtmlEncode(val) + "\"";
            }
            return attribute;
        }
        /// <summary>
        /// Skips the identifying keys key, module and section and joins the data attributes of all
        /// the others. The keys are copied to an array before the loop runs.
        /// </summary>
        public virtual string SectionToAttributes(PageSection fSection)
        {
            string str = string.Empty;
            foreach (string key in fSection.Data.Data.Keys.ToArray())
            {
                if (key == "key" || key == "module" || key == "section")
                {
                    continue;
                }
                str += this.ToAttribute(key, fSection.Data.Get(key));
            }
            return str;
        }
        public string Parse(string html, Page page)
        {

            // Only matches that contain a colon count as JSON candidates. The braces the regex
            // left out are put back, so the replacement hits the original text.
            var jsonStrings = html.FindPattern(JsonPattern).Where(str => str.Contains(":"));
            foreach (var jsonString in jsonStrings)
            {
                var stringToReplace = "{" + jsonString + "}";
                html = html.DoReplace(stringToReplace, ToParsedHtml(stringToReplace, page));
            }
            return html;
        }
        /// <summary>
        /// Leaves the text unchanged when it is not a flat string-to-string JSON object or lacks a
        /// non-empty "section". A missing or empty "module" defaults to this view's Module, so
        /// {"section":"menu"} looks up the menu section of the current module. An unknown library
        /// section becomes an HTML comment that names the module and section.
        /// </summary>
        private string ToParsedHtml(string stringToReplace, Page page)
        {
            Dictionary<string, string> args;
            try
            {
                args = JsonConvert.DeserializeObject<Dictionary<string, string>>(stringToReplace);
            }
            catch
            {
                // Couldn't convert to JSON.
                return stringToReplace;
            }
            if (!args.ContainsKey("section"))
            {
                // This accidentally finds JSON with no 'section' reference.
                return stringToReplace;
            }
            if (args["section"].IsEmpty())
            {
                return stringToReplace;
            }
            if (!args.ContainsKey("module") || args["module"].IsEmpty())
            {
                args["module"] = this.Module;
            }
            var section = WEBSITE.PagesAPI().LibrarySections.Find(args["module"], args["section"]);
            if (section == null)
            {
                return "<!-- parse error: could not find LibrarySection: module=" + args["module"] + ", section =" + args["section"] + " -->";
            }
            return WEBSITE.ViewsControllers().ToHtml(section, page);
        }


        private Lazy<ConsoleLogger> _Logger { get; }
        public ConsoleLogger Logger => _Logger.Value;
    }

}
