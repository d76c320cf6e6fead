/*
 * Wraps a stored item whose "templatepath" names a template resource; ToHtml returns that template
 * with its year and timestamp placeholders filled and run through HtmlParser. The result is
 * computed once through a Lazy, so year and timestamp keep their first-access values for the life
 * of the instance.
 */
using System;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    public class Scaffolding : Item
    {
        public const string Spid = "pages-scaffolding";

        public Scaffolding(API api, DatastoreItem item) : base(api, item)
        {
            Parsed = this.GetLazy<string>(ParsedGetter);
        }

        public string TemplatePath => Data.Get("templatepath");

        private Lazy<string> Parsed { get; }

        private string ParsedGetter()
        {
            var content = new System.Text.StringBuilder(WEBSITE.RESOURCES.Text(TemplatePath)
                .ReplacePlaceholder("year", DateTime.Now.Year.ToString())
                .ReplacePlaceholder("timestamp", StringExtensions.TimeStamp()));
            
            var tag = new HtmlParser(WEBSITE, content.ToString()); 
            tag.Parse();
           
            return tag.ToString();
        }

        public string ToHtml()
        {
            return Parsed.Value;
        }
    }
}
