/*
 * Authorizes controller calls by parsing the bearer token, building an ArgyleFoxRequest for the
 * current website and rejecting unauthorized ones, then caching that request on the HttpContext.
 * Controllers derived from ArgyleFoxRequestController inherit the filter through the attribute and
 * read the cached request, session and user from it. Those properties therefore assume the filter
 * has already run.
 */
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan;

public class ArgyleFoxAccountRequiredAttribute : Attribute, IAsyncAuthorizationFilter
{
    public virtual Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        var tryParse = BearerToken.Parse(context.HttpContext);

        // A token parse failure returns 400 with the parse error, and an authorization failure
        // below returns 401.
        if (!tryParse)
        {
            System.Console.WriteLine($"[{nameof(ArgyleFoxAccountRequiredAttribute)}] token parse failed because {tryParse.ErrorMessage}");
            context.Result = new BadRequestObjectResult(new WebsiteRequestResponse
            {
                ErrorMessage = tryParse.ErrorMessage
            });

            return Task.CompletedTask;
        }

        var asServicesRequest = new ArgyleFoxRequest(context.HttpContext, Website.INSTANCE);

        if (!asServicesRequest.IsAuthorized)
        {
            context.Result = new UnauthorizedObjectResult(new WebsiteRequestResponse
            {
                ErrorMessage = "not authorized"
            });

            return Task.CompletedTask;
        }

        context.HttpContext.WithArgyleFoxRequest(asServicesRequest);
        
        return Task.CompletedTask;
    }
}

[ArgyleFoxAccountRequired]
public abstract class ArgyleFoxRequestController : ControllerBase
{
    protected static iWebsite WEBSITE => Website.INSTANCE;

    public ArgyleFoxRequestController()
    {
        // The logger is created on first use, not when the controller is constructed.
        _Logger = ApplicationExtensions.GetLazy(() => WEBSITE.SERVICE.GetLogger(this));
    }

    private Lazy<ConsoleLogger> _Logger { get; }

    protected ConsoleLogger Logger => _Logger.Value;
    
    protected ArgyleFoxRequest ArgyleFoxRequest => HttpContext.ArgyleFoxRequest();
    protected UserSession Session => ArgyleFoxRequest.Session;
    protected User Account => ArgyleFoxRequest.Session.User;
}
