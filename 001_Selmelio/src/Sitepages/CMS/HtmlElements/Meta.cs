/*
 * Self-closing meta element built with zero, one or two attribute pairs; Meta with charset and
 * utf-8 renders as a meta tag carrying charset set to utf-8 and closed with a slash.
 */
using Selmelio.Sitepages.CMS.HtmlElements;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Meta : HtmlBaseElement
    {
        #region CONSTANTS

        public const string HtmlElementType = "meta";

        #endregion

        #region CONSTRUCTORS

        public Meta():base("meta")
        {
            // With no children, turning off the closing tag makes ToHtml end the tag with a slash.
            RequiresClosingTag = false;
        }

        public Meta(string key, string value) : base("meta")
        {
            RequiresClosingTag = false;

            AddAttribute(key, value);
        }

        public Meta(string key1, string value1, string key2, string value2) : base("meta")
        {
            RequiresClosingTag = false;

            AddAttribute(key1, value1);
            AddAttribute(key2, value2);
        }

        #endregion

        #region METHODS

        public override Dictionary<string, string> AttributesGetter()
        {
            return new Dictionary<string, string>();
        }

        #endregion
    }
}
