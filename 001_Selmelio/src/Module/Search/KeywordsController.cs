/*
 * Serves GET /keywords/{slug}. It lower-cases the slug, finds the keyword through the BySlug
 * lookup and returns its rendered page as text/html. Empty slugs, unknown slugs and disabled
 * keywords all produce 404.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Selmelio.Module.Search
{
    [ApiController]
    [Route("keywords")]
    public class KeywordsController : ControllerBase
    {
        private API API { get { return Website.INSTANCE.SearchAPI(); } }
        
        public KeywordsController()
        {
        }
        
        [HttpGet("{slug}")]
        public async Task<IActionResult> Get(string slug)
        {
            if (slug.IsEmpty())
            {
                ConsoleLogger.Important(this, "path.length is 0");
                return NotFound();
            }

            // BySlug applies no normaliser of its own, so only keywords whose stored clean URLs
            // are lower case can match.
            slug = slug.ToLower();

            ConsoleLogger.Important(this, $"[{HttpContext.Connection.RemoteIpAddress}] /keywords/{slug}");

            if (!API.Keywords.BySlug.TryGetValue(slug, out Keyword keyword))
            {
                ConsoleLogger.Important(this, $"[{slug}] not found");
                return NotFound();
            }

            // A disabled keyword answers 404, so it looks the same as one that does not exist.
            if (!keyword.IsEnabled)
            {
                return NotFound();
            }

            string content = await keyword.ToPage().ToHtml();
            return Content(content, "text/html");
        }
    }
}
