/*
 * Prints each response to standard output in its ToString form; Listen registers the writer in
 * MessagesController.Streams and then waits forever, so its task never completes.
 */
using System;
using System.Threading.Tasks;

namespace PlcServer.Controllers;

public class ConsoleResponseWriter : IResponseWriter
{
    public ConsoleResponseWriter()
    {
    }

    public Task WriteAsync(ResponseObject r)
    {
        Console.Write(r.ToString());

        return Task.CompletedTask;
    }

    public async Task Listen()
    {
        MessagesController
            .Streams.Add(this);

        while (true)
        {
            await Task.Delay(1000);
        }
    }
}
