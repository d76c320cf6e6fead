/*
 * Non-generic button column that names the row property holding the id instead of using a
 * delegate. It takes its label, its type and a width of 60 from the given button.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json.Linq;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ActionButtonColumn : Column
    {
        public ActionButtonColumn() { }

        public ActionButtonColumn(Button button)
        {
            Label = button.Label;
            Button = button;
            Type = "Button";

            Style.Width = 60;
        }

        /// <summary>
        /// Chains to the one-argument constructor and also records idProperty in Property.
        /// </summary>
        public ActionButtonColumn(Button button, string idProperty)
            : this(button)
        {
            Label = button.Label;
            Button = button;
            Type = "Button";
            Property = idProperty;
            Style.Width = 60;
        }

        public Button Button { get; set; }
        public string DisplayableProperty { get; set; }

        /// <summary>
        /// Invalid when there is no button or when the button's type is Hidden.
        /// </summary>
        public override bool IsValid()
        {
            return Button != null && Button.Type != ButtonTypes.Hidden;
        }
    }
}
