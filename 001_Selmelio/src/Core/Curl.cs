using System.Net.Http.Headers;

namespace Selmelio.Core
{
    /// <summary>
    /// One HTTP call over a shared HttpClient. JSON posts the body as application/json. The
    /// result is successful only for a 2xx status; otherwise it carries the status and the
    /// server's reply as its error, with the reply still in Data.
    /// </summary>
    public class Curl
    {
        public enum Methods
        {
            GET,
            POST,
            Post = POST,
            JSON,
            PUT,
            DELETE
        }

        private static readonly HttpClient Client = new HttpClient();

        public Curl(string url)
        {
            Url = url;
        }

        public string Url { get; }
        public Methods Method { get; set; } = Methods.GET;
        public string ContentType { get; set; }
        public string PostText { get; set; }
        public bool IsBinaryResponse { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public void AddHeader(string key, string value)
        {
            Headers[key] = value;
        }

        public void AddBearerToken(string token)
        {
            AddHeader("Authorization", "Bearer " + token);
        }

        public async Task<AsyncResult<CurlResponse>> ExecuteAsync()
        {
            using var request = new HttpRequestMessage(ToHttpMethod(Method), Url);
            foreach (var header in Headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (Method != Methods.GET && PostText != null)
            {
                var contentType = Method == Methods.JSON ? "application/json" : ContentType.OrDefault("application/x-www-form-urlencoded");
                request.Content = new StringContent(PostText);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }

            try
            {
                using var response = await Client.SendAsync(request);
                var data = new CurlResponse((int)response.StatusCode);
                if (IsBinaryResponse && response.IsSuccessStatusCode)
                    data.Bytes = await response.Content.ReadAsByteArrayAsync();
                else
                    data.Text = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                    return new AsyncResult<CurlResponse>(data);

                return new AsyncResult<CurlResponse>($"HTTP {(int)response.StatusCode} {response.ReasonPhrase}: {data.Text}") { Data = data };
            }
            catch (Exception ex)
            {
                return new AsyncResult<CurlResponse>($"[{Url}] {ex.Message}");
            }
        } // ExecuteAsync

        private static HttpMethod ToHttpMethod(Methods method)
        {
            switch (method)
            {
                case Methods.GET: return HttpMethod.Get;
                case Methods.PUT: return HttpMethod.Put;
                case Methods.DELETE: return HttpMethod.Delete;
                default: return HttpMethod.Post;
            }
        }
    } // Curl

    public class CurlResponse
    {
        public CurlResponse(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
        public string Text { get; internal set; }
        internal byte[] Bytes { get; set; }

        public Task<byte[]> GetBytes()
        {
            return Task.FromResult(Bytes ?? System.Text.Encoding.UTF8.GetBytes(Text ?? string.Empty));
        }
    } // CurlResponse
} // Selmelio.Core
