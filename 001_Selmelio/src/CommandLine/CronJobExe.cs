/*
 * Command-line entry point that parses dash-prefixed switches, gets the running website and
 * dispatches on the -action value to maintenance tasks. These tasks run stored or ad-hoc cron jobs
 * and hourly or daily schedules, create users, change passwords, check the web config, copy a
 * database and deploy to a folder. The constructor must run first: it turns update-queue hooks on,
 * turns the logs API off, builds a console context and parses the arguments into CronJobArgs,
 * which every action then reads. Run replaces the console logger with the website's logger once
 * the website is obtained. Cron jobs receive the full switch dictionary, so they can read switches
 * this class does not recognise.
 */
using Selmelio.Context;
using Selmelio.Core;
using Selmelio.Database.UpdateQueue;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Logs;
using Selmelio.Module.Pages3;
using Selmelio.Module.WebConfig;
using Selmelio.Sitepages.CMS;
using Selmelio.SignalR;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Selmelio.CommandLine
{
    public class CronJobExe
    {
        /// <summary>
        /// Holds the parsed switches. The named properties cover the known keys, and All keeps
        /// every key, known or not, with its value. Id stays 0 when no -id switch is given, and
        /// callers treat values below 1 as missing.
        /// </summary>
        public class CronJobArgs
        {
            public string Action { get; set; }
            public string Url { get; set; }
            public int Id { get; set; }
            public string Hook { get; set; }
            public string Email { get; set; }
            public string Password { get;  set; }
            public string Source { get; set; }
            public Dictionary<string, string> All { get; } = new Dictionary<string, string>();
        }

        private iContext CONTEXT { get; }
        private CronJobArgs ARGS { get; }
        /// <summary>
        /// Starts as console output so that messages written before the website exists still
        /// appear. Run replaces it with the website logger's Important method.
        /// </summary>
        private Action<string> Logger = Console.WriteLine;
        private bool IsIsolated { get; }

        /// <summary>
        /// A non-null binariesPath overwrites the static ConsoleContext.BinariesPath, which all
        /// contexts share. Isolated mode disables plugin assembly scanning, and a failure there is
        /// printed rather than thrown, so construction still completes.
        /// </summary>
        public CronJobExe(string[] args, string binariesPath, bool isIsolated)
        {
            Selmelio.Database.UpdateQueue.Hooks.IsEnabled = true;
            // This context points at the executable's base directory, and FindRootFolder walks
            // upward from it to find the site root.
            CONTEXT = new ConsoleContext(AppDomain.CurrentDomain.BaseDirectory);
            ARGS = ArgsGetter2(args);
            Selmelio.Module.Logs.API.IsEnabled = false;
            IsIsolated = isIsolated;
            if (binariesPath != null)
            {
                ConsoleContext.BinariesPath = binariesPath;
            }
            if (IsIsolated)
            {
                try
                {
                    Plugins.DisableAssemblyScanning();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error DisableAssemblyScanning() becauase " + ex.Message);
                }
            }
        }



        /// <summary>
        /// Reads tokens in pairs, key then value, and removes a leading dash from each key. A
        /// trailing key with no value is dropped, and -source only reaches All. The constructor
        /// uses ArgsGetter2 instead.
        /// </summary>
        private CronJobArgs ArgsGetter(string[] args)
        {
            CronJobArgs ARGS = new CronJobArgs();
            for (int i = 0; i < args.Length; i += 2)
            {
                string key = TrimKey(args[i]);
                if (i + 1 < args.Length)
                {
                    string value = args[i + 1];
                    switch (key)
                    {
                        case "action":
                            ARGS.Action = value;
                            break;
                        case "email":
                            ARGS.Email = value;
                            break;
                        case "password":
                            ARGS.Password = value;
                            break;
                        case "id":
                            ARGS.Id = value.ToInteger();
                            break;
                        case "url":
                            ARGS.Url = value;
                            break;
                        case "hook":
                            ARGS.Hook = value;
                            break;
                    }
                    ARGS.All[key] = value;
                }
            }

            return ARGS;
        }
        /// <summary>
        /// Each token that starts with a dash opens a new key, and the tokens after it, up to the
        /// next dash token, are its values, joined by single spaces. Example: -action hook -hook
        /// clear cache -id 5 gives Action hook, Hook "clear cache" and Id 5. A repeated key
        /// restarts its list, so its last occurrence wins, and a key with no tokens gets an empty
        /// string.
        /// </summary>
        private CronJobArgs ArgsGetter2(string[] args)
        {
            CronJobArgs ARGS = new CronJobArgs();
            Dictionary<string, List<string>> keysAndValues = new Dictionary<string, List<string>>();
            string lastKey = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("-"))
                {
                    lastKey = arg.StripStarting("-");
                    keysAndValues[lastKey] = new List<string>();
                }
                else if (lastKey != null)
                {
                    keysAndValues[lastKey].Add(arg);
                }
                else
                {
                    // Tokens before the first switch have no key to attach to, so they are printed
                    // and discarded.
                    Console.WriteLine("Unknown Argument: " + arg);
                }
            }
            foreach (var keyAndValue in keysAndValues)
            {
                string value = keyAndValue.Value.Join(" ");
                switch (keyAndValue.Key)
                {
                    case "action":
                        ARGS.Action = value;
                        break;
                    case "email":
                        ARGS.Email = value;
                        break;
                    case "password":
                        ARGS.Password = value;
                        break;
                    case "id":
                        ARGS.Id = value.ToInteger();
                        break;
                    case "url":
                        ARGS.Url = value;
                        break;
                    case "hook":
                        ARGS.Hook = value;
                        break;
                    case "source":
                        ARGS.Source = value;
                        break;
                }
                // Unknown keys are not rejected: they still reach All, and through it each cron
                // job's CommandLineArguments.
                ARGS.All[keyAndValue.Key] = value;
            }

            return ARGS;
        }
        private string TrimKey(string key)
        {
            return key.StartsWith("-") ? key.StripStarting("-") : key;
        }
        public void ShowHelp()
        {
            Logger("Available switches:");
            foreach (string availableArgument in AvailableActions)
            {
                Logger(availableArgument);
            }
        }
        /// <summary>
        /// Runs in this order: an empty action shows help, then the website is fetched, then the
        /// logger is switched, then the action runs. Several actions accept two spellings, and an
        /// unrecognised action shows help instead of failing.
        /// </summary>
        public async Task Run()
        {
            if (ARGS.Action.IsEmpty())
            {
                Logger("No -action switch entered");
                ShowHelp();
                return;
            }

            if (!GetWebsite(out Website website, out string errorMessage))
            {
                Logger("Error getting website object because " + errorMessage);
                return;
            }
            ConsoleLogger loggy = website.SERVICE.GetLogger(this);
            // From here on Logger, and so ShowHelp, writes through the website's logger rather
            // than the console.
            Logger = loggy.Important;
            switch (ARGS.Action)
            {
                case "cron-job":
                    await RunCronJob(website);
                    break;
                case "first-run":
                    FirstRun(website);
                    break;
                case "service-action":
                    await RunServiceAction(website);
                    break;
                case "check-web-config":
                    CheckWebConfig(website);
                    break;
                case "site-restart":
                case "restart":
                    Restart(website);
                    break;
                case "hook":
                    await RunManualServiceAction(website);
                    break;
                case "create-user":
                    CreateUser(website);
                    break;
                case "change-password":
                    ChangePassword(website);
                    break;
                case "cron-hourly":
                case "hourly":
                    await RunHourly(website);
                    break;
                case "cron-daily":
                case "daily":
                    await RunDaily(website);
                    break;
                case "copy-database":
                    CopyDatabase(website);
                    break;
                case "deploy":
                    Deploy(website);
                    break;
                default:
                    ShowHelp();
                    break;
            }
        }

        /// <summary>
        /// The source directory must exist and contain a file named exactly database.jsonx. Its
        /// environment configuration is read and passed, with the current website, to
        /// DatabaseCopier. Each failure prints a message and returns without throwing.
        /// </summary>
        private void CopyDatabase(Website website)
        {
            if (string.IsNullOrEmpty(ARGS.Source))
            {
                Console.WriteLine("You must specify a -source <website directory> argument.");
                return;
            }

            var SourceDirectory = new DirectoryInfo(ARGS.Source);
            if (SourceDirectory.Exists is false)
            {
                Console.WriteLine("The source directory [" + ARGS.Source + "] that you specified does not exist");
                return;
            }
            FileInfo environmentFile = SourceDirectory.EnumerateFiles().FirstOrDefault(i => i.Name == "database.jsonx");
            if (environmentFile == null)
            {
                Console.WriteLine("The source directory [" + ARGS.Source + "] must have a database.jsonx file within it.");
                return;
            }
            if (!EnvironmentConfiguration.From(environmentFile, out EnvironmentConfiguration c, out string errorMessage))
            {
                Console.WriteLine("Could not read " + environmentFile.FullName + " file because " + errorMessage);
                return;
            }
            DatabaseCopier copier = new DatabaseCopier(website, c);
            if (!copier.Copy(out errorMessage))
            {
                Console.WriteLine("Copy failed because " + errorMessage);
                return;
            }

            Console.WriteLine("Database Copy completed successfully.");

        }

        /// <summary>
        /// Hourly and daily runs build an ad-hoc cron job under the hook names cron-hourly and
        /// cron-daily, rather than loading a stored job by id.
        /// </summary>
        private Task RunHourly(Website website)
        {
            CronJob cronjob = CreateCronJob(website, "cron-hourly");
            return cronjob.RunHourly();

        }

        private Task RunDaily(Website website)
        {
            CronJob cronjob = CreateCronJob(website, "cron-daily");
            return cronjob.RunDaily();
        }

        /// <summary>
        /// Attaches the whole switch dictionary, so the job can read any extra -key value pairs
        /// given on the command line.
        /// </summary>
        private CronJob CreateCronJob(Website website, string hook)
        {
            CronJob cronJob = website.CRONJOBS.Create(hook);
            cronJob.CommandLineArguments = ARGS.All;
            return cronJob;

        }
        /// <summary>
        /// Keeps asking for an email until no user has it, comparing its lowercased, trimmed form.
        /// The new account gets the LoginToSolriVan right plus the Users and SuperAdmin roles.
        /// </summary>
        private void CreateUser(Website website)
        {
            bool taken = true;
            string email = null;
            while (taken is true)
            {
                email = PromptInput("Email Address", i => !i.IsEmpty()).ToLower().Trim();
                taken = website.ArgyleFoxAPI().Users.Get(email, out User u);
                if (taken is true)
                {
                    Console.WriteLine("ERROR: that email address already exists.");
                }
            }
            string firstName = PromptInput("First Name", i => !i.IsEmpty());
            string lastName = PromptInput("Last Name", i => !i.IsEmpty());
            string password = PromptInput("Password", i => !i.IsEmpty());

            var user = new User.Model
            {
                Email = email,
                Password = password,
                FirstName = firstName,
                LastName = lastName
            };
            user.Rights.Add(website.ArgyleFoxAPI().Rights.LoginToSolriVan);
            user.Roles.Add((Role)website.ArgyleFoxAPI().Roles.Users);
            user.Roles.Add((Role)website.ArgyleFoxAPI().Roles.SuperAdmin);

            website.ArgyleFoxAPI().Users.Create(user);
            Console.WriteLine("The user account was created successfully.");

        }

        /// <summary>
        /// Repeats the prompt until validator accepts the raw line. The answer comes back
        /// untrimmed, so callers trim or lowercase it themselves.
        /// </summary>
        public static string PromptInput(string question, Func<string, bool> validator)
        {
            Console.WriteLine();
            Console.Write(question + "> ");
            string answer = Console.ReadLine();
            while (!validator(answer))
            {
                Console.Write(question + "> ");
                answer = Console.ReadLine();
            }
            return answer;
        }
        /// <summary>
        /// Input is lowercased and trimmed, so " Y " counts as yes. Any other answer than y or n
        /// repeats the question.
        /// </summary>
        public static bool PromptBoolInput(string question)
        {
            Console.WriteLine();
            Console.Write(question + " [y/n] > ");
            string answer = Console.ReadLine().ToLower().Trim();
            while (answer != "y" && answer != "n")
            {
                Console.Write(question + " [y/n] > ");
                answer = Console.ReadLine().ToLower().Trim();
            }
            return answer == "y";
        }

        /// <summary>
        /// Looks the user up by the lowercased, trimmed email and stops if none matches. The
        /// password is trimmed before it is passed to SetPassword.
        /// </summary>
        private void ChangePassword(Website website)
        {
            string email = PromptInput("Email Address", i => !i.IsEmpty()).ToLower().Trim();
            if (!website.ArgyleFoxAPI().Users.Get(email, out User user))
            {
                Console.WriteLine("That user was not found.");
                return;
            }
            string password = PromptInput("Password", i => !i.IsEmpty()).Trim();
            if (password.IsEmpty())
            {
                Console.WriteLine("You must enter a password.");
                return;
            }
            user.SetPassword(password);
            Console.WriteLine("The password was changed successfully.");
        }

        /// <summary>
        /// Requires a positive -id. A value of 0, the default when the switch is missing, shows
        /// help instead.
        /// </summary>
        private async Task RunCronJob(Website website)
        {

            if (ARGS.Id < 1)
            {
                Logger("No -id specified");
                ShowHelp();
                return;
            }
            await RunCronJob(website, ARGS.Id);
        }
        private bool GetCronJob(Website website, int id, out CronJob cronJob)
        {
            if (!website.CRONJOBS.Get(id, out cronJob))
            {
                return false;
            }
            cronJob.CommandLineArguments = ARGS.All;
            return true;
        }
        /// <summary>
        /// Runs a stored job to completion, then shuts the website down, and only after that
        /// restarts if the job's Jobber asks for it. When Jobber is null, the restart is skipped.
        /// </summary>
        private async Task RunCronJob(Website website, int jobid)
        {
            if (GetCronJob(website, jobid, out CronJob job) is false)
            {
                Logger($"ERROR: Could not run CronJob because the CronJob id {jobid} was not found");
                return;
            }
            await job.Start();
            website.Shutdown();
            if (job.Jobber != null && job.Jobber.RestartAfter)
            {
                Restart(website);
            }
        }
        /// <summary>
        /// The -url value is read as a file path through the context file system, and the file's
        /// contents are deserialized as a JSON CronJobRequest.
        /// </summary>
        private async Task RunServiceAction(Website website)
        {
            if (ARGS.Url.IsEmpty())
            {
                Logger("No -url switch specified.");
                ShowHelp();
                return;
            }
            CronJobRequest serviceAction = JsonConvert.DeserializeObject<CronJobRequest>(CONTEXT.FileSystem.readfile(ARGS.Url));

            await RunServiceAction(website, serviceAction);

        }

        /// <summary>
        /// When no -hook was given, the hook name is read from the console. A positive -id becomes
        /// the job's attached item.
        /// </summary>
        private async Task RunManualServiceAction(Website website)
        {
            if (ARGS.Hook.IsEmpty())
            {
                Logger("Please enter the Cron Job Action you wish to run:");
                ARGS.Hook = Console.ReadLine();
            }

            CronJob cronJob = CreateCronJob(website, ARGS.Hook);
            if (ARGS.Id > 0)
            {
                cronJob.Jobber.AttachedItemId = ARGS.Id;
            }
            await cronJob.Start();

        }

        /// <summary>
        /// Decides in this order: a script of cron-hourly or cron-daily runs that schedule and
        /// returns. Otherwise a positive Data.Id runs the stored job, which also shuts the site
        /// down. Otherwise a job is created from the script name. Example: Script "cron-daily" with
        /// Id 7 runs the daily schedule and ignores the id.
        /// </summary>
        private async Task RunServiceAction(Website website, CronJobRequest serviceAction)
        {
            if (!serviceAction.Data.Script.IsEmpty())
            {

                switch (serviceAction.Data.Script)
                {
                    case "cron-hourly":
                        await RunHourly(website);
                        return;
                    case "cron-daily":
                        await RunDaily(website);
                        return;
                }
            }
            if (serviceAction.Data.Id > 0)
            {
                await RunCronJob(website, serviceAction.Data.Id);
            }
            else
            {

                CronJob cronjob = CreateCronJob(website, serviceAction.Data.Script);
                // The attached item comes from the command-line -id, not from the request data.
                if (ARGS.Id > 0)
                {
                    cronjob.Jobber.AttachedItemId = ARGS.Id;
                }
                await cronjob.Start();
            }
        }

        /// <summary>
        /// Walks upward from the executable's directory to the first folder that holds
        /// database.jsonx and returns its path without a trailing backslash, or null once the top
        /// is passed. Example: starting from C:\site\bin\cronjob, the cronjob folder is skipped,
        /// bin is checked, and C:\site is returned if bin lacks the file and C:\site has it.
        /// </summary>
        private string FindRootFolder()
        {

            DirectoryInfo dir = new DirectoryInfo(CONTEXT.ROOT);

            return FindRootFolder(dir);
        }
        private string FindRootFolder(DirectoryInfo dir)
        {
            if (IsRoot(dir))
            {
                return dir.FullName.StripTrailing(@"\");
            }
            if (dir.Parent == null)
            {
                return null;
            }
            return FindRootFolder(dir.Parent);
        }
        /// <summary>
        /// A folder named cronjob, in any letter case, is never accepted, even if it contains
        /// database.jsonx.
        /// </summary>
        private bool IsRoot(DirectoryInfo folder)
        {

            if (folder.Name.ToLower() == "cronjob")
            {
                return false;
            }
            return File.Exists(folder.FullName.StripTrailing(@"\") + @"\database.jsonx");
        }
        /// <summary>
        /// Builds a console context on the detected site root. When no root is found, it returns
        /// false with a null context and an error message.
        /// </summary>
        private bool GetWebsiteContext(out iContext context, out string errorMessage)
        {
            string rootFolder = FindRootFolder();
            if (rootFolder != null)
            {
                context = new ConsoleContext(rootFolder);
                errorMessage = null;
                return true;
            }
            errorMessage = "Could not get context because could not detect root folder";
            context = null;
            return false;
        }
        private void FirstRun(Website website)
        {
            Selmelio.Sitepages.CMS.FirstRun firstRun = new Selmelio.Sitepages.CMS.FirstRun(website);
            firstRun.Trigger();
        }

        /// <summary>
        /// Uses the shared Website.INSTANCE and reports success with no error message.
        /// </summary>
        private bool GetWebsite(out Website website, out string errorMessage)
        {
            website = Website.INSTANCE;
            errorMessage = null;
            return true;
        }
        private void Restart(Website website)
        {
        }

        /// <summary>
        /// A true result from EnsureCompatibility is logged as an update. The listed site-relative
        /// files and folders are then deleted whether or not anything changed.
        /// </summary>
        private void CheckWebConfig(Website website)
        {
            Logger("Checking Web.Config...");
            if (website.WebConfigAPI().EnsureCompatibility())
            {
                Logger("Web.Config Updated.");
            }
            website.FILESYSTEM.deleteFile("/checkwebconfig.");
            website.FILESYSTEM.deleteFolder("/functions/modules/core");
            website.FILESYSTEM.deleteFolder("/remote");
            website.FILESYSTEM.deleteFile("/urlrewrite.config");
        }

        /// <summary>
        /// Progress callback handed to the deployer. It prints the percentage before the text, for
        /// example "60% Upgrading Site...".
        /// </summary>
        private void Log(double pct, string text)
        {
            Console.WriteLine($"{pct}% {text}");
        }
        /// <summary>
        /// The target is the destinationFolder from the site's environment configuration, and it
        /// must already exist, or no deployer is created.
        /// </summary>
        private void Deploy(Website website)
        {
            if (website.ENVIRONMENT.DestinationFolder.IsEmpty())
            {
                Console.WriteLine("Please set the destinationFolder property in the database.jsonx");
                return;
            }
            DirectoryInfo TargetDirectory = new DirectoryInfo(website.ENVIRONMENT.DestinationFolder);
            if (TargetDirectory.Exists is false)
            {
                Console.WriteLine("The destinationFolder specified in the database.jsonx does not exist");
                return;
            }
            ToFolderDeployer deployer = new ToFolderDeployer(website, Log, TargetDirectory);
            if (deployer.Deploy(out string errorMessage) is false)
            {
                Console.WriteLine("The deploy failed because " + errorMessage);
                return;
            }
            Console.WriteLine("The deploy completed successfully");

        }
        /// <summary>
        /// Help text printed by ShowHelp, one usage line per entry.
        /// </summary>
        private static string[] AvailableActions { get; } = new string[] {
            "-action restart",
            "-action hook -hook <yourCustomCronJobHook> -id <optionalAttachedItemId>",
            "-action create-user",
            "-action change-password",
            "-action hourly",
            "-action copy-database -source <source website directory>"
            };

    }


}
