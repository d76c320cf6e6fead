using Selmelio.Core;
using Newtonsoft.Json;

namespace Selmelio.Module.Do.Responses.UploadFile
{
    /// <summary>
    /// The answer to an API upload: the name the file was received under, which the client sends
    /// back as the value of its upload field to claim the file.
    /// </summary>
    public class Response : iSerializable
    {
        public Response() { }

        public Response(string filename)
        {
            Filename = filename;
        }

        [JsonProperty("filename")]
        public string Filename { get; set; }
    }
}
