/*
 * Tests the request base class against an HttpListener running in the same process. The
 * constructor finds a free loopback port, starts the listener and starts a background loop. That
 * loop records each request as one line (method, path and query, Authorization header, content
 * type, body) and answers with JSON whose status depends on the bearer token. Each test runs one
 * request subclass and compares its result with the single recorded line. xUnit makes a new
 * instance for each test, so each test gets its own port and record list, and Dispose closes the
 * listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Selmelio.Core;
using Selmelio.Core.APIs;

namespace Tests.Core;

public class BaseRequestTests : IDisposable
{
    public class Reply : BaseResponse
    {
        public string status { get; set; }
        public string message { get; set; }
        public string data { get; set; }

        /// <summary>
        /// Only a status of "OK" is valid. Otherwise the server's message becomes the error, which
        /// the failing-answer test expects at the end of ErrorMessage.
        /// </summary>
        public override bool IsValid(out string errorMessage)
        {
            errorMessage = status == "OK" ? null : message;
            return status == "OK";
        }
    }

    private class GetItem : BaseRequest<Reply>
    {
        public GetItem(string baseUrl, string key) : base(baseUrl)
        {
            Key = key;
            // The two query values, one a string and one an int, must come out in this order as
            // action=item&linkid=7.
            Method = Curl.Methods.GET;
            AddToQueryString("action", "item");
            AddToQueryString("linkid", 7);
        }

        private string Key { get; }
        protected override string GetUrlPath() => "remote";
        protected override void AddHeaders(Curl curl) => curl.AddBearerToken(Key);
    }

    private class PostItem : BaseRequest<Reply>
    {
        /// <summary>
        /// It has no AddHeaders override, so no Authorization header is sent. Its properties make
        /// the JSON body, and the unset Nothing is left out, as the second test checks.
        /// </summary>
        public PostItem(string baseUrl) : base(baseUrl) => Method = Curl.Methods.POST;
        public string Name { get; set; }
        public string Nothing { get; set; }
        protected override string GetUrlPath() => "items";
    }

    private readonly HttpListener Listener = new();
    private readonly string BaseUrl;
    private readonly List<string> Received = new();

    public BaseRequestTests()
    {
        // Binding port 0 lets the system choose a free port. The probe is stopped at once so that
        // HttpListener can take the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        Listener.Prefixes.Add(BaseUrl);
        Listener.Start();
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (Listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once the listener is closed, and that ends the loop. The
            // unreachable-server test closes it on purpose.
            try { context = await Listener.GetContextAsync(); } catch { return; }
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // The lock is needed because this loop runs on a pool thread while the tests read
            // Received. A missing header or content type leaves an empty field, which is where the
            // double spaces in the expected lines come from.
            lock (Received) Received.Add($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {context.Request.Headers["Authorization"]} {context.Request.ContentType} {body}");
            var reply = context.Request.Headers["Authorization"] == "Bearer bad"
                ? "{\"status\":\"ERROR\",\"message\":\"Unknown key\"}"
                : "{\"status\":\"OK\",\"data\":\"done\"}";
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => Listener.Close();

    [Fact]
    public async Task A_get_sends_its_query_and_bearer_token()
    {
        var result = await new GetItem(BaseUrl, "secret").ExecuteAsync();

        Assert.True(result.IsSuccessful, result.ErrorMessage);
        Assert.Equal("done", result.Data.data);
        // The two trailing spaces stand for a GET with no content type and an empty body.
        Assert.Equal("GET /remote?action=item&linkid=7 Bearer secret  ", Received.Single());
    }

    [Fact]
    public async Task A_post_sends_its_properties_as_json_without_nulls()
    {
        var result = await new PostItem(BaseUrl) { Name = "press" }.ExecuteAsync();

        // This passes the result itself as the condition, so it relies on the result converting to
        // bool.
        Assert.True(result, result.ErrorMessage);
        Assert.Equal("POST /items  application/json {\"Name\":\"press\"}", Received.Single());
    }

    [Fact]
    public async Task An_answer_that_is_not_valid_fails_with_the_servers_message()
    {
        var result = await new GetItem(BaseUrl, "bad").ExecuteAsync();

        Assert.False(result.IsSuccessful);
        Assert.Equal("error deserializing response because result is not valid because Unknown key", result.ErrorMessage);
    }

    [Fact]
    public async Task A_server_that_cannot_be_reached_fails_without_throwing()
    {
        // Closing the listener before the call makes the connection fail. The request must then
        // report failure instead of throwing.
        Listener.Close();

        var result = await new GetItem(BaseUrl, "secret").ExecuteAsync();

        Assert.False(result.IsSuccessful);
        Assert.NotEmpty(result.ErrorMessage);
    }
}
