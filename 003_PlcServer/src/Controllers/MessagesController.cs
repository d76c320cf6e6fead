/*
 * Serves a server-sent-event stream and an API key endpoint. Every connected SSE client registers
 * a writer in the shared static Streams list. Other services call SendToStream to broadcast
 * messages, errors and status objects to all registered writers. Setting the API key runs four
 * steps in order: check the key against the remote press list, store per-press keys, create a
 * client record, then fetch the VPN settings and restart the tunnel.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Mvc;
using PlcServer.ObjectModel;
using System.Threading.Tasks;

namespace PlcServer.Controllers
{
    [ApiController]
    [Route("api/messages")]
    public class MessagesController : ControllerBase
    {
        /// <summary>
        /// Shared by every request and by the background services, so each read or change takes a
        /// lock on the list itself.
        /// </summary>
        public static List<IResponseWriter> Streams { get; } = [];
        private static API API => Website.INSTANCE.PlcServerAPI();
        internal static Task SendToStream(Message.Model data)
        {
            return SendToStream(new ResponseMessage(data));
        }
        internal static Task SendToStream(string errorMessage)
        {
            return SendToStream(new ResponseError(errorMessage));
        }
        public static async Task SendToStream(ResponseObject data)
        {
            IResponseWriter[] writers;
            // Copies the writers under the lock and writes outside it, because a lock cannot be
            // held across an await and other threads may add or remove writers meanwhile.
            lock (Streams) writers = Streams.ToArray();
            foreach (var writer in writers)
            {
                try
                {
                    await data.WriteTo(writer);
                }
                catch
                {
                    // A writer whose write throws is dropped, so a broken connection is not
                    // retried on later broadcasts.
                    lock (Streams) Streams.Remove(writer);
                }
            }
        }
        [HttpGet("stream")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "Streams PLC server messages as a server-side event (SSE) stream.")]
        public async Task Stream()
        {
            this.Response.Headers.Append("Content-Type", "text/event-stream");
            var w = new StreamingEventSourceWriter(this.Response);
            // Holds the HTTP request open until the client disconnects; events are pushed through
            // the registered writer meanwhile.
            await w.Listen();
        }
        [HttpPost("apikey")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Summary = "Set your Draririx Account's API Key.")]
        public async Task<IActionResult> APIKey([FromBody] SetAPIKeyRequest req)
        {
            if (req.APIKey.IsEmpty()) return BadRequest("API Key cannot be empty.");
            GetPresses request = new GetPresses(req.APIKey);

            var response = await request.ExecuteAsync();
            if (!response)
                return BadRequest("Invalid API Key: " + response.ErrorMessage);

            // The steps run one after another and return on the first failure; settings already
            // stored by earlier steps stay stored.
            API.Settings.AccountApiKey = req.APIKey;
            foreach (var apiPress in response.Data.data)
            {
                // Presses returned by the remote service but not known locally are skipped.
                if (API.Presses.ByPressId.TryGetValue(apiPress.Id, out var p))
                {
                    p.APIKey = apiPress.APIKey;
                }
            }

            var createClientResult = await this.CreateClient();
            if (!createClientResult)
                return StatusCode(500, new { error = "Failed to create API client: " + createClientResult.ErrorMessage });

            var setVPNResult = await this.SetVPNConfig();
            if (!setVPNResult)
                return StatusCode(500, new { error = "Failed to set VPN configuration: " + setVPNResult.ErrorMessage });

            return Ok();
        }

        private async Task<AsyncResult> CreateClient()
        {
            var request = new CreateClientRequest(API);

            var response = await request.ExecuteAsync();
            if (!response)
                return new AsyncResult("error creating draririx client because " + response.ErrorMessage);

            API.Settings.ClientApiKey = response.Data.data.APIKey;
            API.Settings.ClientId = response.Data.data.Id;
            return response;
        }

        private async Task<AsyncResult> SetVPNConfig()
        {
            var request = new GetVPNConfigRequest(API);

            var response = await request.ExecuteAsync();
            if (!response)
                return new AsyncResult("error setting vpn configuration because " + response.ErrorMessage);

            API.Settings.VPNConfig = response.Data.data.Config;
            API.Settings.VPNIpAddress = response.Data.data.IpAddress;

            // The restart reads its configuration through the API settings, so it runs only after
            // the new config and IP address have been stored.
            return await WireGuardNetworkService.INSTANCE.Restart(CancellationToken.None);
        }
    }
    public class SetAPIKeyRequest
    {
        public string APIKey { get; set; }
    }
    /// <summary>
    /// Writes each response object as one SSE event: a "data: " line holding the JSON, ended by a
    /// blank line.
    /// </summary>
    public class StreamingEventSourceWriter : IResponseWriter
    {
        public StreamingEventSourceWriter(HttpResponse response)
        {
            this.Response = response;
        }
        private HttpResponse Response { get; }

        private static byte[] ToBytes(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes("data: " + text + "\n\n");
        }
        public async Task WriteAsync(ResponseObject r)
        {
            await this.Response.Body.WriteAsync(ToBytes(r.ToJson()));
            // Flushes after every event so the browser receives it at once instead of when the
            // buffer fills.
            await this.Response.Body.FlushAsync();
        }
        public async Task Listen()
        {
            lock (MessagesController.Streams) MessagesController.Streams.Add(this);
            // Polls once a second for the request being aborted, then unregisters the writer.
            while (!this.Response.HttpContext.RequestAborted.IsCancellationRequested)
            {
                await Task.Delay(1000);
            }
            lock (MessagesController.Streams) MessagesController.Streams.Remove(this);
        }
    }
}
