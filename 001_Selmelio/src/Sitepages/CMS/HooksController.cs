/*
 * Abstract base that holds the website a hooks controller belongs to, an IsAdded flag that callers
 * set, and a concurrent string-keyed dictionary of hooks that starts empty.
 */
using System.Collections.Concurrent;

namespace Selmelio.Sitepages.CMS
{
    public abstract class HooksController : iHooksController
    {
        public iWebsite Application { get; }

        public bool IsAdded { get; set; }

        public ConcurrentDictionary<string, Hook> Hooks { get; } = new ConcurrentDictionary<string, Hook>();


        public HooksController(iWebsite application)
        {
            this.Application = application;
        }



        public void AddInstance(WebsiteHooks hooks)
        {
        }



    }

}
