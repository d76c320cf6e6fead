/*
 * Compiles SCSS text to CSS with LibSassHost for a website. Compile can prepend the site's
 * variables.scss and font-styles.scss files to the given content, then compiles the combined
 * string with settings taken from the website. Imports are resolved through the nested
 * FileManager, which maps paths into the website resources under a /root prefix. Results and
 * errors come back through out parameters and a boolean, and exceptions from LibSassHost are
 * recorded on the website.
 */
using System;
using System.Text;
using LibSassHost;
using Selmelio.Core;
using Selmelio.Module.Pages3;
using System.Linq.Expressions;
using System.Runtime.InteropServices.ComTypes;

namespace Selmelio.Sitepages.CMS.Libraries
{
    public class SassCompiler2
    {
        private iWebsite WEBSITE { get; }

        private string SassContent { get; }

        public bool IncludeFontStyles { get; set; } = true;

        public SassCompiler2(iWebsite website, string sassContent)
        {
            this.WEBSITE = website;

            SassContent = sassContent;
        }

        public bool AutoPrependMixins { get; set; }

        public bool Compile(out string compiled, out string errorMessage)
        {
            // FileManager is a static property of LibSassHost's SassCompiler, so this assignment
            // applies to every compilation in the process, not only this instance.
            LibSassHost.SassCompiler.FileManager = new FileManager(WEBSITE);
            
            // Source maps are off, and the output style comes from the website's pages settings.
            var options = new CompilationOptions();
                         options.SourceMap = false;
                         options.OutputStyle = WEBSITE.PagesAPI().Settings.CssWriterOutputStyle;

            // These files are read before the try block, so a failure while reading them is not
            // caught or reported by this method.
            var mixinsScss = string.Empty;
            if ( AutoPrependMixins )
            {
                mixinsScss = GetMixinsScss();
            }

            var fontStyles = string.Empty;
            if (IncludeFontStyles)
            {
                fontStyles = GetFontsScss();
            }

            try
            {
                // SCSS variables must be defined before use, so prepended variables are visible to
                // the font styles and the content, not the other way round.
                var results = LibSassHost.SassCompiler.Compile(mixinsScss + fontStyles + SassContent, options);

                compiled = results.CompiledContent;

                // An empty result counts as failure; compiled then holds that empty output while
                // errorMessage explains it.
                if (compiled.IsEmpty())
                {
                    errorMessage = "Compiled result is empty.";

                    return false;
                }

                errorMessage = null;

                return true;
            }
            catch (Exception ex)
            {
                WEBSITE.Exceptions.Add(ex, null);

                // After an exception compiled is null, unlike the empty-result case.
                compiled = null;

                errorMessage = "Error writing sass because " + ex.Message;

                return false;
            }
        }

        private string GetMixinsScss()
        {
            var builder = new StringBuilder();

            builder.AppendLine(WEBSITE.FILESYSTEM.readfile("/files/css/variables.scss"));

            return builder.ToString();
        }

        private string GetFontsScss()
        {
            var builder = new StringBuilder();

            builder.AppendLine(WEBSITE.FILESYSTEM.readfile("/files/css/font-styles.scss"));

            return builder.ToString();
        }

        public class FileManager : LibSassHost.IFileManager
        {
            private iWebsite WEBSITE { get; }

            public FileManager(iWebsite website)
            {
                this.WEBSITE = website;
            }

            public bool SupportsConversionToAbsolutePath => false;

            /// <summary>
            /// Existence checks and reads go through the website resources, while the current
            /// directory is a local file system path.
            /// </summary>
            public bool FileExists(string path)
            {
                return WEBSITE.RESOURCES.Exists(path);
            }

            public string GetCurrentDirectory()
            {
                return WEBSITE.FILESYSTEM.castLocalFile("/files/css");
            }

            public bool IsAbsolutePath(string path)
            {
                return path.StartsWith("/root");
            }

            public string ReadFile(string path)
            {
                return WEBSITE.RESOURCES.Text(path);
            }

            /// <summary>
            /// a.scss becomes /root/a.scss, /files/b.scss becomes /root/files/b.scss, and
            /// /root/c.scss is returned unchanged; IsAbsolutePath recognises the same prefix.
            /// </summary>
            public string ToAbsolutePath(string path)
            {
                if (path.StartsWith("/root")) return path;

                if(path.StartsWith("/"))
                {
                    return "/root" + path;
                }
                else
                {
                    return "/root/" + path;
                }
            }
        }
    }

}
