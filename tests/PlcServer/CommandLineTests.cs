namespace Tests.PlcServer;

/// <summary>
/// The program run with a command line, each in a folder of its own; the runs go side by side.
/// </summary>
public sealed class CommandLineRuns
{
    public readonly Task<(string Output, int ExitCode, PlcServerProgram Program)> Configure = Run("configure-plc-server");
    public readonly Task<(string Output, int ExitCode, PlcServerProgram Program)> Hook = Run("-action", "hook", "-hook", "configure-wireguard-tunnel");
    public readonly Task<(string Output, int ExitCode, PlcServerProgram Program)> Hourly = Run("-action", "cron-hourly");
    public readonly Task<(string Output, int ExitCode, PlcServerProgram Program)> Daily = Run("-action", "cron-daily");

    private static async Task<(string, int, PlcServerProgram)> Run(params string[] args)
    {
        var program = new PlcServerProgram();
        var (output, exitCode) = await program.Run(null, args);
        return (output, exitCode, program);
    }
}

public class CommandLineTests(CommandLineRuns runs) : IClassFixture<CommandLineRuns>
{
    [Fact]
    public async Task The_configure_step_alone_reports_that_sql_server_cannot_be_reached()
    {
        var (output, exitCode, _) = await runs.Configure;

        Assert.Equal(0, exitCode);
        Assert.Contains("Create Database: Failed: A network-related or instance-specific error", output);
        Assert.Contains("Create Messages Table: Failed:", output);
        Assert.DoesNotContain("Service Started", output);
    }

    [Fact]
    public async Task A_hook_on_the_command_line_reaches_its_cron_job_method()
    {
        var (output, exitCode, _) = await runs.Hook;

        Assert.Equal(0, exitCode);
        // ConfigureWireguardTunnel starts by reading the Windows registry, which this machine lacks.
        Assert.Contains("[CronJob] Error in Callback. ex=System.PlatformNotSupportedException: Registry is not supported", output);
    }

    [Fact]
    public async Task Hourly_and_daily_cron_jobs_run_to_their_end()
    {
        foreach (var (run, script) in new[] { (runs.Hourly, "cron-hourly"), (runs.Daily, "cron-daily") })
        {
            var (output, exitCode, program) = await run;

            Assert.Equal(0, exitCode);
            var job = Assert.Single(program.Table("sitepagescronjobs").Query());
            Assert.Equal((script, "1"), (job.Get("script"), job.Get("ended")));
        }
    }
}
