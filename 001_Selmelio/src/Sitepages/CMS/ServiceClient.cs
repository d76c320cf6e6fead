/*
 * Two clients for reporting to an agent service. ServiceClient writes console messages to standard
 * output and reports every service action as failed. ServiceClient_old passes the server URL and a
 * LoggingConsole name to a SignalR-based base client and refuses to send once the connection looks
 * lost. Commands it takes from its queue are logged to a file, serialized to JSON and invoked as
 * SendMessage on the connection.
 */
using Selmelio.Core;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;



namespace Selmelio.Sitepages.CMS
{

    public class ServiceClient
    {
        iWebsite WEBSITE { get; }
        /// <summary>
        /// Keeps the website and opens a file logger named ServiceClient; no connection is made
        /// here.
        /// </summary>
        public ServiceClient(iWebsite website, string loggingServerUrl)
        {
            WEBSITE = website;
            FileLogger = new Selmelio.Core.FileLogger("ServiceClient");

        }
        Selmelio.Core.FileLogger FileLogger { get; }





        /// <summary>
        /// Always succeeds: the message only goes to standard output and errorMessage is null.
        /// </summary>
        public bool ConsoleMessage(string message, out string errorMessage)
        {
            errorMessage = null;
            Console.WriteLine(message);
            return true;
        }


        public bool ServiceAction(ServiceAction serviceAction)
        {
            string errorMessage;
            return this.ServiceAction(serviceAction, out errorMessage);
        }


        /// <summary>
        /// Every call fails with a fixed error message and nothing is sent.
        /// </summary>
        public bool ServiceAction(ServiceAction serviceAction, out string errorMessage)
        {
            errorMessage = "ServiceAction is not implemented";
            return false;
        }


        public void ConsoleMessage(string text)
        {
            System.Console.WriteLine(text);
        }


    }

    public class ServiceClient_old : Selmelio.SignalR.Client<Selmelio.SignalR.Command>
    {
        /// <summary>
        /// Returns a Service, not a client, built from the same website and URL.
        /// </summary>
        public static iService ServiceGetter(iWebsite website, string loggingServerUrl)
        {
            return new Service(website, loggingServerUrl);
        }

        iWebsite WEBSITE { get; }
        public ServiceClient_old(iWebsite website, string loggingServerUrl) : base(loggingServerUrl, "LoggingConsole")
        {
            WEBSITE = website;

            FileLogger = new Selmelio.Core.FileLogger("ServiceClient");

        }
        Selmelio.Core.FileLogger FileLogger { get; }

        public bool Send(Selmelio.SignalR.Command command, out string errorMessage)
        {
            // Refused only while disconnected and after more than three disconnections, e.g. with
            // 4 recorded drops and no live connection the command is refused, with 3 it is passed
            // to Send.
            if (NeedsInvalidating)
            {
                errorMessage = "Operation Failed. Argyle Fox is unable to connect to the Agent Service.";

                ErrorLogger(errorMessage);

                return false;
            }

            errorMessage = null;

            Send(command);

            return true;
        }

        bool NeedsInvalidating
        {
            get
            {
                return !IsConnected && NumberOfDisconnections > 3;
            }
        }
        public bool ConsoleMessage(string message, out string errorMessage)
        {
            if (NeedsInvalidating)
            {
                errorMessage = "Operation Failed. Argyle Fox is unable to connect to the Agent Service.";
                ErrorLogger(errorMessage);
                return false;
            }

            errorMessage = null;
            // Calls the one-argument overload, which wraps the text in a message command and sends
            // it.
            ConsoleMessage(message);

            return true;
        }

        public bool ServiceAction(ServiceAction serviceAction)
        {
            string errorMessage;
            return this.ServiceAction(serviceAction, out errorMessage);
        }

        public bool ServiceAction(ServiceAction serviceAction, out string errorMessage)
        {
            // Pairs the website root path with the action converted to a cron job request.
            return Send(new Selmelio.SignalR.ServiceActionCommand(WEBSITE.CONTEXT.ROOT, serviceAction.ToCronJobRequest()), out errorMessage);
        }

        public override Task SendFromQueue(Selmelio.SignalR.Command message)
        {
            // Each command is logged to file before the attempt, so a failed send still leaves a
            // record.
            FileLogger.Log("[" + message.Action + "]" + message.Data);
            try
            {
                // Only synchronous exceptions are caught here; a failure of the returned task
                // surfaces to whoever awaits it.
                return Connection.InvokeAsync("SendMessage", JsonConvert.SerializeObject(message));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error sending message because " + ex.Message);
            }
            // After a synchronous failure the command is dropped and a completed task is returned.
            return Task.CompletedTask;
        }

        public void Action(string command)
        {
            Send(new Selmelio.SignalR.Command(command));
        }

        public void ConsoleMessage(string text)
        {
            Send(new Selmelio.SignalR.Command("message", text));
        }

    }
}
