/*
 * Models an HTML anchor element whose href is read from and written to the attribute dictionary of
 * its base element.
 */
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class A : HtmlBaseElement
    {
        public const string HtmlElementType = "a";

        public A() : base(HtmlElementType)
        {

        }
        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }
        public string Href
        {
            get
            {
                // A missing href reads as an empty string instead of throwing, and setting it adds
                // or overwrites the entry.
                if (Attributes.ContainsKey("href"))
                {
                    return Attributes["href"];
                }
                return string.Empty;
            }
            set
            {
                Attributes["href"] = value;
            }
        }
    }
}
