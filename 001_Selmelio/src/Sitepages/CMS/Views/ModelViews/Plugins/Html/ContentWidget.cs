/*
 * Widget whose body is whatever the supplied delegate returns, called anew on each render, and
 * whose CSS type passed to the base is "Content".
 */
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html {
    public class ContentWidget<TRequest> : Widget<TRequest> where TRequest : class, iWebsiteRequest {
        public ContentWidget(ObjectHtml<TRequest> html, System.Func<string> toHtmlEr) : base(html, "Content") {
            this.ToHtmlEr = toHtmlEr;
        }
        private System.Func<string> ToHtmlEr { get; }
        public override string ToHtml()
        {
            return ToHtmlEr.Invoke();
        }
    }
}
