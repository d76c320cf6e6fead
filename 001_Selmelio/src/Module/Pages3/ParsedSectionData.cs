/*
 * Holds one placeholder's data and its rendered HTML. Rendering happens in the constructor, and
 * Parse later replaces that HTML with its recursively expanded form.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    public class ParsedSectionData
    {
        private iWebsite WEBSITE { get; }

        public ParsedSectionData(iWebsite website,string key, int level)
        {
            WEBSITE = website;
            Level = level;
            Key = key;
            Data = new(MatchedString);
            // Because rendering happens here, every instance calls the view layer as soon as the
            // match list is built, whether it is valid or not.
            Html = HtmlGetter();
        }

        public int Level { get; }

        public string MatchedString { get => $"{{{Key}}}"; }

        public string Key { get; }

        public DICT Data { get; set; }

        public string? Html { get; set; }

        /// <summary>
        /// HtmlParser substitutes only entries that have a section key; the others leave their
        /// placeholder text in place.
        /// </summary>
        public bool IsValid => Data != null && Data.Exists("section");

        public string? Module { get => Data.Get<string>("module"); }

        public string? Section { get => Data.Get<string>("section"); }

        public void Parse()
        {
            var parser = new HtmlParser(WEBSITE, Html);
            parser.Parse();
            Html = parser.ToString();
        }

        private string? HtmlGetter()
        {
            return WEBSITE.ViewsControllers().ToHtml(Data, WEBSITE.PagesAPI().Pages.Get(1));
        }
    }
}
