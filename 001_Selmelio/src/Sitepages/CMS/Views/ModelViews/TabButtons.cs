/*
 * Button bar for a single tab. Every added button is tagged with the tab's Name, both as a
 * data-tab attribute and, for a ModelViews.Button, in its Vars under "tab". The rendered buttons
 * are wrapped in a ul with class tab-buttons.
 */
using Selmelio.Module.Pages3.Content;


namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public class TabButtons<TRequest>: Buttons<TRequest>
        where TRequest : class, iWebsiteRequest
    {
        Tab<TRequest> Tab { get; }

        public TabButtons(Tab<TRequest> tab): base(tab.Instance)
        {
            Tab = tab;
        }

        public override Selmelio.Module.Pages3.Content.Button Add(Action<TRequest> action)
        {
            var button = base.Add(action);

            button.WithAttribute("data-tab", Tab.Name);

            if(button is ModelViews.Button button2)
            {
                button2.Vars["tab"] = Tab.Name;
            }

            return button;
        }

        public override string ToHtml()
        {
            return "<ul class=\"tab-buttons\">" + base.ToHtml() + "</ul>";
        }
    }
}
