/*
 * Handles the WebConfig publish cron job by posting progress messages around the configuration
 * write done through the WebConfig API; cron jobs with any other action are ignored.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Database;

namespace Selmelio.Module.WebConfig
{
    public class Hooks : WebsiteHooks
    {
        public const string PublishAction = "WebConfig-publish";
        private API API => WEBSITE.WebConfigAPI();
        
        public Hooks(iWebsite website) : base(website) 
        {
        }

        [Hook("cron-job")]
        public void onCronJob(CronJob cronJob)
        {
            switch (cronJob.Action)
            {
                case PublishAction:
                    // Progress is reported at 50 before the write and at 100 after it returns.
                    cronJob.Jobber.AddMessage(50, "Writing Configuration...");
                    API.CheckAndWrite();
                    cronJob.Jobber.AddMessage(100, "Rebooting Instance...");
                    break;
            }
        }
    }
}
