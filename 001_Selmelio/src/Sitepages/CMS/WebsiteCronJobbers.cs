/*
 * Gives a website hook access to a single cron jobber, created on first use of Jobber, and lists
 * its active jobs. ActiveJobs calls Refresh before filtering All by IsActive, and Default matches
 * the "Default_" value the jobber returns as its Name.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System;
using Selmelio.Core;
using System.Linq;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
    public class WebsiteCronJobbers : WebsiteHooks
    {
        public const string Default = "Default_";

        public WebsiteCronJobbers(iWebsite website) : base(website) 
        {
            _Jobber = ApplicationExtensions.GetLazy<WebsiteCronJobber>(() => { return new WebsiteCronJobber(WEBSITE); });
        }

        Lazy<WebsiteCronJobber> _Jobber { get; }
        public WebsiteCronJobber Jobber { get { return _Jobber.Value; } }
        
        public IEnumerable<WebsiteCronJobberJob> ActiveJobs
        {
            get 
            {
                Jobber.Refresh();
                return Jobber.All.Values.Where(j => j.IsActive);
            }
        }
    }
}
