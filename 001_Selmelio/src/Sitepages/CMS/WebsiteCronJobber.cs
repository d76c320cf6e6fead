using System.Collections.Concurrent;
using System;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS
{
    public class WebsiteCronJobber : OfItems<WebsiteCronJobberJob, WebsiteCronJobberJob.Model>
    {
        public WebsiteCronJobber(iWebsite website) : base(website, "jobbers-jobs") { }

        public override WebsiteCronJobberJob CreateInstance(DatastoreItem datastoreItem)
        {
            return new WebsiteCronJobberJob(datastoreItem);
        }

        /// <summary>
        /// Old jobs are deleted every time the job set is loaded, so the loaded set never contains
        /// rows older than a day at load time.
        /// </summary>
        public override ConcurrentDictionary<int, WebsiteCronJobberJob> AllGetter()
        {
            Clean(); // Once every so often, clean up

            return base.AllGetter();
        }

        /// <summary>
        /// A standard name for the jobber. Useful when multiple jobbers work together.
        /// </summary>
        public string Name
        {
            get
            {
                return $"Default_";
            }
        }

        /// <summary>
        /// Create a job that does the standard stuff
        /// </summary>
        public WebsiteCronJobberJob Create()
        {
            return Create(new WebsiteCronJobberJob.Model());
        }

        /// <summary>
        /// Create a job that does the standard stuff plus restarts with every run
        /// </summary>
        public WebsiteCronJobberJob CreateJobWithRestart()
        {
            // Same as Create, but the job is marked to restart after each run.
            return Create(new WebsiteCronJobberJob.Model() 
            { 
                 RestartAfter = true
            });
        }

        /// <summary>
        /// Delete all jobs older than one day
        /// </summary>
        public void Clean()
        {
            // Uses local time. The cutoff is formatted into the SQL in the database's
            // date format and compared against dateadded.
            var date = DateTime.Now.AddDays(-1);
            WEBSITE.DATABASE.Execute($"DELETE FROM {Datastore.Table} WHERE dateadded < '{date.ToDatabaseDateTime()}'", out string _);
        }
    }
}
