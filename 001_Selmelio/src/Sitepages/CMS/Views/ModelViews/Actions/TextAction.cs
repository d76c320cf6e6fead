/*
 * Provides popup-form actions that edit one string property of an item found by id. Input looks up
 * the item with GetItem and builds a one-field form prefilled from GetPropertyValue. OnRequest
 * looks the item up again, writes the posted "value" through SetPropertyValue and sends back fresh
 * button text from GetText. Subclasses supply the lookup, getter and setter. EditColor fixes the
 * label and icon and renders the value as a colored swatch.
 */
using Selmelio.Module.Pages3;
using Selmelio.Module.Pages3.Content;
using Microsoft.AspNetCore.Http;
using System.Net;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions
{
    public abstract class SetItemProperty<TRequest, T> : TextAction<TRequest, T>
        where T : class, iItem
        where TRequest : class, iWebsiteRequest
    {
        /// <summary>
        /// OnRequest and Input both treat a false result as not found and report the requested id
        /// in an error message.
        /// </summary>
        public abstract bool GetItem(int id, out T item);
        public abstract string GetPropertyValue(T item);
        public abstract void SetPropertyValue(T item, string value);

        public SetItemProperty(View<TRequest> view) : base(view)
        {
            ContainsInput = true;
            RefreshAfter = false;
            // With IsButton false, this action is left out of the button dictionary that
            // SerializablePlugin builds.
            IsButton = false;
        }

        public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;


        private bool OnRequest(InstanceRequest<TRequest> req)
        {
            if (!GetItem(req.GetIdFor(this), out var item))
            {
                req.SetErrorMessage($"item [{req.GetIdFor(this)}] not found.");
                return false;
            }

            // The field name "value" must match the variable name that Input passes to
            // GetInputField, or the setter receives a different posted field.
            SetPropertyValue(item, req.Request.Post.Get("value"));
            // GetText runs after the setter, so the returned label shows the new value; the
            // response is keyed by this action and the item's id.
            req.AddSetButtonLabelResponse(this, item.Id, GetText(item));
            return true;
        }

        public override Selmelio.Module.Do.Input Input(InstanceRequest<TRequest> req)
        {
            if (!GetItem(req.GetIdFor(this), out var item))
            {
                req.SetErrorMessage($"item [{req.GetIdFor(this)}] not found.");
                return null;
            }

            var input = new Selmelio.Module.Do.Input()
            {
                Title = Label,
                Type = Selmelio.Module.Do.Input.Types.Form,
                Fields = new List<Selmelio.Module.Do.InputField>()
            {
                GetInputField("value", item)
            }
            };
            return input;
        }

        /// <summary>
        /// Virtual so a subclass can return another field type; the default is a text field
        /// labelled with Label and holding the current value.
        /// </summary>
        public virtual Selmelio.Module.Do.InputField GetInputField(string variable, T item)
        {
            return new Selmelio.Module.Do.Fields.TextField(variable, Label, GetPropertyValue(item));
        }
    }

    public abstract class EditColor<TRequest, T> : SetItemProperty<TRequest, T>
        where T : class, iItem
        where TRequest : class, iWebsiteRequest
    {
        public EditColor(View<TRequest> view) : base(view)
        {
            Icon = "paint-brush";
        }

        public override string Label => "Color";

        public override string GetText(T item)
        {
            // The encoded value fills both the style and the visible text, so a stored value
            // "#F00" renders a red swatch reading #F00.
            var color = WebUtility.HtmlEncode(GetPropertyValue(item));
            return $"<div class=\"color-button\" style=\"background-color:{color}; color: #FFF;\">{color}</div>";
        }
    }
}
