/*
 * Reply to a profile update: the action name used when sending it, and a success flag serialized
 * under its C# name.
 */
using System;
using Selmelio.Core;
using Newtonsoft.Json;
using static System.Net.Mime.MediaTypeNames;

namespace Selmelio.Module.SolriVan.RealityEngine.Requests.UpdateUser
{
    public class Response : iSerializable
    {
        public const string Action = "re-user-update";

        public Response() { }
        public Response(bool isSuccessful)
        {
            this.IsSuccessful = isSuccessful;
        }

        public bool IsSuccessful { get; set; }
    }
}
