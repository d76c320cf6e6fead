/*
 * JSON shapes of the sign-in reply: a Response envelope whose data field holds the Result, which
 * in turn carries the user record and the group names.
 */
using System;
using System.Collections.Generic;
using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan.RealityEngine.Requests.Authenticate
{
    public class Response : iSerializable
    {
        /// <summary>
        /// Action name that Request.GetResponse passes with each sign-in call.
        /// </summary>
        public const string Action = "re-user-authenticate";
    
        public Response() { }
    
        public Response(Result data) { this.Data = data; }
    
        [JsonProperty("data")]
        public Result Data { get; set; }
    }
    
    public class Result : iSerializable
    {
        [JsonProperty("result")]
        public bool IsSuccessful
        {
            get;
            set;
        }

        [JsonProperty("user")]
        public User User
        {
            get;
            set;
        }

        [JsonProperty("groups")]
        public List<string> Groups
        {
            get;
            set;
        }

        /// <summary>
        /// Login reads this as the failure reason when result is false.
        /// </summary>
        [JsonProperty("message")]
        public string? ErrorMessage
        {
            get;
            set;
        }

        public Result() { }    
    }

    public class User
    {
        /// <summary>
        /// Only the email and the two name fields have JSON names of their own. The other
        /// properties go by their C# names, and the nullable ones stay null when absent.
        /// </summary>
        [JsonProperty("mail")]
        public string Email
        {
            get;
            set;
        }

        [JsonProperty("givenName")]
        public string FirstName
        {
            get;
            set;
        }

        [JsonProperty("sn")]
        public string LastName
        {
            get;
            set;
        }

        public string? ImageUrl
        {
            get;
            set;
        }

        public string? Phone
        {
            get;
            set;
        }

        public UIThemes? UITheme 
        { 
            get;
            set; 
        }

        public bool? IsLiveViewEnabled
        {   get; 
            set; 
        }
    }
}
