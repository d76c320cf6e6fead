/*
 * Builds a button-styled element on top of A. The label goes into a Span child, and the class
 * attribute is set to button, replacing any class already there. An optional Font Awesome icon is
 * appended after the label.
 */
using Selmelio.Sitepages.CMS.HtmlElements;
using System;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class AButton : A
    {
        #region METHODS

        public AButton(string label)
        {
            var span = new Span();

            span.AddInnerText(label);

            InnerElements.Enqueue(span);

            Attributes["class"] = "button";
        }

        public AButton(string label, string fontAwesomeIcon)
        {
            var span = new Span();

            span.AddInnerText(label);

            InnerElements.Enqueue(span);

            Attributes["class"] = "button";

            // The icon is enqueued after the label span, so it renders after the text.
            AddIcon(fontAwesomeIcon);
        }

        public IIcon AddIcon(string fontAwesomeIcon)
        {
            IIcon faicon = new IIcon(fontAwesomeIcon);

            InnerElements.Enqueue(faicon);

            return faicon;
        }


    

        #endregion
    }
}
