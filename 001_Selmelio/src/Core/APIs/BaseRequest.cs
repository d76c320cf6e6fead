/*
 * Shared HTTP request pipeline: a subclass supplies a path through GetUrlPath, optional query
 * entries and headers, and its own public properties become the JSON body. ExecuteAsync drives
 * _Execute. _Execute builds the URL, configures a Curl call and sends the serialized request for
 * any method other than GET. It then turns the response text into T through the overridable
 * Deserialize hook. Failures at any step come back as an error AsyncResult rather than an
 * exception, and are written through the static Logger.
 */
using System;
using System.Linq;
using System.Text;

using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;




namespace Selmelio.Core.APIs
{
    public abstract class BaseRequest
    {
        protected BaseRequest()
        {
        }

        /// <summary>
        /// Static and shared by all request types, so assigning it redirects error and debug output
        /// for every request in the process.
        /// </summary>
        [JsonIgnore]
        public static Action<string> Logger { get; set; } = Console.WriteLine;
    } // BaseRequest

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public abstract class BaseRequest<T> : BaseRequest where T : class, IResult
    {
        #region "Abstract Methods"
        /// <summary>
        /// Relative path appended to BaseUrl; an empty result makes _Execute return an error
        /// without sending anything.
        /// </summary>
        protected abstract string GetUrlPath();
        #endregion

        #region "Properties"
        [JsonIgnore]
        protected string BaseUrl { get; set; }

        [JsonIgnore]
        protected bool IsDebugEnabled { get; set; }

        [JsonIgnore]
        public Dictionary<string, string> QueryString { get; set; }

        /// <summary>
        /// Defaults to JSON; any value other than GET causes the ToJson output to be attached as
        /// the request body.
        /// </summary>
        [JsonIgnore]
        protected Curl.Methods Method { get; set; } = Curl.Methods.JSON;

        [JsonIgnore]
        protected string ContentType { get; set; } = "application/json";
        #endregion

        #region "Constructors"
        public BaseRequest(string baseUrl)
        {
            BaseUrl = baseUrl;
        }
        #endregion

        #region "Methods"
        /// <summary>
        /// Wraps _Execute so that failed results and thrown exceptions are both logged and returned
        /// as an error result; the exception itself never reaches the caller.
        /// </summary>
        public virtual async Task<AsyncResult<T>> ExecuteAsync()
        {
            try
            {
                var result = await _Execute();
                if (!result)
                    Logger("Error: " + result.ErrorMessage);

                return result;
            }
            catch (Exception e)
            {
                Logger($"Error: {e}");
                return new AsyncResult<T>(e.ToString());
            }
        } // ExecuteAsync

        /// <summary>
        /// Serializes the request object itself, so every public property not marked JsonIgnore
        /// becomes part of the body, and null values are left out.
        /// </summary>
        protected virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, GetSerializerSettings());
        } // ToJson()

        protected JsonSerializerSettings GetSerializerSettings()
        {
            return new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            };
        } // GetSerializerSettings()

        protected virtual void AddHeaders(Curl curl)
        {
        } // AddHeaders()
        #endregion

        #region "Results"
        public string Result { get; private set; }
        #endregion

        #region "Helpers"
        /// <summary>
        /// With GetUrlPath "/items" and QueryString {a: "1", b: "x"} this yields
        /// "/items?a=1&amp;b=x"; keys and values are joined as stored, with no escaping, and a null
        /// or empty dictionary adds nothing.
        /// </summary>
        protected string _GetUrlPath()
        {
            StringBuilder urlPath = new StringBuilder(GetUrlPath());
            if (this.QueryString?.Count > 0)
            {
                urlPath.Append("?").Append(string.Join("&", this.QueryString.Select(i => i.Key + "=" + i.Value)));
            }

            return urlPath.ToString();
        } // _GetUrlPath
        #endregion

        #region "Helpers 2"
        private async Task<AsyncResult<T>> _Execute()
        {
            var urlPath = _GetUrlPath();
            if (urlPath.IsEmpty())
            {
                return new AsyncResult<T>("this is not yet implemented - no urlpath");
            }

            var curl = new Curl(BaseUrl + urlPath)
            {
                Method = Method,
                ContentType = ContentType
            };

            // Subclasses add headers here, after the method and content type are set and before
            // the body is attached.
            AddHeaders(curl);

            if (Method != Curl.Methods.GET)
            {
                curl.ContentType = ContentType;
                curl.PostText = this.ToJson();
            }

            if (Method == Curl.Methods.POST && ContentType == "application/json")
            {
                Method = Curl.Methods.JSON;
            }

            if (IsDebugEnabled)
            {
                Logger($"[{GetType().Name}][{curl.Url}] PAYLOAD: " + curl.PostText.OrDefault(String.Empty));
            }
           
            var httpResult = await curl.ExecuteAsync();
            // Stored before the success check, so Result holds whatever body text came back, or
            // null when the result carries no data.
            Result = httpResult.Data?.Text;
            if (IsDebugEnabled)
            {
                Logger($"RESPONSE: Successful={httpResult.IsSuccessful}");
                Logger($"[{GetType().Name}][{curl.Url}] Successful={httpResult.IsSuccessful}, Text={Result}");
            }

            if (!httpResult)
            {
                return new AsyncResult<T>(httpResult.ErrorMessage);
            }
            else if(Method == Curl.Methods.DELETE)
            {
                // A successful DELETE skips parsing and carries a null T, because T is constrained
                // to a class.
                return new AsyncResult<T>(default(T));
            }

            if (!Deserialize(httpResult.Data.Text, out var result, out var deserializeError))
            {
                return new AsyncResult<T>("error deserializing response because " + deserializeError);
            }


            return new AsyncResult<T>(result);
        } // _Execute()

        /// <summary>
        /// Overridable so a subclass can parse responses its own way; the default also runs IsValid
        /// on the parsed object.
        /// </summary>
        protected virtual bool Deserialize(string json, out T result, out string errorMessage)
        {
            return BaseResponse.Deserialize<T>(json, out result, out errorMessage);
        } // Deserialize()

        /// <summary>
        /// Creates the dictionary on first use; adding an existing key overwrites its value, so
        /// each key appears once in the URL.
        /// </summary>
        protected void AddToQueryString(string key, string value)
        {
            if (QueryString == null)
                QueryString = new Dictionary<string, string>();

            QueryString[key] = value;
        } // AddToQueryString()

        protected void AddToQueryString(string key, int value)
        {
            AddToQueryString(key, value.ToString());
        } // AddToQueryString()
        #endregion
    } // BaseRequest
} // Selmelio.Core.APIs
