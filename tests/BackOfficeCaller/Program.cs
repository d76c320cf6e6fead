// A caller of the framework, for the tests: it starts the framework as PlcServer does (its
// settings from the "ArgyleFox" configuration section) on http://127.0.0.1:8001, and serves
// GET /caller/account, a route of a controller derived from ArgyleFoxRequestController,
// POST /caller/keywords, which makes a search keyword through the Search module's API, and the
// plugin parts of Plugin.cs.
// With a command line (e.g. -action create-user) it runs that job and exits, as PlcServer does.
using Microsoft.AspNetCore.Mvc;
using Selmelio.Module.Search;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS;

namespace BackOfficeCaller;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.AddArgyleFox();
        var app = builder.Build();
        app.Urls.Add("http://127.0.0.1:8001");
        await app.UseArgyleFox(args);
    }
}

[ApiController]
[Route("caller")]
public class CallerController : ArgyleFoxRequestController
{
    /// <summary>
    /// The signed-in account of the bearer token.
    /// </summary>
    [HttpGet("account")]
    public object GetAccount() => new { Account.Email, Session.Sid };

    /// <summary>
    /// The keyword, made when missing.
    /// </summary>
    [HttpPost("keywords")]
    public object CreateKeyword([FromForm] string keyword) => new { WEBSITE.SearchAPI().Keywords.GetOrCreate(keyword).Id };
}
