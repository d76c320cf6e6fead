/*
 * Defines the plain CSS field. It runs the same check as the SCSS field: the decoded declarations
 * are wrapped in a div block, placed after the site's Sass variables and test-compiled, and a
 * failure rejects the update with an HTML error page. Only the editor mode and the helper text
 * differ.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using Selmelio.Sitepages.CMS.Libraries;
namespace Selmelio.Module.SolriVan.FieldTypes.Code
{
    [FieldType(NAME, "CSS: CSS Properties and Values")]
    public class CssPlain : Code
    {
        public const string NAME = "css-plain";

        public const string CSSHelperText =
                "<p>Example:</p><ul>" +
            "<li>" +
            "font-size: 16px; color: #FFFFFF; padding: 25px 0; " +
            "</li>" +
            "</ul>";

        public CssPlain(DatastoreItem item, DatastoreField field) : base(item, field, "text/css") 
        {
            this.HelperText = CSSHelperText;
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            string themeVariablesScss = "";
            if (this.WEBSITE.PagesAPI() != null)
            {
                themeVariablesScss = this.WEBSITE.PagesAPI().Settings.SassVariablesScss();
            }

            // An empty value skips decoding; otherwise a Base64 decoding exception ends the update
            // with false and the exception's message.
            if (!request.FinalValue.IsEmpty())
            {
                try
                {
                    request.FinalValue = request.FinalValue.FromBase64();
                }
                catch (Exception e)
                {
                    errorMessage = "error converting input because " + e.Message;
                    return false;
                }
            }

            // Wrapping turns bare declarations such as padding: 25px 0; into a rule the Sass
            // compiler accepts; the compiled output is discarded.
            SassCompiler css_compiler = new SassCompiler(this.WEBSITE, themeVariablesScss + "div {" + request.FinalValue + "}");
            
            if (!css_compiler.Compile(out string compiled,out errorMessage))
            {
                errorMessage = "<h1>Uh oh :(</h1>" +
                        "<p>There are some problems in your css code. Nothing was updated.</p>" +
                        "<p>Error message=<pre>" + System.Net.WebUtility.HtmlEncode(errorMessage) + "</pre></p>" +
                        "<div><textarea style=\"width: 1200px; height: 400px; max-width: 100vw;\">" + System.Net.WebUtility.HtmlEncode(themeVariablesScss + "div {" + request.FinalValue + "}") + "</textarea></div>";
                return false;
            }

            // Hands over to Code.Update, which takes FinalValue from the decoded RequestedValue.
            return base.Update(request, out errorMessage);
        }

        /// <summary>
        /// Falls back to CSSHelperText only when no description is passed; an empty string is kept
        /// as given.
        /// </summary>
        public static DatastoreField.Model ToModel(string name, string label = "CSS", string? description = null)
        {
            if (description == null)
            {
                description = CSSHelperText;
            }

            return new DatastoreField.Model()
            {
                Name = name,
                Label = label,
                Type = NAME,
                Description = description,
            };
        }
    }
}
