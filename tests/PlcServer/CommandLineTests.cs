using CommandLineRun = (string Output, int ExitCode, Tests.PlcServer.PlcServerProgram Program);

namespace Tests.PlcServer;

/// <summary>
/// The program run with a command line, each in a folder of its own that the run's setup fills
/// first; the runs go side by side.
/// </summary>
public sealed class CommandLineRuns
{
    /// <summary>
    /// The web.config that check-web-config starts from: its appSetting must survive in the new
    /// file, and its whole text must be in the backup.
    /// </summary>
    public const string OldWebConfig = "<configuration><appSettings><add key=\"old\" value=\"1\" /></appSettings></configuration>";

    public readonly Task<CommandLineRun> Configure = Run("configure-plc-server");
    public readonly Task<CommandLineRun> Hook = Run(p => SetAccountKey(p, PlcServerProgram.AccountKey), "-action", "hook", "-hook", "configure-wireguard-tunnel");
    public readonly Task<CommandLineRun> Hourly = Run("-action", "cron-hourly");
    public readonly Task<CommandLineRun> Daily = Run("-action", "cron-daily");
    /// <summary>
    /// Here the account key is one the portal refuses, so the hook fails with 401 while the cron
    /// job still runs to its end. The job inserted is the first row of this program's table, which
    /// -id 1 names.
    /// </summary>
    public readonly Task<CommandLineRun> CronJob = Run(p =>
    {
        SetAccountKey(p, "no-such-account");
        p.Table("sitepagescronjobs").Insert(new() { ["script"] = "configure-wireguard-tunnel" }, out _, out _);
    }, "-action", "cron-job", "-id", "1");
    /// <summary>
    /// No cron job with id 99 is stored, since this run's setup inserts none.
    /// </summary>
    public readonly Task<CommandLineRun> UnknownCronJob = Run("-action", "cron-job", "-id", "99");
    public readonly Task<CommandLineRun> CronJobWithoutId = Run("-action", "cron-job");
    public readonly Task<CommandLineRun> ServiceAction = RunServiceAction();
    public readonly Task<CommandLineRun> ServiceActionWithoutUrl = Run("-action", "service-action");
    public readonly Task<CommandLineRun> FirstRun = Run("-action", "first-run");
    /// <summary>
    /// Puts the old web.config in place before check-web-config runs.
    /// </summary>
    public readonly Task<CommandLineRun> CheckWebConfig = Run(p =>
    {
        Directory.CreateDirectory(Path.Combine(p.Folder, "wwwroot"));
        File.WriteAllText(Path.Combine(p.Folder, "wwwroot", "web.config"), OldWebConfig);
    }, "-action", "check-web-config");
    /// <summary>
    /// Stores a cron job whose script is WebConfig-publish and runs it by id 1, the row just
    /// inserted.
    /// </summary>
    public readonly Task<CommandLineRun> WebConfigPublish = Run(p =>
        p.Table("sitepagescronjobs").Insert(new() { ["script"] = "WebConfig-publish" }, out _, out _), "-action", "cron-job", "-id", "1");
    public readonly Task<CommandLineRun> Restart = Run("-action", "restart");
    public readonly Task<CommandLineRun> UnknownAction = Run("-action", "no-such-action");
    /// <summary>
    /// Builds a SQLite source database with two rows in "machines" and a database.jsonx naming it
    /// in a "source" folder. The setup then returns arguments that point copy-database at that
    /// folder.
    /// </summary>
    public readonly Task<CommandLineRun> CopyDatabase = Run(p =>
    {
        var source = Directory.CreateDirectory(Path.Combine(p.Folder, "source")).FullName;
        var table = new Selmelio.Database.Ado.SqliteDatabase(new FileInfo(Path.Combine(source, "source.db"))).Tables.GetOrCreate("machines");
        foreach (var name in new[] { "press-a", "press-b" }) table.Insert(new() { ["name"] = name }, out _, out _);
        File.WriteAllText(Path.Combine(source, "database.jsonx"), Newtonsoft.Json.JsonConvert.SerializeObject(new
        {
            DatabaseType = "Selmelio.Database.SqLiteDatabase", DatabaseInstance = Path.Combine(source, "source.db"), DatabasePassword = ""
        }));
        return new[] { "-action", "copy-database", "-source", source };
    });
    public readonly Task<CommandLineRun> CopyWithoutSource = Run("-action", "copy-database");
    /// <summary>
    /// A source path that does not exist, so copy-database must refuse before reading anything.
    /// </summary>
    public readonly Task<CommandLineRun> CopyFromMissingFolder = Run("-action", "copy-database", "-source", "/no/such/folder");
    /// <summary>
    /// The program's own folder is given as the source; it holds no database.jsonx, which the test
    /// expects to be reported.
    /// </summary>
    public readonly Task<CommandLineRun> CopyWithoutConfiguration = Run(p => new[] { "-action", "copy-database", "-source", p.Folder });
    public readonly Task<CommandLineRun> Deploy = Run(p =>
    {
        // The site's binaries, with a cron job program that notes how it was called, and a
        // destination whose old binaries are set aside.
        var bin = Directory.CreateDirectory(Path.Combine(p.Folder, "wwwroot", "bin", "cronjob")).Parent.FullName;
        File.WriteAllText(Path.Combine(bin, "site.dll"), "site");
        var cronJob = Path.Combine(bin, "cronjob", "selmelio.cronjob.exe");
        // The cron job program is a shell script that writes its arguments to a file named
        // "called" beside it, so the test can see how deploy invoked it; the mode makes it
        // executable by its owner.
        File.WriteAllText(cronJob, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/called\"\n");
        File.SetUnixFileMode(cronJob, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The destination starts with bin/old.dll, which the deploy test expects to find set aside
        // in a bin_* folder.
        var destination = Directory.CreateDirectory(Path.Combine(p.Folder, "deployed", "bin")).Parent.FullName;
        File.WriteAllText(Path.Combine(destination, "bin", "old.dll"), "old");
        p.Settings["DestinationFolder"] = destination;
    }, "-action", "deploy");
    public readonly Task<CommandLineRun> DeployWithoutDestination = Run("-action", "deploy");
    /// <summary>
    /// The destination setting points to a folder that does not exist.
    /// </summary>
    public readonly Task<CommandLineRun> DeployToMissingFolder = Run(p => p.Settings["DestinationFolder"] = "/no/such/folder", "-action", "deploy");

    /// <summary>
    /// Stores the account key as the apikey of a new plcserversettings row, before the run reads
    /// it.
    /// </summary>
    private static void SetAccountKey(PlcServerProgram program, string key) =>
        program.Table("plcserversettings").Insert(new() { ["apikey"] = key }, out _, out _);

    /// <summary>
    /// The service action's file is read through the program's file system, which takes it within
    /// the program's folder: it stays there for the time of the run.
    /// </summary>
    private static async Task<CommandLineRun> RunServiceAction()
    {
        // The file gets a GUID in its name so it cannot clash with another file there. Its JSON
        // asks for a cron-job action running the configure-wireguard-tunnel script.
        var file = Path.Combine(Path.GetDirectoryName(PlcServerProgram.Dll), $"service-action-{Guid.NewGuid():N}.json");
        File.WriteAllText(file, "{\"action\":\"cron-job\",\"data\":{\"script\":\"configure-wireguard-tunnel\"}}");
        // The finally block deletes the file after the run, whether it succeeded or threw.
        try { return await Run("-action", "service-action", "-url", file); }
        finally { File.Delete(file); }
    }

    /// <summary>
    /// The argument-only and Action overloads both end in the Func overload, so every run goes
    /// through the same steps.
    /// </summary>
    private static Task<CommandLineRun> Run(params string[] args) => Run(_ => args);

    private static Task<CommandLineRun> Run(Action<PlcServerProgram> setup, params string[] args) => Run(p => { setup(p); return args; });

    private static async Task<CommandLineRun> Run(Func<PlcServerProgram, string[]> setup)
    {
        await PlcServerProgram.PortalStandIn;
        var program = new PlcServerProgram();
        // The setup is called with the new program before Run, so its tables, settings and files
        // exist when the command starts.
        var (output, exitCode) = await program.Run(null, setup(program));
        return (output, exitCode, program);
    }
}

public class CommandLineTests(CommandLineRuns runs) : IClassFixture<CommandLineRuns>
{
    [Fact]
    public async Task The_configure_step_alone_reports_that_sql_server_cannot_be_reached()
    {
        var (output, exitCode, _) = await runs.Configure;

        // The run still exits with 0 although both database steps fail, and it stops before the
        // service would start.
        Assert.Equal(0, exitCode);
        Assert.Contains("Create Database: Failed: A network-related or instance-specific error", output);
        Assert.Contains("Create Messages Table: Failed:", output);
        Assert.DoesNotContain("Service Started", output);
    }

    [Fact]
    public async Task The_wireguard_hook_registers_this_machine_with_the_portal_and_prints_its_client_and_vpn()
    {
        var (output, exitCode, _) = await runs.Hook;
        var portal = await PlcServerProgram.PortalStandIn;

        // Exactly one client must match this account key and this machine's id, so a second
        // registration would fail the test.
        var client = Assert.Single(portal.Clients.Values, c => c.AccountKey == PlcServerProgram.AccountKey && c.MachineId == PlcServerProgram.MachineGuid);
        Assert.Equal(0, exitCode);
        Assert.Equal(Environment.MachineName, client.MachineName);
        Assert.Contains($"Machine Id: {client.MachineId}\n", output);
        Assert.Contains($"Machine Name: {client.MachineName}\n", output);
        Assert.Contains($"ClientId: {client.Id}\n", output);
        Assert.Contains($"Client API Key: {client.APIKey}\n", output);
        Assert.Contains($"Client VPN Config: {portal.VPNConfig(client)}\n", output);
        Assert.Contains($"Client VPN IP: {client.IpAddress}\n", output);
    }

    [Fact]
    public async Task A_stored_cron_job_runs_by_its_id_through_its_hook_and_ends()
    {
        var (output, exitCode, program) = await runs.CronJob;

        Assert.Equal(0, exitCode);
        // The hook ran to the portal, which refuses the stored account key.
        Assert.Contains("error creating draririx client because HTTP 401 Unauthorized: {\"message\":\"Invalid account API key\"}", output);
        // The job row is marked as ended even though the hook's request was refused.
        var job = Assert.Single(program.Table("sitepagescronjobs").Query());
        Assert.Equal(("configure-wireguard-tunnel", "1"), (job.Get("script"), job.Get("ended")));
    }

    [Fact]
    public async Task A_cron_job_without_an_id_or_with_an_unknown_one_is_not_run()
    {
        var (unknown, _, _) = await runs.UnknownCronJob;
        var (withoutId, _, _) = await runs.CronJobWithoutId;

        Assert.Contains("ERROR: Could not run CronJob because the CronJob id 99 was not found", unknown);
        // Without -id the run also prints the help text.
        Assert.Contains("No -id specified", withoutId);
        Assert.Contains("Available switches:", withoutId);
    }

    [Fact]
    public async Task A_service_action_read_from_its_file_runs_its_script_as_a_cron_job()
    {
        var (output, exitCode, program) = await runs.ServiceAction;
        var (withoutUrl, _, _) = await runs.ServiceActionWithoutUrl;

        Assert.Equal(0, exitCode);
        // The service action's script is the wireguard hook, so its output shows the machine id,
        // and the job is recorded as a stored cron job that ended.
        Assert.Contains("Machine Id: " + PlcServerProgram.MachineGuid, output);
        var job = Assert.Single(program.Table("sitepagescronjobs").Query());
        Assert.Equal(("configure-wireguard-tunnel", "1"), (job.Get("script"), job.Get("ended")));
        Assert.Contains("No -url switch specified.", withoutUrl);
    }

    [Fact]
    public async Task First_run_runs_the_plugins_first_run_steps_and_writes_the_web_config()
    {
        var (output, exitCode, program) = await runs.FirstRun;

        Assert.Equal(0, exitCode);
        Assert.Contains("First Run Finished.", output);
        // One of the first-run steps creates the "System Settings" slider section under the
        // machine name admin-settings.
        Assert.Equal("System Settings", program.Table("systemslidersections").Query(new() { ["machinename"] = "admin-settings" }, 1).Single().Get("name"));
        Assert.True(File.Exists(Path.Combine(program.Folder, "wwwroot", "web.config")));
    }

    [Fact]
    public async Task Check_web_config_brings_the_site_web_config_to_the_default_model_and_backs_up_the_old_one()
    {
        var (output, exitCode, program) = await runs.CheckWebConfig;
        var site = Path.Combine(program.Folder, "wwwroot");

        Assert.Equal(0, exitCode);
        Assert.Contains("Web.Config Updated.", output);
        var written = File.ReadAllText(Path.Combine(site, "web.config"));
        Assert.Contains("<sessionState mode=\"Off\" />", written);
        Assert.Contains("<add value=\"index.html\" />", written);
        Assert.Contains("<add key=\"old\" value=\"1\" />", written);
        // The backup is the single file under files/backups whose name starts with "web.config.";
        // it holds the old text unchanged.
        var backup = Assert.Single(Directory.GetFiles(Path.Combine(site, "files", "backups"), "web.config.*"));
        Assert.Equal(CommandLineRuns.OldWebConfig, File.ReadAllText(backup));
        Assert.Contains("Inherits=\"Selmelio.Mvc.Application\"", File.ReadAllText(Path.Combine(site, "global.asax")));
    }

    [Fact]
    public async Task The_web_config_publish_cron_job_writes_the_web_config_with_the_module_rules_and_reports_its_progress()
    {
        var (output, exitCode, program) = await runs.WebConfigPublish;

        Assert.Equal(0, exitCode);
        // The progress is written before the configuration, the last step after it.
        Assert.InRange(output.IndexOf("50% Writing Configuration...\n"), 0, output.IndexOf("100% Rebooting Instance...\n"));
        var written = File.ReadAllText(Path.Combine(program.Folder, "wwwroot", "web.config"));
        Assert.Contains("<sessionState mode=\"Off\" />", written);
        Assert.Contains("<rule name=\"TinyMceRewrites\" stopProcessing=\"true\">", written);
        // The publish job is the only row and ends with "1" once the configuration is written.
        Assert.Equal("1", Assert.Single(program.Table("sitepagescronjobs").Query()).Get("ended"));
    }

    [Fact]
    public async Task Restart_does_nothing_and_an_unknown_action_prints_the_help()
    {
        var (restart, restartExitCode, _) = await runs.Restart;
        var (unknown, _, _) = await runs.UnknownAction;

        Assert.Equal(0, restartExitCode);
        // Restart prints no help, while an unknown action prints the help text with its list of
        // switches.
        Assert.DoesNotContain("Available switches:", restart);
        Assert.Contains("Available switches:", unknown);
        Assert.Contains("-action copy-database -source <source website directory>", unknown);
    }

    [Fact]
    public async Task Copy_database_copies_the_tables_and_rows_of_the_database_its_source_names()
    {
        var (output, exitCode, program) = await runs.CopyDatabase;

        Assert.Equal(0, exitCode);
        Assert.Contains("Database Copy completed successfully.", output);
        // The rows come back with their names in the order they were inserted into the source.
        Assert.Equal(new[] { "press-a", "press-b" }, program.Table("machines").Query().Select(r => r.Get("name")));
    }

    [Fact]
    public async Task Copy_database_needs_a_source_folder_with_its_database_configuration()
    {
        var (withoutSource, _, _) = await runs.CopyWithoutSource;
        var (missing, _, _) = await runs.CopyFromMissingFolder;
        var (withoutConfiguration, _, program) = await runs.CopyWithoutConfiguration;

        Assert.Contains("You must specify a -source <website directory> argument.", withoutSource);
        Assert.Contains("The source directory [/no/such/folder] that you specified does not exist", missing);
        // The message names the folder that was given, here the program's own.
        Assert.Contains($"The source directory [{program.Folder}] must have a database.jsonx file within it.", withoutConfiguration);
    }

    [Fact]
    public async Task Deploy_copies_the_site_into_the_destination_and_runs_its_web_config_check_there()
    {
        var (output, exitCode, program) = await runs.Deploy;
        var deployed = Path.Combine(program.Folder, "deployed");

        Assert.Equal(0, exitCode);
        Assert.Contains("60% Upgrading Site...\n", output);
        Assert.Contains("100% All done.\n", output);
        Assert.Contains("The deploy completed successfully\n", output);
        Assert.Equal("site", File.ReadAllText(Path.Combine(deployed, "bin", "site.dll")));
        // Deploy writes a robots.txt that allows every user agent, with the platform's newline.
        Assert.Equal("User-agent: *" + Environment.NewLine + "Allow: /", File.ReadAllText(Path.Combine(deployed, "robots.txt")));
        // The destination's old binaries move to a single bin_* folder beside the new bin.
        Assert.Equal("old", File.ReadAllText(Path.Combine(Assert.Single(Directory.GetDirectories(deployed, "bin_*")), "old.dll")));
        // Deploy runs the cron job program in the deployed bin with "-action check-web-config", as
        // the script's "called" file records.
        Assert.Equal("-action check-web-config\n", File.ReadAllText(Path.Combine(deployed, "bin", "cronjob", "called")));
    }

    [Fact]
    public async Task Deploy_needs_an_existing_destination_folder()
    {
        var (unset, _, _) = await runs.DeployWithoutDestination;
        var (missing, _, _) = await runs.DeployToMissingFolder;

        Assert.Contains("Please set the destinationFolder property in the database.jsonx", unset);
        Assert.Contains("The destinationFolder specified in the database.jsonx does not exist", missing);
    }

    [Fact]
    public async Task Hourly_and_daily_cron_jobs_run_to_their_end()
    {
        // Both runs are checked the same way, each against its own script name.
        foreach (var (run, script) in new[] { (runs.Hourly, "cron-hourly"), (runs.Daily, "cron-daily") })
        {
            var (output, exitCode, program) = await run;

            Assert.Equal(0, exitCode);
            var job = Assert.Single(program.Table("sitepagescronjobs").Query());
            Assert.Equal((script, "1"), (job.Get("script"), job.Get("ended")));
        }
    }
}
