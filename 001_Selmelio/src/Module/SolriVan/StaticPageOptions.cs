/*
 * Holds a static page's title and HTML body as plain settable values.
 */
namespace Selmelio.Module.SolriVan
{
    public class StaticPageOptions
    {
        public string Title { get; set; }
        public string Html { get; set; }
    }
}
