using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Microsoft.Ajax.Utilities;
using System.IO;
using System.Linq;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// Minifies the scripts of a compile request into one file, written to the request's target
    /// path, with its source map next to it (target path + ".map"). Each script is marked with its
    /// path, so the map and the error messages name the file a line came from.
    /// </summary>
    public class AjaxMinMinifier
    {
        public AjaxMinMinifier(AjaxMin compiler, JavascriptCompileRequest req)
        {
            Compiler = compiler;
            Request = req;
        }

        private AjaxMin Compiler { get; }

        private JavascriptCompileRequest Request { get; }

        private iWebsite WEBSITE => Compiler.WEBSITE;

        private StringBuilder Source { get; } = new StringBuilder();

        /// <summary>
        /// Adds the code of a local file.
        /// </summary>
        public void Add(string path, string code) => Append(path, code);

        /// <summary>
        /// Adds the code of a module resource, named by its url.
        /// </summary>
        public void AddResource(string url, string code) => Append(url, code);

        private void Append(string path, string code)
        {
            // The marker tells the minifier which file the following lines belong to; it starts a
            // line of its own.
            if (Source.Length > 0 && Source[Source.Length - 1] != '\n')
            {
                Source.Append('\n');
            }

            Source.Append("///#SOURCE 1 1 ").Append(path).Append('\n');
            Source.Append(code ?? string.Empty);
        }

        /// <summary>
        /// Minifies what was added and writes the result and its source map. On success the
        /// destination is the target path; on failure it holds the minifier's error messages and
        /// nothing is written.
        /// </summary>
        public bool Minify(out string destination)
        {
            var settings = new CodeSettings();
            Compiler.Configure(settings);

            var mapPath = Request.TargetPath + ".map";
            var minifier = new Minifier();
            string code;

            using (var mapWriter = new StringWriter())
            {
                using (var sourceMap = new V3SourceMap(mapWriter))
                {
                    // Paths stay as given, so the map names the module urls the scripts came from.
                    sourceMap.MakePathsRelative = false;
                    sourceMap.StartPackage(Request.TargetPath, mapPath);
                    settings.SymbolsMap = sourceMap;

                    code = minifier.MinifyJavaScript(Source.ToString(), settings);

                    sourceMap.EndPackage();
                }

                var errors = minifier.ErrorList.Where(e => e.IsError).ToArray();
                if (errors.Length > 0)
                {
                    destination = errors.Select(e => e.ToString()).Join("\n");
                    return false;
                }

                WEBSITE.FILESYSTEM.writeFileURL(Request.TargetPath, code);
                WEBSITE.FILESYSTEM.writeFileURL(mapPath, mapWriter.ToString());
            }

            destination = Request.TargetPath;
            return true;
        }
    } // AjaxMinMinifier
}
