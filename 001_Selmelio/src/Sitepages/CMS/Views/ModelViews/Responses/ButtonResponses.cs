/*
 * Two responses. One relabels a single button, found by its data-action and data-id attributes,
 * and can move on to the next one; the other asks for navigation to a URL.
 */
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Responses
{
    public class SetButtonLabel : Response
    {
        public SetButtonLabel(string actionKey, int id, string label, bool moveToNext) : base("setButtonLabel")
        {
            Action = actionKey;
            Label = label;
            Id = id;
            MoveToNext = moveToNext;
        }

        public string Action { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Built from Action and Id on every read. For Action "save" and Id 7 this yields
        /// [data-action="save"][data-id="7"].
        /// </summary>
        public string Selector { get { return $"[data-action=\"{Action}\"][data-id=\"{Id}\"]"; } }

        public string Label { get; set; }

        public bool MoveToNext { get; set; } = false;


    }

    public class Redirect : Response
    {
        public Redirect(string url, bool newWindow) : base("redirect")
        {
            Url = url;
            NewWindow = newWindow;
        }

        public string Url { get; set; }
        public bool NewWindow { get; set; }
    }
}
