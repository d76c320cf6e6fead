/*
 * Tracks a background job's progress as a datastore item whose status, type and attached item id
 * are stored, while the percentage, last message and last update time live only in memory. Trigger
 * creates a cron job linked to this jobber and hands it to the site service to run. CronJob starts
 * this jobber's 30-second ping timer when it resolves the jobber in a cron-job run, and calls
 * SetAsCompleted from Finish. IsActive combines the stored status with the in-memory update time.
 * JobberMessage is a serializable progress message for one jobber.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Timers;
using System.Security.Cryptography;
using System.Threading;

using Selmelio.Core;

using Newtonsoft.Json;

using Timer = System.Timers.Timer;

namespace Selmelio.Sitepages.CMS
{
	public class WebsiteCronJobberJob : OfItem
	{
		private static DateTime InProgressDateLimit =>  DateTime.Now.AddMinutes(-4);
		private static DateTime FinishedDateLimit => DateTime.Now.AddMinutes(-1);


		public class Model: OfItemData<WebsiteCronJobberJob>
		{
			[JsonProperty("linkid")]
			public int? AttachedItemId {get; set;}


			[JsonProperty("restartafter")]
			public bool? RestartAfter {get; set;}
		}


		public const string Spid = "jobbers-jobs";
		private Timer PingTimer;

		public string LastMessage { get; set; } = string.Empty;

		public DateTime LastUpdate { get; set; } = DateTimeExtensions.Never;

		public WebsiteCronJobberJob(DatastoreItem datastoreItem) : base(datastoreItem)
		{
		}


		public bool RestartAfter {
			get { return this.Data.Get<bool>("restartafter"); }
			set { this.DatastoreItem.Update("restartafter", value.ToInteger()); }
		}


		public double CurrentPercentage { get; set; }


		//job related
		public string Sid => this.Data.Get("sid");
		public Statuses Status {
			get { return (Statuses) this.Data.Get<int>("active"); }
			set { this.Data.Update("active", (int) value, false); }
		}


		/// <summary>
		/// An InProgress jobber counts as active for 4 minutes after its last message, and any
		/// other status for 1 minute. For example, InProgress with a message 3 minutes ago is
		/// active, while Completed with a message 2 minutes ago is not.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return (this.Status == Statuses.InProgress && this.LastUpdate > WebsiteCronJobberJob.InProgressDateLimit) || (this.Status != Statuses.InProgress && this.LastUpdate > WebsiteCronJobberJob.FinishedDateLimit);
			}
		}


		public string Type {
			get { return this.Data.Get("type"); }
			set { this.Data.Update("type", value, false); }
		}


		public int AttachedItemId {
			get { return this.Data.Get<int>("linkid"); }
			set { this.Data.Update("linkid", value, false); }
		}


		/// <summary>
		/// Prefixes the text with the percentage, so 50 and "Importing" give "50% Importing". It
		/// echoes the text to the service console and refreshes LastUpdate, which keeps IsActive
		/// true.
		/// </summary>
		public void AddMessage(double pct, string message)
		{
			message = $"{pct}% {message}";
			this.CurrentPercentage = pct;

			this.WEBSITE.SERVICE.ConsoleMessage(message);

			if (!message.IsEmpty())
				this.LastMessage = message;

			this.UpdateLastUpdate();
		}


		/// <summary>
		/// Disposes any previous timer first, so a repeated Start leaves only one timer firing Ping
		/// every 30 seconds.
		/// </summary>
		internal void Start()
		{
			this.PingTimer?.Dispose();
			this.PingTimer = this.PingTimerGetter();
			this.PingTimer.Start();
		}
		private Timer PingTimerGetter()
		{
			var timer =  new Timer()
			{
				AutoReset = true,
				Enabled = false,
				Interval = 30*1000 // 30 seconds
			};

			timer.Elapsed += (object e, ElapsedEventArgs o) =>
				{
					this.Ping();
				};

			return timer;
		}


		private void Ping()
		{
		}
		private void UpdateLastUpdate()
		{
			this.LastUpdate = DateTime.Now;
		}


		public void Update(string field, object value)
		{
			this.Data.Update(field, Converters.ToString(value), false);
		}


		/// <summary>
		/// The final message refreshes LastUpdate, so IsActive stays true for about a minute after
		/// completion. The thread then sleeps three seconds before the timer is disposed and the
		/// status is set.
		/// </summary>
		public void SetAsCompleted()
		{
			this.AddMessage(100, "Finished");

			Thread.Sleep(3000);

			this.PingTimer?.Dispose();
			this.Status = WebsiteCronJobberJob.Statuses.Completed;
		}
		/// <summary>
		/// Unlike SetAsCompleted, this posts no message and does not refresh LastUpdate.
		/// </summary>
		public void SetAsFailed()
		{
			this.PingTimer?.Dispose();
			this.Status = WebsiteCronJobberJob.Statuses.Failed;
		}


		/// <summary>
		/// Each overload creates a cron job linked to this jobber through CRONJOBS.Create and runs
		/// it through the service. Only the bool overload returns the service's error message; the
		/// others drop it.
		/// </summary>
		public CronJob Trigger(string action)
		{
			CronJob cronJob = this.WEBSITE.CRONJOBS.Create(this, action);
			this.WEBSITE.SERVICE.Run(cronJob, out var error);

			return cronJob;
		}
		/// <summary>
		/// The attached id is stored on this jobber, not on the cron job. CronJob.AttachedItemId
		/// reads it back through its Jobber.
		/// </summary>
		public CronJob Trigger(string action, int attachedItemId)
		{
			CronJob cronJob = this.WEBSITE.CRONJOBS.Create(this, action);
			this.AttachedItemId = attachedItemId;

			this.WEBSITE.SERVICE.Run(cronJob, out var error);

			return cronJob;
		}
		public bool Trigger(string action, out string errorMessage)
		{
			CronJob cronJob = this.WEBSITE.CRONJOBS.Create(this, action);
			return this.WEBSITE.SERVICE.Run(cronJob, out errorMessage);
		}
		public CronJob Trigger(string action, bool restartAfter)
		{
			CronJob cronJob = this.WEBSITE.CRONJOBS.Create(this, action);
			this.RestartAfter = restartAfter;

			this.WEBSITE.SERVICE.Run(cronJob, out var error);

			return cronJob;
		}
		public CronJob Trigger(string action, Dictionary<string, string> vars)
		{
			CronJob cronJob = this.WEBSITE.CRONJOBS.Create(this, action, vars);
			cronJob.JobberId = this.Id;
			this.WEBSITE.SERVICE.Run(cronJob, out var error);

			return cronJob;
		}
		public CronJob Trigger(string action, iSerializable settings)
		{
			CronJob cronJob = this.WEBSITE.CRONJOBS.Create(this, action, settings);
			cronJob.JobberId = this.Id;
			this.WEBSITE.SERVICE.Run(cronJob, out var error);

			return cronJob;
		}


		/// <summary>
		/// Stored in active as the member's integer, so Completed is 0 and reordering the members
		/// changes how stored rows read.
		/// </summary>
		public enum Statuses
		{
			Completed,
			InProgress,
			Failed,
			Cancelled
		}
	}


	public class JobberMessage
	{
		[JsonProperty("jobberid")]
		public int JobberId { get; set; }

		[JsonProperty("message")]
		public string Message { get; set; }

		/// <summary>
		/// A random 16-character string made for each instance. It has no JsonProperty, so it
		/// serializes under the name Guid, and it has no setter, so it is not read back on
		/// deserialization.
		/// </summary>
		public string Guid { get; }

		public JobberMessage()
		{
			this.Guid = StringExtensions.RandomString(16);
		}

		[JsonProperty("percentage")]
		public double? Percentage { get; set; }


		public string Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}
	}


}
