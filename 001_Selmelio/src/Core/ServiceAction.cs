using Newtonsoft.Json;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Core
{
    /// <summary>
    /// A request to the agent service to run something for a site out of process: a cron job (by
    /// id) or a script such as a hook name, "cron-hourly" or "site-restart". It travels as JSON;
    /// the command line runs it with "-action service-action -url file". The same object is read
    /// there as a CronJobRequest.
    /// </summary>
    public class ServiceAction
    {
        public const string CronJobAction = "cron-job";

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; } = DateTime.Now;

        [JsonProperty("data")]
        public ServiceActionData Data { get; set; } = new ServiceActionData();

        /// <summary>
        /// The action runs the script of the same name in the site's root folder.
        /// </summary>
        public static ServiceAction CreateNew(iWebsite website, string action)
        {
            return new ServiceAction
            {
                Action = action,
                Data = new ServiceActionData
                {
                    RootFolder = website.CONTEXT.ROOT,
                    Script = action
                }
            };
        }

        /// <summary>
        /// Runs the stored cron job: its id, with its action as the script.
        /// </summary>
        public static ServiceAction From(CronJob cronJob)
        {
            return new ServiceAction
            {
                Action = CronJobAction,
                Data = new ServiceActionData
                {
                    RootFolder = cronJob.WEBSITE.CONTEXT.ROOT,
                    Script = cronJob.Action,
                    Id = cronJob.Id
                }
            };
        }

        public ServiceAction ToCronJobRequest()
        {
            return this;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    } // ServiceAction

    public class ServiceActionData
    {
        [JsonProperty("rootFolder")]
        public string RootFolder { get; set; }

        [JsonProperty("script")]
        public string Script { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }
    } // ServiceActionData
} // Selmelio.Core
