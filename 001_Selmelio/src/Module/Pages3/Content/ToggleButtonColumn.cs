/*
 * Turns the action button column into an on/off toggle whose icon follows each row's status. The
 * base ToCell calls GetIcon virtually, so overriding GetIcon is enough for every cell to get
 * "toggle-on" or "toggle-off" from the status delegate.
 */
using Selmelio.Sitepages.CMS.HtmlStyles;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Pages3.Content
{
    public class ToggleButtonColumn<T> : ActionButtonColumn<T> where T : class
    {
        public ToggleButtonColumn() { }

        public ToggleButtonColumn(Button button, Func<T, string> idGetter, Func<T, bool> status) : base(button, idGetter)
        {
            StatusGetter = status;
            // Replaces the "Button" type that the base constructor set.
            Type = "Toggle";
            Button?.AsToggle();
        }

        [JsonIgnore]
        Func<T, bool> StatusGetter { get; }

        /// <summary>
        /// Ignores the button's own icon; a row whose status delegate returns false shows
        /// "toggle-off".
        /// </summary>
        protected override string GetIcon(T item)
        {
            if (StatusGetter(item)) return "toggle-on";
            return "toggle-off";
        }
    }
}
