/*
 * Expands brace-delimited placeholders in an HTML string. Each span becomes a section whose
 * rendered HTML is expanded by a nested parser before being substituted back, so sections can
 * contain further sections.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3
{
    public class HtmlParser
    {
        public const string JsonPattern = @"\{(.+?)\}";

        private string Html;

        private iWebsite WEBSITE { get; }

        public HtmlParser(iWebsite website, string html)
        {
            WEBSITE = website;
            Html = html;
            _Matches = ApplicationExtensions.GetLazy<List<ParsedSectionData>>(MatchesGetter);
        }

        private Lazy<List<ParsedSectionData>> _Matches { get; }

        public List<ParsedSectionData> Matches => _Matches.Value;

        private List<ParsedSectionData> MatchesGetter()
        {
            return Html
                .FindPattern(JsonPattern)
                .Where(s => s.Contains(":"))
                .Select(s => new ParsedSectionData(WEBSITE, s, 0))
                .ToList();
        }

        public void Parse()
        {
            // Nested sections are expanded first. The lazy list caches these same objects, so the
            // second loop substitutes their expanded HTML.
            foreach (var match in Matches)
                match.Parse();

            foreach (var match in Matches.Where(m => m.IsValid))
                Html = Html.ReplacePlaceholder(match.Key, match.Html);
        }

        public override string ToString()
        {
            return Html;
        }
    }
}
