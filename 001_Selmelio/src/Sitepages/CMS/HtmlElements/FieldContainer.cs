/*
 * Composes a form field as a div of class field-container holding, in order, a cog icon, an input
 * element and a label div, matching the markup in the block comment below. The constructors differ
 * in where the input and the label text come from: a new text input with an empty label, a given
 * input whose placeholder becomes the label text, or a given input plus an explicit label that
 * also fills an empty placeholder. IsCheckbox adds or removes one extra class on the container
 * afterwards.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    /*
    <div class="field-container">
        <i class="fa fa-cog field-icon"></i>
        <input type="text" name="three-two-one" value="#!#product_three_two_one#!#" />
        <div class="label">
            Highlight 3-2-1
        </div>
    </div>
    */
    public class FieldContainer : Div
    {
        private const string CheckboxClass = "checkbox-container";

        public IIcon Icon { get; }
        public iHtmlElement Input { get; }
        public Div Label { get; }

        private bool _IsCheckbox;

        /// <summary>
        /// Setting true adds checkbox-container next to field-container; setting false removes only
        /// that class and leaves any others in place.
        /// </summary>
        public bool IsCheckbox
        {
            get => _IsCheckbox;
            set
            {
                _IsCheckbox = value;

                if (_IsCheckbox)
                {
                    AddClass(CheckboxClass);
                }
                else
                {
                    RemoveClass(CheckboxClass);
                }
            }
        }



        #region CONSTRUCTORS

        public FieldContainer()
        {
            Attributes["class"] = "field-container";
            Icon = new IIcon("cog");
            InnerElements.Enqueue(Icon);
            Input = new Input("text");
            InnerElements.Enqueue(Input);
            Label = new Div();
            Label.AddClass("label");
            InnerElements.Enqueue(Label);
        }

        public FieldContainer(iHtmlElement input)
        {
            Attributes["class"] = "field-container";
            // Only this constructor marks the container with data-type Textbox.
            Attributes["data-type"] = "Textbox";
            Icon = new IIcon("cog");
            InnerElements.Enqueue(Icon);
            Input = input;
            InnerElements.Enqueue(Input);
            Label = new Div();
            Label.AddClass("label");
            // The label text is read from the input's placeholder once, here; later placeholder
            // changes do not update it.
            Label.AddInnerText(input.Placeholder);
            InnerElements.Enqueue(Label);
        }

        public FieldContainer(iHtmlElement input, string label)
        {
            Attributes["class"] = "field-container";
            Icon = new IIcon("cog");
            InnerElements.Enqueue(Icon);
            Input = input;

            // An input that already has a placeholder keeps it; only an empty one takes the label,
            // so an input without a placeholder given the label Name ends up with placeholder
            // Name.
            if (Input.Placeholder.IsEmpty())
            {
                Input.Placeholder = label;
            }

            InnerElements.Enqueue(Input);
            Label = new Div();
            Label.AddClass("label");
            Label.AddInnerText(label);
            InnerElements.Enqueue(Label);
        }

        #endregion
    }
}
