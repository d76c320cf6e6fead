/*
 * Prepares the database, then runs the web host as a Windows service. Database and messages-table
 * creation run on every start, and their results are only printed. With the "configure-plc-server"
 * argument the program exits after that step. Otherwise it builds the host, registers the PLC
 * socket listener, the message push queue and the WireGuard tunnel service as hosted services,
 * binds HTTP port 8000 on all interfaces, and hands the app to the framework startup.
 */
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Routing;
using Selmelio.Core;
using Selmelio.Database;
using Selmelio.Database.Ado;
using Selmelio.Sitepages;
using Selmelio.Sitepages.CMS;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.Hosting.WindowsServices;

namespace PlcServer
{
    public class Program
    {
        internal const string SAPassword = "CHANGE_ME";

        /// <summary>
        /// Single database connection settings object, used both by the configuration step and by
        /// the web host.
        /// </summary>
        private static readonly ArgyleFoxSettings _Settings = new()
        {
            Database = new ArgyleFoxDatabaseSettings()
            {
                Type = "Selmelio.Database.SqlDatabase",
                Server = "127.0.0.1\\HAYTEKSQL",
                Database = "PLCServer",
                Username = "sa",
                Password = Program.SAPassword,
            },
        };

        public static async Task Main(string[] args)
        {
            await Program.ConfigurePlcServer();

            // The null-conditional handles args being null and treats it as no flag.
            if (args?.Any(i => i == "configure-plc-server") ?? false)
            {
                return;
            }

            var b = WebApplication.CreateBuilder(args);

            b.Host.UseWindowsService();
            // Logging is routed to the console and the Windows Application event log only when
            // running as a service.
            if (WindowsServiceHelpers.IsWindowsService())
            {
                b.Logging.ClearProviders();
                b.Logging.AddConsole();
                b.Logging.AddEventLog(new EventLogSettings
                {
                    SourceName = "Draririx PLC Server",
                    LogName = "Application"
                });
            }
            b.Services.AddWindowsService(options =>
            {
                options.ServiceName = "Draririx PLC Server";
            });
            b.Services.AddHostedService<PlcSocketBackgroundService>();
            b.Services.AddHostedService<MessageSendQueue>();
            b.Services.AddHostedService<WireGuardNetworkService>();

            b.AddArgyleFox(_Settings);

            var app = b.Build();
            app.Urls.Add("http://0.0.0.0:8000");

            await app.UseArgyleFox(args, _Settings);
        }

        private static async Task ConfigurePlcServer()
        {
            Console.WriteLine("Configuring...");

            InitialConfigurator _initialConfigurator = new InitialConfigurator(_Settings.Database);
            var results = await _initialConfigurator.Configure();
            // Failures are reported but do not stop startup; the host still starts afterwards.
            Console.WriteLine($"Create Database: {(results.CreateDatabase.IsSuccessful ? "Success" : $"Failed: {results.CreateDatabase.ErrorMessage}")}");
            Console.WriteLine($"Create Messages Table: {(results.CreateMessagesTable.IsSuccessful ? "Success" : $"Failed: {results.CreateMessagesTable.ErrorMessage}")}");
        }
    }
}
