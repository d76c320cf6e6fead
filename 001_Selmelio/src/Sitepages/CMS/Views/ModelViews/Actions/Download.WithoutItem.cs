using Selmelio.Core;
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/*
    # Download Actions
 
    What's happening here is: we show a Download button to someone. They press it.

    It POSTs the current form to the server, which redirects back with "_redirected" in the query string.

    On that request DownloadTo generates the file.

*/

public abstract class Download<TRequest> : RedirectedAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    
    public abstract bool DownloadTo(InstanceRequest<TRequest> req);
    public Download(View<TRequest> view, string label) : base(view,label)
    {
        Icon = "download";
    }

    /// <summary>
    /// DownloadTo signals failure through its return value; "Download failed" is used when it set
    /// no message of its own.
    /// </summary>
    public override bool OnBrowser(InstanceRequest<TRequest> req, out string errorMessage)
    {
        if(!DownloadTo(req))
        {
            errorMessage = req.Request.ErrorMessage.OrDefault("Download failed");
            return false;
        }
        // Null, not empty, on success; the caller reads it only when false is returned.
        errorMessage = null;
        return true;
    }
    
}
