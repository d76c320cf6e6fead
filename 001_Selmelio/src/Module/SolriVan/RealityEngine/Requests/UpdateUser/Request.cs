/*
 * Sends a user's profile to the remote account service under the update action; Deserialize and
 * ToResponse serve the receiving side.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Selmelio.Module.SolriVan.RealityEngine.Requests.Authenticate;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan.RealityEngine.Requests.UpdateUser
{
    public class Request : iSerializable
    {
        public Request() { }

        /// <summary>
        /// The data reuses the sign-in User shape, so it serializes with the same JSON names.
        /// </summary>
        public Request(string from, Authenticate.User data)
        {
            this.From = from;
            this.Data = data;
        }

        public Authenticate.User Data { get; set; }

        public string From { get; set; }

        private bool IsValid(out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        public static bool Deserialize(string json, out Request data, out string errorMessage)
        {
            try
            {
                data = JsonConvert.DeserializeObject<Request>(json);
                // Every parsed request is accepted; JSON text of null ends in a caught exception
                // and a return of false.
                return data.IsValid(out errorMessage);
            }
            catch(Exception e)
            {
                data = null;
                errorMessage = e.Message;
                return false;
            }
        }

        public Response ToResponse(bool isSuccessful)
        {
            return new Response(isSuccessful);
        }

        public bool GetResponse(out string errorMessage)
        {
            var request = new ArgyleFoxAPIRequest<Response>("https://console.realityhub.example", "YOUR_UPDATE_USER_API_KEY", Response.Action, this);
            // Only whether the send succeeded is returned; the reply body is not inspected.
            return request.Send(out Response data, out errorMessage);
        }
    }
}
