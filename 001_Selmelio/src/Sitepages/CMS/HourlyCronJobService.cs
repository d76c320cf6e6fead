using Selmelio.CommandLine;
using Selmelio.Core;

namespace Selmelio.Sitepages.CMS;

/// <summary>
/// Run a CronJob every hour
/// </summary>

internal class HourlyCronJobService
{
    static HourlyCronJobService Instance = null;
    bool IsRunning = false;

    /// <summary>
    /// Only the first call creates and starts the service; later calls do nothing.
    /// </summary>
    public static void Start()
    {
        if (Instance is null)
        {
            Instance = new HourlyCronJobService(Website.INSTANCE);
            Instance.StartIfNecessary();
        }
    }

    internal HourlyCronJobService(iWebsite website)
    {
        WEBSITE = website;
        Logger = website.SERVICE.GetLogger(this);

        // 3600000 ms = 60 min; AutoReset makes it fire again every hour.
        Timer = new System.Timers.Timer()
        {
            Interval = 3600000, // 1 hour
            Enabled = true,
            AutoReset = true
        };

        Timer.Elapsed += Timer_Elapsed;
    }

    iWebsite WEBSITE { get; }
    ConsoleLogger Logger { get; }

    System.Timers.Timer Timer { get; }

    void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Blocks the timer thread until the run ends, so one tick's job is finished before that
        // thread is released.
        this.Run().GetAwaiter().GetResult();
    }

    async Task Run()
    {
        // An overlapping tick is skipped and logged rather than queued. The flag is a plain bool,
        // so two threads checking at the same moment could both get past it.
        if (IsRunning)
        {
            Logger.Important("Hourly job didn't run because its already running.");
            return;
        }

        IsRunning = true;

        Logger.Important("Hourly job starting...");

        try
        {
            var cronJob = WEBSITE.CRONJOBS.Create("cron-hourly");

            cronJob.CommandLineArguments = new Dictionary<string, string>();

            await cronJob.RunHourly();
        }
        catch (Exception ex)
        {
            Logger.Important($"An exception occurred during the execution of the Hourly Cron Jobs: {ex}");

            // Exceptions are logged and recorded rather than rethrown, so the timer keeps firing.
            WEBSITE.Exceptions.Add(ex);
        }
        finally
        {
            // Stamp the timestamp regardless, and clear the flag after it even when the stamp
            // fails, so the next tick can run.
            try
            {
                Module.SolriVan.APIExtensions.ArgyleFoxAPI(WEBSITE).Settings.LastHourlyJobFinishedAt = DateTime.Now;
            }
            finally
            {
                IsRunning = false;
            }
        }

        Logger.Important("Hourly job has completed.");
    }

    /// <summary>
    /// Start the hourly cron job 
    /// </summary>

    void StartIfNecessary()
    {
        //
        // Handle the when the server might not have been running when the cron job was supposed to be run
        //

        if ((DateTime.Now - Module.SolriVan.APIExtensions.ArgyleFoxAPI(WEBSITE).Settings.LastHourlyJobFinishedAt).TotalMinutes >= 60)
        {
            // Makes up a missed run at startup when the last finish was 60 or more minutes ago,
            // e.g. after the server was down; it runs in the background so startup is not held up.
            _ = Task.Run(Run);
        }

        //
        // Start the clock that runs hourly
        //

        Timer.Start();

        Logger.Important("Hourly CronJobs service has been started.");
    }
}
