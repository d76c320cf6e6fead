/*
 * Non-generic link column that identifies the link text and the id by property names. It stores
 * the text property in Property and the id property in IdProperty, and converts the button to a
 * link.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ActionLinkColumn : Column
    {
        public ActionLinkColumn() { }

        public ActionLinkColumn(Button button, string label, string textProperty, string idProperty)
        {
            Label = label;
            Button = button?.AsType(ButtonTypes.Link);
            Type = "Link";
            Property = textProperty;
            IdProperty = idProperty;
        }

        public string IdProperty { get; set; }
        public Button Button { get; set; }
        public string DisplayableProperty { get; set; }

        /// <summary>
        /// Invalid without a button or with a Hidden button.
        /// </summary>
        public override bool IsValid()
        {
            return Button != null && Button.Type != ButtonTypes.Hidden;
        }
    }
}
