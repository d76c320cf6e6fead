/*
 * Method attribute, repeatable and not inherited, that stores an action string and a request
 * priority; one static Hooks controller, typed over this attribute and CronJob, is shared by every
 * use.
 */
namespace Selmelio.Sitepages.CMS
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class CronJobAttribute : Attribute, iWebsiteRequestAttribute
    {
        public static CronJobHooksController Hooks { get; } = new CronJobHooksController();

        public string Action { get; }

        public class CronJobHooksController : AttributeHooksController<CronJobAttribute, CronJob>
        {

        }

        public WebsiteRequest.Priorities Priority { get; }

        /// <summary>
        /// Without an explicit priority the attribute uses WebsiteRequest.Priorities.Normal.
        /// </summary>
        public CronJobAttribute(string action) : this(action, WebsiteRequest.Priorities.Normal)
        {
            
        }

        public CronJobAttribute(string action, WebsiteRequest.Priorities priority)
        {
            this.Action = action;
            this.Priority = priority;
        }
    }
}
