/*
 * Tab plugin that owns a collection of widgets and renders them as its HTML, ignoring the request
 * passed to ToHtml. AddTo registers the object with a tab at most once.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html {
    public class ObjectHtml<TRequest> : iHtml<TRequest>, iPlugin<TRequest> where TRequest : class, iWebsiteRequest {
        public Tab<TRequest> Tab { get; }

        public ObjectHtml(Sitepages.CMS.Views.ModelViews.Tab<TRequest> tab) {
            this.Tab = tab;
            this.Widgets = new Widgets<TRequest>(this);
        }

        /// <summary>
        /// Guards AddTo so repeated calls add this object to a tab only once, even when a different
        /// tab is passed.
        /// </summary>
        bool IsAddedToTab;

        public void Invalidate() {
        }

        public Widgets<TRequest> Widgets { get; }

        public string ToHtml(TRequest req) {
            return Widgets.ToHtml().ToString();
        }

        public void AddTo(Sitepages.CMS.Views.ModelViews.Tab<TRequest> tab) {
            if (IsAddedToTab)
                return;

            IsAddedToTab = true;
            tab.AddHtml(this);
        }
    }
}
