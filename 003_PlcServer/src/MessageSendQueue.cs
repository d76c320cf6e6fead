/*
 * Pushes stored PLC messages to the remote server on a 15 second repeating timer. Each tick loads
 * all unpushed messages, groups them by press, and sends each group using that press's API key. A
 * group is marked as pushed only when its send succeeds. A failed group stays unpushed, so the
 * next tick retries it, and the failure is also broadcast to the SSE stream.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using PlcServer.Controllers;
using PlcServer.ObjectModel;

namespace PlcServer;

public class MessageSendQueue : BackgroundService
{
    const double IntervalInSeconds = 15;
    /// <summary>
    /// Set while a tick runs, so a timer tick that fires during a slow push returns at once instead
    /// of sending the same messages twice.
    /// </summary>
    private bool IsExecuting = false;
    const int PulseMessageType = 1004;
    internal static MessageSendQueue? INSTANCE { get; private set; }
    API API => Website.INSTANCE.PlcServerAPI();
    public MessageSendQueue()
    {
        INSTANCE = this;
        this.ProcessorTimer = this.ProcessorTimerGetter();
    }
    private System.Timers.Timer ProcessorTimer { get; }
    private System.Timers.Timer ProcessorTimerGetter()
    {
        var r = new System.Timers.Timer()
        {
            AutoReset = true,
            Interval = IntervalInSeconds * 1000
        };
        r.Elapsed += async (o, e) =>
        {
            await this.Execute();
        };
        return r;
    }

    /// <summary>
    /// Starts the timer and returns immediately; all work happens in timer callbacks.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        this.Start();
        return Task.CompletedTask;
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        ProcessorTimer?.Stop();
        return base.StopAsync(cancellationToken);
    }

    public void Start()
    {
        this.ProcessorTimer.Start();
        Console.WriteLine("MessageSendQueue started");
    }

    internal async Task Execute()
    {
        if (this.IsExecuting)
        {
            return;
        }
        this.IsExecuting = true;
        try
        {
            var list = this.API.Messages.GetUnpushed().ToArray();
            if (list.Length == 0)
            {
                return;
            }
            // For example, unpushed messages for presses 3, 3 and 7 form two groups and cause two
            // requests, one per press.
            foreach (var messageGroup in list.GroupBy(i => i.PressId))
            {
                var result = await this.SendToServer(messageGroup.Key, messageGroup);
                if (result)
                {
                    this.SetAsPushed(messageGroup);
                    Console.WriteLine($"{messageGroup.Count()} messages pushed to server successfully.");
                }
                else
                {
                    await MessagesController.SendToStream($"{messageGroup.Count()} messages failed to push to server because {result.ErrorMessage}.");
                    Console.WriteLine($"{messageGroup.Count()} messages failed to push to server because {result.ErrorMessage}.");
                }
            }
        }
        catch (Exception ex)
        {
            // An exception ends the whole tick; groups not reached yet are picked up on the next
            // tick.
            Console.WriteLine($"Pushing messages failed because {ex.Message}.");
        }
        finally
        {
            this.IsExecuting = false;
        }
    }
    private async Task<AsyncResult> SendToServer(int pressId, IEnumerable<Message> list)
    {
        // Creates the press record if none exists, so a message for a new press id can still be
        // sent once its API key can be obtained.
        Press press = this.API.Presses.GetOrCreate(pressId);

        var apiKeyResult = await press.GetAPIKey();
        if (!apiKeyResult)
        {
            // The error is prefixed with the press id, for example "P7: ...", so the broadcast
            // failure shows which press failed.
            return new AsyncResult($"P{pressId}: could not get the press' api key because {apiKeyResult.ErrorMessage}");
        }

        var sender = new MessagesSender(this.API, apiKeyResult.Data, list.Select(m => m.ToObjectModel()).ToArray());
        
        return await sender.ExecuteAsync();
    }
    private void SetAsPushed(IEnumerable<Message> list)
    {
        foreach (var message in list)
        {
            message.SetAsPushed();
        }
    }
}
