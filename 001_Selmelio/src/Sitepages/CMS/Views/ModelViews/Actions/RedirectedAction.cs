using Selmelio.Module.Do;
using System.Collections.Generic;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/*
    # Download Actions
 
    What's happening here is: we show a Download button to someone. They press it.

    It POSTs the current form to the server.

    Not sure how to implement a browser file download functionality with a POST, though...

    So, we do something sneaky.
    
    When someone clicks the download button, we redirect that person to the same SPID/ID but this time we add "_redirected" to the query string.

    Then that action is automatically performed by the server at page load time...

*/

public abstract class RedirectedAction<TRequest,T> : Action<TRequest, T>
    where TRequest : class, iWebsiteRequest
    where T : OfItem
{
    /// <summary>
    /// Name is the MD5 of the full type name, so each subclass gets a stable action name that stays
    /// the same across the POST and the redirected GET.
    /// </summary>
    public RedirectedAction(View<TRequest> view, string label) : base(view)
    {
        Name = GetType().FullName.ToMD5();
        Label = label;
        Icon = "external-link";
        RefreshAfter = false;
    }
    public override string Name { get; }
    public override string Label { get; }
    /// <summary>
    /// Sealed so subclasses cannot skip the redirect branch; they hook in through OnInvoke,
    /// OnQueryString and OnBrowser instead.
    /// </summary>
    public sealed override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req)
    {
        bool result = OnInvoke(req);
        // RefreshAfter starts false here, so the instance is refreshed only when a subclass turns
        // it on, and the refresh runs even when the action failed.
        if(RefreshAfter)
        {
            await req.Instance.Refresh();
        }
        if(!result)
        {
            return new AsyncResult(req.Request.ErrorMessage);
        } else
        {
            return AsyncResult.Success;
        }
    }
    private bool OnInvoke(InstanceRequest<TRequest> req)
    {
        // The second request carries "_redirected", so here the real work runs through OnBrowser
        // instead of redirecting again, which is what stops a redirect loop.
        if (req.QueryString.ContainsKey("_redirected"))
        {
            string errorMessage;
            if(!OnBrowser(req, out errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            return true;
        }
        // this may set _redirected or not. because child classes that have to call a 3rd party may not need to, but still branch through this path.
        bool shouldRedirect;
        if(!OnInvoke(req, out shouldRedirect))
        {
            return false;
        }
        // A subclass that did its work in OnInvoke can return false in shouldRedirect to finish on
        // the first request with no redirect.
        if (!shouldRedirect)
        {
            return true;
        }
        // The current query string is copied into a new dictionary so that the extra keys do not
        // touch req.QueryString.
        Dictionary<string,string> d = new Dictionary<string, string>().Extend(req.QueryString);
        OnQueryString(d);
        // Set after OnQueryString so a subclass cannot remove or overwrite the marker that selects
        // the OnBrowser branch.
        d["_redirected"] = "1";
        req.AddRedirectResponse(req.Request.ToUrl(d),true);
        return true;

    }
    /// <summary>
    /// it's the actual action that works.
    /// </summary>
    public abstract bool OnBrowser(InstanceRequest<TRequest> req, out string errorMessage);

    /// <summary>
    /// By default this always redirects and reports success.
    /// </summary>
    public virtual bool OnInvoke(InstanceRequest<TRequest> req, out bool shouldRedirect)
    {
        shouldRedirect = true;
        return true;
    }
    public virtual void OnQueryString(Dictionary<string,string> queryString)
    {

    }

    public override Task<AsyncResult<Input>> GetInput(InstanceRequest<TRequest> req)
    {
        Input? input = Input(req);
        if(input == null)
        {
            return Task.FromResult(new AsyncResult<Input>(req.Request.ErrorMessage));
        } else
        {
            return Task.FromResult(new AsyncResult<Input>(input));
        }
    }

    /// <summary>
    /// Returning null makes GetInput report the request's current error message instead of an
    /// input.
    /// </summary>
    public virtual Input? Input(InstanceRequest<TRequest> req)
    {
        return null;
    }
}

public abstract class RedirectedAction<TRequest> : Action<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public RedirectedAction(View<TRequest> view, string label) : base(view)
    {
        Name = GetType().FullName.ToMD5();
        Label = label;
        Icon = "external-link";
        RefreshAfter = false;
    }
    public override string Name { get; }
    public override string Label { get; }
    public sealed override async Task<AsyncResult> Execute(InstanceRequest<TRequest> req)
    {
        bool result = OnInvoke(req);
        if (RefreshAfter)
        {
            await req.Instance.Refresh();
        }
        if (!result)
        {
            return new AsyncResult(req.Request.ErrorMessage);
        }
        else
        {
            return AsyncResult.Success;
        }
    }
    /// <summary>
    /// Unlike the two-parameter version, this always redirects on the first request and has no
    /// OnQueryString hook.
    /// </summary>
    public virtual bool OnInvoke(InstanceRequest<TRequest> req)
    {
        if (req.QueryString.ContainsKey("_redirected"))
        {
            string errorMessage;
            if (!OnBrowser(req, out errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }
            return true;
        }
        Dictionary<string, string> d = new Dictionary<string, string>().Extend(req.QueryString);
        d["_redirected"] = "1";
        req.AddRedirectResponse(req.Request.ToUrl(d), true);
        return true;

    }
    /// <summary>
    /// it's the actual action that works.
    /// </summary>
    public abstract bool OnBrowser(InstanceRequest<TRequest> req, out string errorMessage);

    public override Task<AsyncResult<Input>> GetInput(InstanceRequest<TRequest> req)
    {
        Input? input = Input(req);
        if (input == null)
        {
            return Task.FromResult(new AsyncResult<Input>(req.Request.ErrorMessage));
        }
        else
        {
            return Task.FromResult(new AsyncResult<Input>(input));
        }
    }

    public virtual Input? Input(InstanceRequest<TRequest> req)
    {
        return null;
    }

}
