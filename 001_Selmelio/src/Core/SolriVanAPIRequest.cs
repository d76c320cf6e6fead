using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selmelio.Core
{
    /// <summary>
    /// One call of an action of another site's API server (version 1): the body is posted as JSON
    /// in the form field "data" to {serverUrl}/remote/apiv1?action={action}, with the key in the
    /// X-Authorization header. The whole JSON reply is read into a TResponse; a reply whose status
    /// is ERROR fails with its message.
    /// </summary>
    public class SolriVanAPIRequest<TResponse> where TResponse : class
    {
        public const string Path = "/remote/apiv1";
        public const string AuthorizationHeader = "X-Authorization";

        public SolriVanAPIRequest(string serverUrl, string apiKey, string action, object body)
        {
            ServerUrl = serverUrl;
            APIKey = apiKey;
            Action = action;
            Body = body;
        }

        public string ServerUrl { get; }
        public string APIKey { get; }
        public string Action { get; }
        public object Body { get; }

        /// <summary>
        /// GET puts the data in the query string; any other method posts it as a form.
        /// </summary>
        public Curl.Methods Method { get; set; } = Curl.Methods.POST;

        /// <summary>
        /// The raw text of the last reply.
        /// </summary>
        public string Result { get; private set; }

        public string Url => ServerUrl.EnsureNoTrailingSlash() + Path + "?action=" + Uri.EscapeDataString(Action ?? string.Empty);

        public bool Send(out TResponse data, out string errorMessage)
        {
            data = null;
            if (ServerUrl.IsEmpty())
            {
                errorMessage = "no server url was given";
                return false;
            }

            var json = Body == null ? string.Empty : JsonConvert.SerializeObject(Body);
            var form = "data=" + Uri.EscapeDataString(json);
            var curl = Method == Curl.Methods.GET
                ? new Curl(Url + "&" + form) { Method = Curl.Methods.GET }
                : new Curl(Url) { Method = Curl.Methods.POST, ContentType = "application/x-www-form-urlencoded", PostText = form };
            if (APIKey.IsNotEmpty())
            {
                curl.AddHeader(AuthorizationHeader, APIKey);
            }

            var result = curl.ExecuteAsync().GetAwaiter().GetResult();
            Result = result.Data?.Text;
            if (!result)
            {
                errorMessage = result.ErrorMessage;
                return false;
            }

            try
            {
                var reply = JObject.Parse(Result);
                if (string.Equals((string)reply["status"], "ERROR", StringComparison.OrdinalIgnoreCase))
                {
                    errorMessage = ((string)reply["message"]).OrDefault("the server answered with an error");
                    return false;
                }
                data = reply.ToObject<TResponse>();
            }
            catch (Exception e)
            {
                errorMessage = "could not read the reply of " + Action + " because " + e.Message;
                return false;
            }

            if (data == null)
            {
                errorMessage = "the server sent an empty reply to " + Action;
                return false;
            }
            errorMessage = null;
            return true;
        }
    } // SolriVanAPIRequest
} // Selmelio.Core
