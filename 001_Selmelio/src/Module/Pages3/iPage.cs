/*
 * Contract for a publishable page: its name, slug, search metadata, share image and backing
 * datastore item, and ways to render it as HTML, a draft preview, JavaScript or a DICT.
 */
using Selmelio.Core;
using System.Threading.Tasks;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3;

public interface IPage
{
    String                          Name { get; }
    String                          Title { get; }
    String                          Slug { get; }
    String                          Description { get; }
    String                          Keywords { get; }
    String                          ThemeColor { get; }
    String                          ImageUrl { get; }
    Int32                           ImageWidth { get; }
    Int32                           ImageHeight { get; }
    DatastoreItem                   DatastoreItem { get; }
    Boolean                         IsBlockedFromSearchEngines { get; }
    void                            Invalidate();
    /// <summary>
    /// ToHtml is the only asynchronous render; the others return their strings directly.
    /// </summary>
    Task<String>                    ToHtml();
    String                          ToDraftPreview();
    String                          ToJavaScript();
    DICT                            ToDict();
}
