/*
 * Base class for API controllers that gives lazy access to the shared website's logger and to a
 * WebsiteRequest wrapping the current request.
 */
using Selmelio.Core;
using Microsoft.AspNetCore.Mvc;

namespace Selmelio.Sitepages.CMS;

public abstract class WebsiteRequestController : ControllerBase
{
    public WebsiteRequestController()
    {
        _Logger = ApplicationExtensions.GetLazy(() => Website.INSTANCE.SERVICE.GetLogger(this));
        // Lazy so HttpContext is read on first use, after the framework has set the controller
        // context.
        _WebsiteRequest = ApplicationExtensions.GetLazy(() => new WebsiteRequest(HttpContext, WEBSITE));
    }

    protected static iWebsite WEBSITE => Website.INSTANCE;
    Lazy<ConsoleLogger> _Logger { get; }
    protected ConsoleLogger Logger => _Logger.Value;


    Lazy<WebsiteRequest> _WebsiteRequest { get; }
    public Selmelio.Sitepages.CMS.WebsiteRequest WebsiteRequest => _WebsiteRequest.Value;
}
