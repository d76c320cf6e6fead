/*
 * Runs actions and cron jobs for a website service and handles its messages and housekeeping. When
 * the cron-job executable named by a subclass exists, a job or action is started through it;
 * otherwise, or when that launch fails, it is sent as a ServiceAction through the service client.
 * ConsoleMessage writes to the console, optionally forwards to the agent with Prefix, and
 * optionally appends to a file log. The constructor queues CleanUp on the website's action queue,
 * which prunes old temporary files, empty folders and stale cron-job folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.SignalR;
using Newtonsoft.Json;

namespace Selmelio.Sitepages.CMS
{
	public abstract class ServiceBase : iService
	{
		/// <summary>
		/// Static, so it governs every service in the process; Disconnect turns it off for all of
		/// them.
		/// </summary>
		public static bool SendMessagesThroughAgent { get; set; } = true;

		public const string UpgradeAction = "upgrade";

		public const string InstanceManagerUpgradeAction = "af-site-upgrade-by-dir";

		protected abstract string GetCronJobPath();

		public iWebsite WEBSITE { get; }

		/// <summary>
		/// Static text placed before each agent message; with separators replaced, it also names
		/// the log file.
		/// </summary>
		public static string Prefix { get; set; } = string.Empty;

		protected ServiceBase(iWebsite website, string loggingServerUrl)
		{
			WEBSITE = website;
			Prefix = Prefix + "[" + WEBSITE.ENVIRONMENT.Domain() + "]: ";
			// Neither the client nor the file logger is built here; each is created on first use.
			_ServiceClient = this.GetLazy<ServiceClient>(delegate
			{
				return new ServiceClient(WEBSITE, loggingServerUrl);
			});
			_FileLogger = new Lazy<FileLogger>(FileLoggerGetter);
			WEBSITE.ActionQueue.Add(CleanUp);
			// Cron-job processes skip the start-up message.
			if (WEBSITE.IsCronJob())
			{
				return;
			}

			ConsoleMessage("Service Started...");
		}

		protected bool UseFileLogger { get; set; }

		private Lazy<ServiceClient> _ServiceClient { get; }

		protected ServiceClient ServiceClient => _ServiceClient.Value;

		public ConsoleLogger GetLogger(object sender)
		{
			return new WebsiteConsoleLogger(WEBSITE, sender);
		}

		/// <summary>
		/// Hands the action to the service client and always reports success with no error message.
		/// </summary>
		private bool Run(ServiceAction sa, out string errorMessage)
		{
			this.ServiceClient.ServiceAction(sa);
			errorMessage = null;
			return true;
		}

		private bool IsLocalCronJobReady => WEBSITE.FILESYSTEM.fileExists(GetCronJobPath());

		private string LocalCronJobExe => WEBSITE.FILESYSTEM.castLocalFile(GetCronJobPath());

		public bool Run(CronJob cronJob, out string errorMessage)
		{
			ServiceAction serviceAction;
			// The local executable is started without waiting, so success only means it launched.
			// If launching fails, the Shell error is replaced by the result of sending the job as
			// a ServiceAction.
			if (IsLocalCronJobReady)
			{
				Shell shell = new Shell(LocalCronJobExe, $"-action cron-job -id {cronJob.Id}")
				{
					UseShellExecute = true,
					WaitForExit = false
				};
				if (shell.Execute(out errorMessage))
				{
					ConsoleMessage($"CronJob Started locally: id={cronJob.Id}, action={cronJob.Action}");
					return true;
				}
			}

			serviceAction = ServiceAction.From(cronJob);
			return Run(serviceAction, out errorMessage);
		}

		private bool Run(string action, ServiceActionData data, out string errorMessage)
		{
			ServiceAction serviceAction = ServiceAction.CreateNew(WEBSITE, action);
			// RootFolder is set only when data is given; with null data the action keeps whatever
			// data CreateNew gave it.
			if (data != null)
			{
				serviceAction.Data = data;
				serviceAction.Data.RootFolder = WEBSITE.CONTEXT.ROOT;
			}

			return Run(serviceAction, out errorMessage);
		}

		public bool Run(string action, out string errorMessage)
		{
			return Run(action, false, out errorMessage);
		}

		/// <summary>
		/// The default does no isolation and returns false, so Run uses the cron-job executable in
		/// place unless a subclass overrides this.
		/// </summary>
		protected virtual bool IsolateBinaries(string action, string args, out FileInfo isolatedExe)
		{
			isolatedExe = null;
			return false;
		}

		public bool Run(string action, bool isolateBinaries, out string errorMessage)
		{
			if (IsLocalCronJobReady)
			{
				string exePath = LocalCronJobExe;
				string args = "-action hook -hook " + action;
				// Site restart uses its own action switch; every other action is passed as a named
				// hook, so "backup" gives "-action hook -hook backup".
				if (action == "site-restart")
				{
					args = "-action site-restart";
				}

				string workingDirectory = null;
				// With isolation, the isolated copy runs from its own folder and receives
				// "-binaries-local true".
				if (isolateBinaries && IsolateBinaries(action, args, out var isolatedExe))
				{
					exePath = isolatedExe.FullName;
					workingDirectory = isolatedExe.Directory.FullName;
					args += " -binaries-local true";
				}

				Shell shell = new Shell(exePath, args)
				{
					UseShellExecute = true,
					WaitForExit = false,
					WorkingDirectory = workingDirectory
				};
				if (shell.Execute(out errorMessage))
				{
					return true;
				}
			}

			// Reached when there is no local executable or it failed to start; sends the action
			// with no data.
			return Run(action, null, out errorMessage);
		}

		private Lazy<FileLogger> _FileLogger { get; }

		private FileLogger FileLogger => _FileLogger.Value;

		private FileLogger FileLoggerGetter()
		{
			// Separators are replaced so the prefix can serve as a file name, so "[a/b:1]: "
			// becomes "[a_b_1]_ ". Logs go to a Logs folder beside the website root.
			string fileName = Prefix.DoReplace("/", "_").DoReplace("\\", "_").DoReplace(":", "_");
			FileLogger fileLogger = new FileLogger(fileName);
			fileLogger.SetDirectory(new DirectoryInfo(Path.Combine(WEBSITE.CONTEXT.ROOT, "..", "Logs")));
			return fileLogger;
		}

		public void ConsoleMessage(string message)
		{
			Console.WriteLine(message);
			if (SendMessagesThroughAgent)
			{
				this.ServiceClient.ConsoleMessage(Prefix + message);
			}

			// Console output and agent forwarding have already happened; creating or writing the
			// file log sits inside the try, so its errors are swallowed.
			if (!UseFileLogger)
			{
				return;
			}

			try
			{
				FileLogger.Log(message);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only folders that exist are cleaned. Each file deletion, folder deletion and the
		/// cron-job pass swallow their own errors. The returned task is already complete because
		/// all the work runs synchronously.
		/// </summary>
		private Task CleanUp()
		{
			List<Folder> folders = new List<Folder>
			{
				new Folder(WEBSITE.CONTEXT, "/files/service-actions"),
				new Folder(WEBSITE.CONTEXT, "/files/temp"),
				new Folder(WEBSITE.CONTEXT, "/_staging"),
				new Folder(WEBSITE.CONTEXT, "/files/libs-packages"),
				new Folder(WEBSITE.CONTEXT, "/files/core-templates")
			};
			foreach (Folder item in folders.ToArray())
			{
				if (!WEBSITE.FILESYSTEM.folderExists(item.PrivatePath))
				{
					folders.Remove(item);
				}
			}

			foreach (Folder folder in folders)
			{
				CleanFolder(folder);
			}

			try
			{
				CleanUpCronJobs();
			}
			catch
			{
			}

			return Task.CompletedTask;
		}

		private void CleanFolder(Folder folder)
		{
			// Files last written more than two hours ago are deleted; at 14:00, a file written at
			// 11:59 goes and one written at 12:01 stays.
			DateTime date = DateTime.Now.AddHours(-2.0);
			FileInfo[] oldFiles = (from f in folder.Files.Values
				where f.LastWriteTime < date
				select f).ToArray();
			DirectoryInfo directoryInfo;
			foreach (FileInfo fileInfo in oldFiles)
			{
				try
				{
					fileInfo.Delete();
				}
				catch
				{
				}
			}

			foreach (Folder subfolder in folder.Folders)
			{
				CleanFolder(subfolder);
			}

			// The emptiness check comes after the subfolders are cleaned, so a folder holding only
			// empty subfolders loses them first and is then removed in the same pass.
			directoryInfo = new DirectoryInfo(folder.PrivatePath);
			if (!directoryInfo.Exists)
			{
				return;
			}

			if (!directoryInfo.EnumerateFiles().Any() && !directoryInfo.EnumerateDirectories().Any())
			{
				try
				{
					directoryInfo.Delete();
				}
				catch
				{
				}
			}
		}

		private void CleanUpCronJobs()
		{
			// Each subfolder of files\cronjobs under the website root is checked on its own.
			DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(WEBSITE.CONTEXT.ROOT, "files\\cronjobs"));
			if (!directoryInfo.Exists)
			{
				return;
			}

			foreach (DirectoryInfo dir in directoryInfo.EnumerateDirectories().ToArray())
			{
				CleanUpCronJob(dir);
			}
		}

		private void CleanUpCronJob(DirectoryInfo dir)
		{
			// A folder with no readable job data is removed at once; a folder with data is removed
			// once its Date is more than eight hours old.
			if (!CronJobData.Get(dir, out CronJobData data))
			{
				try
				{
					dir.Delete(recursive: true);
				}
				catch
				{
				}

				return;
			}

			if (data.Date < DateTime.Now.AddHours(-8.0))
			{
				try
				{
					dir.Delete(recursive: true);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Clearing the static flag stops agent forwarding for every service in the process, not
		/// just this one.
		/// </summary>
		public virtual void Disconnect()
		{
			SendMessagesThroughAgent = false;
		}

		public class CronJobData
		{
			internal const string Filename = "cronjob.jsonx";

			public DateTime Date { get; set; }

			public string Action { get; set; }

			public string Arguments { get; set; }

			/// <summary>
			/// Returns false with null data when cronjob.jsonx is missing, its text is empty or
			/// "{}", or the JSON fails to deserialize.
			/// </summary>
			public static bool Get(DirectoryInfo dir, out CronJobData data)
			{
				string path = Path.Combine(dir.FullName, Filename);
				FileInfo fileInfo = new FileInfo(path);
				if (!fileInfo.Exists)
				{
					data = null;
					return false;
				}

				string jsonString = fileInfo.Read().ToString();
				if (jsonString.IsEmpty() || jsonString == "{}")
				{
					data = null;
					return false;
				}

				try
				{
					data = JsonConvert.DeserializeObject<CronJobData>(jsonString);
					return true;
				}
				catch
				{
					data = null;
					return false;
				}
			}
		}
	}

	/// <summary>
	/// Marker attribute with no members; it allows one use per class and is inherited by
	/// subclasses.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class ManualStartAttribute : Attribute
	{
		public ManualStartAttribute()
		{
		}
	}
}
