/*
 * Service whose cron job path is an executable one folder above the website root; each
 * construction overwrites the static path shared by all instances.
 */
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
    public class Service : ServiceBase
    {
        public static string CronJobPath;

        internal Service(iWebsite website, string loggingServerUrl)
            : base(website, loggingServerUrl)
        {
            CronJobPath = System.IO.Path.Combine(WEBSITE.CONTEXT.ROOT, "..\\GALTEREX.NET8.Website.exe");
        }

        protected override string GetCronJobPath()
        {
            return CronJobPath;
        }
    }
}
