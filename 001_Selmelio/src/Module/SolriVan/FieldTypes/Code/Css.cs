/*
 * Defines the SCSS style field, which holds bare property declarations rather than full rules.
 * Before saving, the decoded input is wrapped in a div block, placed after the site's Sass theme
 * variables and test-compiled. A compile failure rejects the update with an HTML error page;
 * otherwise the Code update step runs.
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
    [FieldType(NAME, "CSS: Scss Compatible Properties and Values")]
    public class Css : Code
    {
        public const string NAME = "css";

        /// <summary>
        /// The constructor sets this as the helper text. Its example uses $-variables, which
        /// compile only because Update puts the theme variables in front.
        /// </summary>
        public const string CSSHelperText =
                "<p>Example:</p><ul>" +
            "<li>" +
            "font-size: 16px; color: #FFFFFF; background-color: $primary-colour; padding: 25px 0; background-image: $logourl;" +
            "</li>" +
            "</ul>" +
            "<p><a class=\"pages3-sass-variables-button\"><span>Here is a list of available Sass variables that you can use.</span><i class=\"fa fa-external-link\"></i></a></p>";

        public Css(DatastoreItem item, DatastoreField field) : base(item, field, "text/x-scss") 
        {
            this.HelperText = CSSHelperText;
        }

        

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {

            // Stays empty when the site has no pages API, and then any $-variable in the input
            // fails to compile.
            string themeVariablesScss = "";

            if (this.WEBSITE.PagesAPI() != null)
            {
                themeVariablesScss = this.WEBSITE.PagesAPI().Settings.SassVariablesScss();
            }




            // A non-empty FinalValue is treated as Base64; a decoding exception rejects the update
            // with the exception's message, and nothing is compiled.
            if (!request.FinalValue.IsEmpty())
            {
                try
                {
                    request.FinalValue = request.FinalValue.FromBase64();

                }
                catch (Exception e)
                {
                    errorMessage = "error converting input because " + e.Message; return false;
                }
            }

            // Declarations are not a valid stylesheet on their own, so they go inside div { }. For
            // the input color: red; the compiler sees the variables followed by div {color: red;}.
            // The compiled CSS is not kept; only success matters.
            SassCompiler css_compiler = new SassCompiler(this.WEBSITE, themeVariablesScss + "div {" + request.FinalValue + "}");

            if (!css_compiler.Compile(out string compiled, out errorMessage))
            {
                // The compiler message and the full compiled source are both HTML-encoded, so the
                // error can be shown as HTML without the user's code being read as markup.
                errorMessage = "<h1>Uh oh :(</h1>" +
                        "<p>There are some problems in your css code. Nothing was updated.</p>" +
                        "<p>Error message=<pre>" + System.Net.WebUtility.HtmlEncode(errorMessage) + "</pre></p>" +
                        "<div><textarea style=\"width: 1200px; height: 400px; max-width: 100vw;font-size:10px;\">" + System.Net.WebUtility.HtmlEncode(themeVariablesScss + "div {" + request.FinalValue + "}") + "</textarea></div>";
                return false;
            }

            // Continues into Code.Update, which sets FinalValue again by decoding RequestedValue.
            return base.Update(request, out errorMessage);
        }

        public static DatastoreField.Model ToModel(string name, string label = "CSS/SASS Code",
            string description =
                "<p>Example:</p><ul>" +
                "<li>" +
                "font-size: 16px; color: #FFFFFF; background-color: $primary-colour; padding: 25px 0; background-image: $logourl;" +
                "</li>" +
                "</ul>" +
                "<p><a class=\"pages3-sass-variables-button\"><span>Here is a list of available Sass variables that you can use.</span><i class=\"fa fa-external-link\"></i></a></p>")
        {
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
