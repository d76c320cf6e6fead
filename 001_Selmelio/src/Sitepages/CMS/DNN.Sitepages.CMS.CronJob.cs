/*
 * Stores scheduled jobs as datastore items and runs them through site hooks, each job tied to a
 * WebsiteCronJobberJob that reports its progress. A run goes SetAsStarted, then the hooks
 * registered for the job, then Finish, which marks the item finished and the jobber completed. The
 * jobber id is created and stored the first time it is needed, and settings live in one JSON
 * string that is parsed lazily. CronJobs creates the items and deletes those started over a day
 * ago whenever the full set is loaded.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;

using Selmelio.Core;

using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
	[HookEmitter(CronJob.Hook, typeof(CronJob))]
	[HookEmitter(CronJob.Hooks.Daily, typeof(CronJob))]
	[HookEmitter(CronJob.Hooks.DailyFinished, typeof(CronJob))]
	[HookEmitter(CronJob.Hooks.Hourly, typeof(CronJob))]
	[HookEmitter(CronJob.Hooks.HourlyFinished, typeof(CronJob))]
	public class CronJob : OfItem, iAttributeHook
	{
		public const string Spid = "sitepages-cronjobs";
		public const string Hook = "cron-job";


		/// <summary>
		/// Stored in status as the member's integer (None 0, Running 1, Finished 2), so reordering
		/// the members changes how stored rows read.
		/// </summary>
		public enum Statuses
		{
			None,
			Running,
			Finished
		}


		public class Model: OfItemData<CronJob>
		{
			[JsonProperty("queued")]
			public bool? IsQueued {get; set;}


			[JsonProperty("active")]
			public bool? IsEnabled {get; set;}


			[JsonProperty("status")]
			public CronJob.Statuses? Status {get; set;}


			[JsonProperty("started")]
			public bool? IsStarted {get; set;}


			[JsonProperty("running")]
			public bool? IsRunning {get; set;}


			[JsonProperty("ended")]
			public bool? IsFinished {get; set;}


			[JsonProperty("datestarted")]
			public DateTime? DateStarted {get; set;}


			[JsonProperty("dateended")]
			public DateTime? DateFinished {get; set;}


			[JsonProperty("script")]
			public string Action {get; set;}


			[JsonProperty("jobberid")]
			public int? JobberId {get; set;}


			[JsonProperty("settings")]
			public string Settings { get; set; }
			
		}


		public Dictionary<string, string> CommandLineArguments {get; set;} = new Dictionary<string, string>();


		/// <summary>
		/// Both values are lazy: no jobber lookup or creation and no settings parsing happens until
		/// Jobber or Settings is first read.
		/// </summary>
		public CronJob(DatastoreItem datastoreItem)
			: base(datastoreItem)
		{
			this._Jobber = ApplicationExtensions.GetLazy<WebsiteCronJobberJob>(this.JobberGetter);
			this._Settings = ApplicationExtensions.GetLazy<ConcurrentDictionary<string, string>>(this.SettingsGetter);
		}


		private Lazy<ConcurrentDictionary<string, string>> _Settings {get;}
		public ConcurrentDictionary<string, string> Settings => this._Settings.Value;


		/// <summary>
		/// A null result or any parse error gives an empty dictionary. The Lazy caches the result,
		/// so later writes to the settings field are not seen by this instance.
		/// </summary>
		private ConcurrentDictionary<string, string> SettingsGetter()
		{
			try
			{
				return JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(this.Data.Get("settings"))
					?? new ConcurrentDictionary<string, string>();
			}
			catch
			{
				return new ConcurrentDictionary<string, string>();
			}
		}


		public int JobberId
		{
			get { return this.Data.Get<int>("jobberid").OrDefault(this.JobberIdGetter); }
			set { this.DatastoreItem.Update("jobberid", value); }
		}


		public int AttachedItemId => this.Jobber.AttachedItemId;


		/// <summary>
		/// Returns the stored id when it is positive. Otherwise, as for an item made by
		/// Create(action), it creates a jobber and writes its id to jobberid so later reads reuse
		/// it.
		/// </summary>
		private int JobberIdGetter()
		{
			int id = this.Data.Get<int>("jobberid");
			if (id > 0)
				return id;

			id = this.WEBSITE.JOBBERS.Jobber.Create().Id;
			this.DatastoreItem.Update("jobberid", id);

			return id;
		}


		public string Action => this.Data.Get("script");
		public bool IsQueued {
			get { return this.Data.Get<bool>("queued"); }
			set { this.DatastoreItem.Update("queued", value); }
		}


		public CronJob.Statuses Status {
			get { return (CronJob.Statuses) this.Data.Get<int>("status"); }
			set { this.DatastoreItem.Update("status", (int) value); }
		}


		public bool IsStarted {
			get { return this.Data.Get<bool>("started"); }
			set { this.DatastoreItem.Update("started", value); }
		}


		public bool IsRunning {
			get { return this.Data.Get<bool>("running"); }
			set { this.DatastoreItem.Update("running", value); }
		}


		public bool IsFinished {
			get { return this.Data.Get<bool>("ended"); }
			set { this.DatastoreItem.Update("ended", value); }
		}


		public DateTime DateStarted {
			get { return this.Data.Get<DateTime>("datestarted"); }
			set { this.DatastoreItem.Update("datestarted", value); }
		}
		public DateTime DateFinished {
			get { return this.Data.Get<DateTime>("dateended"); }
			set { this.DatastoreItem.Update("dateended", value); }
		}


		private Lazy<WebsiteCronJobberJob> _Jobber {get;}
		public WebsiteCronJobberJob Jobber => this._Jobber.Value;


		/// <summary>
		/// Looks up the jobber by JobberId, which may itself create one, and creates another jobber
		/// if the lookup fails. In a cron-job run the jobber's ping timer is started here.
		/// </summary>
		private WebsiteCronJobberJob JobberGetter()
		{
			if (!this.WEBSITE.JOBBERS.Jobber.Get(this.JobberId, out var job))
				job = this.WEBSITE.JOBBERS.Jobber.Create();

			if (this.WEBSITE.IsCronJob())
				job.Start();

			return job;
		}


		public void Trigger()
		{
			string error;

			this.WEBSITE.SERVICE.Run(this, out error);
		}


		/// <summary>
		/// A failure in the cron-job hook is recorded and logged, and the method then returns
		/// without Finish, so the item stays Running and its jobber is not completed. A failure in
		/// the attribute hooks is outside the try and propagates.
		/// </summary>
		public async Task Start()
		{
			this.SetAsStarted();

			await CronJobAttribute.Hooks.Invoke(this);

			try
			{
				await this.WEBSITE.HOOKS.Trigger(CronJob.Hook, this);
			}
			catch (Exception ex)
			{
				this.WEBSITE.Exceptions.Add(ex);
				Logger.Important(ex);
				return;
			}

			this.Finish();
		}


		/// <summary>
		/// The daily-finished hook is triggered only after the daily hook's task completes. Nothing
		/// is caught, so a throwing handler skips Finish. RunHourly follows the same order.
		/// </summary>
		public async Task RunDaily()
		{
			this.OptimizeForDataImporting();

			this.SetAsStarted();
			await this.WEBSITE.HOOKS.Trigger(CronJob.Hooks.Daily, this);
			await this.WEBSITE.HOOKS.Trigger(CronJob.Hooks.DailyFinished, this);

			this.Finish();
		}


		public async Task RunHourly()
		{
			this.OptimizeForDataImporting();

			this.SetAsStarted();
			await this.WEBSITE.HOOKS.Trigger(CronJob.Hooks.Hourly, this);
			await this.WEBSITE.HOOKS.Trigger(CronJob.Hooks.HourlyFinished, this);

			this.Finish();
		}


		/// <summary>
		/// Reading Jobber resolves the lazy jobber if nothing has read it yet, which can create
		/// one. SetAsCompleted then blocks this thread for three seconds.
		/// </summary>
		public void Finish()
		{
			this.SetAsFinished();

			this.Jobber?.SetAsCompleted();
		}


		/// <summary>
		/// Clears the queued and active flags and resets the end date to Never, so a rerun does not
		/// show the previous end time.
		/// </summary>
		private void SetAsStarted()
		{
			this.WEBSITE.CRONJOBS.Update(this, new CronJob.Model
			{
				IsQueued = false,
				IsEnabled = false,
				Status = CronJob.Statuses.Running,
				IsStarted = true,
				IsRunning = true,
				IsFinished = false,
				DateStarted = DateTime.Now,
				DateFinished = DateTimeExtensions.Never
			});
		}
		private void SetAsFinished()
		{
			this.WEBSITE.CRONJOBS.Update(this, new CronJob.Model
			{
				IsEnabled = false,
				Status = CronJob.Statuses.Finished,
				IsStarted = true,
				IsRunning = false,
				IsFinished = true,
				DateFinished = DateTime.Now
			});
		}
		public void OptimizeForDataImporting()
		{
		}
		public void DisableOptimizeForDataImporting()
		{
		}


		public static class Hooks
		{
			public const string Hourly = "cron-hourly";
			public const string Daily = "cron-daily";
			public const string HourlyFinished = "cron-hourly-finished";
			public const string DailyFinished = "cron-daily-finished";
		}


        /// <summary>
        /// Returns false with a message when the settings field is empty or when deserializing into
        /// T throws; otherwise it returns true with the parsed object.
        /// </summary>
        public bool GetSettings<T>(out T settings, out string errorMessage) where T: class, iSerializable
        {
			var json = this.Data.Get("settings");
			if (json.IsEmpty())
			{
				errorMessage = "no settings have been applied to this CronJob";

				settings = default(T);
				return false;
			}

			try
			{
				settings = JsonConvert.DeserializeObject<T>(json);
				errorMessage = null;

				return true;
			}
			catch (Exception ex)
			{
				errorMessage = $"could not deserialize CronJob settings because {ex.Message}";
				settings = default(T);

				return false;
			}
        }
	}


	public class CronJobs : OfItems<CronJob, CronJob.Model>
	{
		internal CronJobs(iWebsite website)
			: base(website, CronJob.Spid)
		{
		}


		/// <summary>
		/// Old rows are deleted first, so the set returned here is read after the delete.
		/// </summary>
		public override ConcurrentDictionary<int, CronJob> AllGetter()
		{
			this.Clean();

			return base.AllGetter();
		}
		public override CronJob CreateInstance(DatastoreItem datastoreItem)
		{
			return new CronJob(datastoreItem);
		}


		public CronJob Create(WebsiteCronJobberJob job, string action)
		{
			return this.Create(new CronJob.Model
			{
				Action = action,
				JobberId = job.Id
			});
		}


		/// <summary>
		/// No jobberid is stored, so the first JobberId or Jobber read creates a jobber for this
		/// item.
		/// </summary>
		public CronJob Create(string action)
		{
			return this.Create(new CronJob.Model
			{
				Action = action
			});
		}


        /// <summary>
        /// Both settings overloads store one JSON string that Settings and GetSettings parse back:
        /// the dictionary through ToJson and the iSerializable through JsonConvert.
        /// </summary>
        public CronJob Create(WebsiteCronJobberJob job, string action, Dictionary<string, string> settings)
        {
			return this.Create(new CronJob.Model
			{
				Action = action,
				JobberId = job.Id,
				Settings = settings.ToJson()
			});
        }
        public CronJob Create(WebsiteCronJobberJob job, string action, iSerializable settings)
        {
			return this.Create(new CronJob.Model
			{
				Action = action,
				JobberId = job.Id,
				Settings = JsonConvert.SerializeObject(settings),
			});
        }


		/// <summary>
		/// Removes jobs started over 24 hours ago. For example, at 10:00 on a Tuesday, anything
		/// started before 10:00 Monday goes. The date is inlined in the database's text form
		/// (yyyy-MM-dd HH:mm:ss), the form datestarted is stored in.
		/// </summary>
		private void Clean()
		{
			DateTime date = DateTime.Now.AddDays(-1);

			this.WEBSITE.DATABASE.Execute(
				"DELETE FROM " + this.Datastore.Table +
				" WHERE datestarted < '" + date.ToDatabaseDateTime() + "'"
			, out string error);
		}
	}
}
