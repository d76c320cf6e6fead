/*
 * Contract for an element that renders itself to HTML. It holds a string attribute map and a
 * first-in, first-out queue of child elements of the same contract.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements;

public interface iHtmlElement
{
    Dictionary<string, string> Attributes { get; }

    string ToHtml();
    void AddAttribute(string key, string value);

    string ElementType { get; }
    bool RequiresClosingTag { get; set; }
    ConcurrentQueue<iHtmlElement> InnerElements { get; }
    string Placeholder { get; set; }
}
