/*
 * Base for item-bound downloads on the redirect flow: on the redirected request, OnBrowser calls
 * DownloadTo.
 */
using Selmelio.Core;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public abstract class Download<TRequest, T> : RedirectedAction<TRequest,T>
    where TRequest : class, iWebsiteRequest
    where T : OfItem
{
    
   
    /// <summary>
    /// Nothing is returned, so an implementation signals failure only by setting the request's
    /// error message; OnBrowser treats any non-empty message as failure.
    /// </summary>
    public abstract void DownloadTo(InstanceRequest<TRequest> req);
    public Download(View<TRequest> view, string label) : base(view,label)
    {
        Icon = "download";
    }

    public override bool OnBrowser(InstanceRequest<TRequest> req, out string errorMessage)
    {
        DownloadTo(req);
        errorMessage = req.Request.ErrorMessage;
        return errorMessage.IsEmpty();
    }

}
