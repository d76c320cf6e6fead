using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR.Client;
using Selmelio.Core;

namespace Selmelio.SignalR
{
    /// <summary>
    /// A client of one SignalR hub ("{url}/{hub}") that queues what it is given and sends it, in
    /// order, while it is connected. It connects on creation and reconnects by itself; messages
    /// wait in the queue while it is not connected. Without a url it never connects.
    /// </summary>
    public abstract class Client<T>
    {
        private readonly ConcurrentQueue<T> Queue = new ConcurrentQueue<T>();
        private readonly SemaphoreSlim SendLocker = new SemaphoreSlim(1, 1);

        protected Client(string url, string hub)
        {
            Url = url;
            Hub = hub;
            ErrorLogger = message => Console.WriteLine("[" + GetType().Name + "] " + message);
            if (url.IsEmpty())
            {
                return;
            }
            Connection = new HubConnectionBuilder()
                .WithUrl(url.TrimEnd('/') + "/" + hub)
                .WithAutomaticReconnect()
                .Build();
            Connection.Reconnecting += error =>
            {
                NumberOfDisconnections++;
                return Task.CompletedTask;
            };
            Connection.Reconnected += connectionId => SendQueued();
            Connection.Closed += error =>
            {
                NumberOfDisconnections++;
                return Task.CompletedTask;
            };
            _ = Connect();
        }

        public string Url { get; }
        public string Hub { get; }
        protected HubConnection Connection { get; }
        public int NumberOfDisconnections { get; private set; }
        public bool IsConnected => Connection != null && Connection.State == HubConnectionState.Connected;
        public Action<string> ErrorLogger { get; set; }

        private async Task Connect()
        {
            try
            {
                await Connection.StartAsync();
                await SendQueued();
            }
            catch (Exception ex)
            {
                NumberOfDisconnections++;
                ErrorLogger("could not connect to " + Url + " because " + ex.Message);
            }
        }

        /// <summary>
        /// Queues the message; it is sent now if the client is connected, else once it is.
        /// </summary>
        public void Send(T message)
        {
            Queue.Enqueue(message);
            _ = SendQueued();
        }

        private async Task SendQueued()
        {
            if (!IsConnected)
            {
                return;
            }
            await SendLocker.WaitAsync();
            try
            {
                while (IsConnected && Queue.TryPeek(out var message))
                {
                    try
                    {
                        await SendFromQueue(message);
                    }
                    catch (Exception ex)
                    {
                        // The message stays first in the queue and is tried again later.
                        ErrorLogger("error sending because " + ex.Message);
                        return;
                    }
                    Queue.TryDequeue(out _);
                }
            }
            finally
            {
                SendLocker.Release();
            }
        }

        /// <summary>
        /// Sends one queued message over the connection.
        /// </summary>
        public virtual Task SendFromQueue(T message)
        {
            return Connection.InvokeAsync("SendMessage", message);
        }
    } // Client
} // Selmelio.SignalR
