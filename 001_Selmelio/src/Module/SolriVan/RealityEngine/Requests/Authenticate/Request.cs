/*
 * Carries a sign-in request to the remote account service: the caller's site, the email and the
 * Base64-encoded password. GetResponse sends it under the action name from Response and returns
 * the reply's Result. Deserialize, GetPassword and ToResponse serve the receiving side: they turn
 * JSON back into a request, decode the password and wrap a Result.
 */
using System;
using System.Linq;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan.RealityEngine.Requests.Authenticate
{
    public class Request : iSerializable
    {
        public Request() { }

        public Request(string from, string email, string password)
        {
            this.From = from;
            this.Email = email;
            // Base64 is an encoding, not encryption; GetPassword reverses it.
            this.Password = password.ToBase64();
        }

        public string From { get; set; }

        public string Email { get; set; }

        public string Password
        {
            get; set;
        }
        private bool IsValid(out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Fails with a message when the stored value is empty, cannot be decoded, or decodes to an
        /// empty string.
        /// </summary>
        public bool GetPassword(out string password, out string errorMessage)
        {
            if (this.Password.IsEmpty())
            {
                errorMessage = "no password received";
                password = null;
                return false;
            }

            try
            {
                password = this.Password.FromBase64();
                
                if (password.IsEmpty())
                {
                    errorMessage = "password is empty";
                    return false;
                }
                
                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                password = null;
                errorMessage = e.Message;
                return false;
            }
        }

        public static bool Deserialize(string json, out Request data, out string errorMessage)
        {
            try
            {
                data = JsonConvert.DeserializeObject<Request>(json);
                // IsValid accepts every request. JSON text of null gives a null object, and
                // calling IsValid on it throws, which is reported as a failure.
                return data.IsValid(out errorMessage);
            }
            catch (Exception e)
            {
                data = null;
                errorMessage = e.Message;
                return false;
            }
        }

        public Response ToResponse(Result data)
        {
            return new Response() { Data = data };
        }

        public bool GetResponse(out Result result, out string errorMessage)
        {
            var request = new ArgyleFoxAPIRequest<Response>("https://console.realityhub.example", "YOUR_AUTHENTICATE_API_KEY", Response.Action, this);

            // On failure, result is null; on success, it is the reply's data object.
            if (!request.Send(out Response data, out errorMessage))
            {
                result = null;
                return false;
            }
            result = data.Data;
            return true;
        }
    }
}
