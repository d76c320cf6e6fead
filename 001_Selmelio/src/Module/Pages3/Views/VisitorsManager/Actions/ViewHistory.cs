/*
 * Action that shows one visitor's browsing history. It looks up the visitor by the request's id,
 * then either sets an error or sets a message whose body is the visitor's history HTML.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.Pages3.Views.PagesManager;
using System;

namespace Selmelio.Module.Pages3.Views.VisitorsManager.Actions
{
    public class ViewHistory : PluginViewAction
    {
        API API { get { return WEBSITE.PagesAPI(); } }

        /// <summary>
        /// No input form and no refresh afterwards: the handler only reads data and sets a message.
        /// </summary>
        public ViewHistory(PluginView view) : base(view)
        {
            ContainsInput   = false;
            IsButton        = false;
            Icon            = "search";
            RefreshAfter    = false;
        }

        public const string ACTION  = "ViewHistory";
        public const string LABEL   = "View Browsing History";

        public override string Name => ACTION;

        public override string Label => LABEL;

        public override Func<InstanceRequest<ArgyleFoxRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<ArgyleFoxRequest> req)
        {
            // An unknown id returns false after setting the error and never reaches the history
            // lookup.
            if ( !API.Visitors.Get(req.GetIdFor(this), out Visitor v) )
            {
                req.SetErrorMessage("Visitor not found.");
                return false;
            }

            req.SetMessageTo($"Visitor #{v.Id} Browsing History", v.GetBrowsingHistoryHtml());

            return true;
        }
    }
}
