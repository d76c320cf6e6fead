/*
 * Outcome of a user authentication attempt, serialized to JSON under the lowercase names in its
 * attributes. Session is left out of the JSON, but whether it is set still shows through the
 * computed "authorized" flag.
 */
using Newtonsoft.Json;
using Selmelio.Core;

namespace Selmelio.Module.SolriVan
{
    public class UserAuthenticationResult : iSerializable
    {
        public UserAuthenticationResult(string username)
        {
            Username = username;
        }

        /// <summary>
        /// Yields an empty username, since Username has no setter and is set only through the other
        /// constructor.
        /// </summary>
        public UserAuthenticationResult()
            : this(string.Empty)
        {

        }

        [JsonIgnore]
        public UserSession Session { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = "";

        [JsonProperty("status")]
        public string Status { get; set; } = "";

        [JsonProperty("errorcode")]
        public string ErrorCode { get; set; } = "";

        [JsonProperty("url")]
        public string Url { get; set; } = "";

        [JsonProperty("source")]
        public string Source { get; set; } = "";

        /// <summary>
        /// The result of a password validation test
        /// </summary>
        [JsonProperty("validationCode")]
        public string ValidationCode { get; set; } = "";

        [JsonProperty("username")]
        public string Username { get; } = "";

        [JsonProperty("sid")]
        public string Sid { get; set; }

        /// <summary>
        /// True exactly when a session has been attached, whatever Status or Message say.
        /// </summary>
        [JsonProperty("authorized")]
        public bool IsAuthorized => Session != null;

        [JsonProperty("ip")]
        public string IpAddress { get; set; }

        [JsonProperty("ispasswordchangerequired")]
        public bool IsPasswordChangeRequired { get; set; }
    }
}
