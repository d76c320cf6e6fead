/*
 * Fetches raw bytes instead of parsed JSON: BinaryResponse wraps the downloaded data, and
 * BinaryRequest replaces the base ExecuteAsync with its own copy of the pipeline. That copy asks
 * Curl for a binary response and reads the body through GetBytes. URL building, headers, body and
 * debug logging follow the same steps as the base request, but no Deserialize or IsValid step runs
 * on the result.
 */
using System;
using System.Linq;


using System.Threading.Tasks;

using Newtonsoft.Json;

namespace Selmelio.Core.APIs
{
    public class BinaryResponse : IResult
    {
        #region "Properties"
        /// <summary>
        /// Holds the response body as read from the HTTP result.
        /// </summary>
        public byte[] Data { get; set; }
        #endregion

        #region "Virtual Methods"
        public virtual bool IsValid(out string errorMessage)
        {
            errorMessage = null;
            return true;
        } // IsValid()
        #endregion
    } // BinaryResponse

    public abstract class BinaryRequest : BaseRequest<BinaryResponse>
    {
        public BinaryRequest(string baseUrl) : base(baseUrl)
        {
        }

        /// <summary>
        /// Only the final byte read sits inside a try block; an exception there becomes an error
        /// result carrying the exception message.
        /// </summary>
        public async override Task<AsyncResult<BinaryResponse>> ExecuteAsync()
        {
            var urlPath = _GetUrlPath();
            if (urlPath.IsEmpty())
            {
                return new AsyncResult<BinaryResponse>("this is not yet implemented - no urlpath");
            }

            // Sets IsBinaryResponse on the Curl call, which the base pipeline leaves unset.
            var curl = new Curl(BaseUrl + urlPath)
            {
                Method = Method,
                ContentType = ContentType,
                IsBinaryResponse = true
            };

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

            if (IsDebugEnabled)
            {
                Logger($"RESPONSE: Successful={httpResult.IsSuccessful}");
                Logger($"[{GetType().Name}][{curl.Url}] Successful={httpResult.IsSuccessful}, Text={Result}");
            }

            // Transport failures return here, before any bytes are read.
            if (!httpResult)
            {
                return new AsyncResult<BinaryResponse>(httpResult.ErrorMessage);
            }

            try
            {
                var data = await httpResult.Data.GetBytes();
                return new AsyncResult<BinaryResponse>(new BinaryResponse()
                {
                    Data = data
                });
            }
            catch (Exception e)
            {
                return new AsyncResult<BinaryResponse>("error getting bytes from response: " + e.Message);
            }
        } // ExecuteAsync
    } // BinaryRequest
} // Selmelio.Core.APIs
