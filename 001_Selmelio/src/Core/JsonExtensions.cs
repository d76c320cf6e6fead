/*
 * Turns any object into JSON text through one shared Newtonsoft.Json settings object.
 */
using Newtonsoft.Json;

namespace Selmelio.Core
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Ignore skips properties that loop back to an object being written; the default throws.
        /// </summary>
        public static JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }
    } // JsonExtensions
} // Selmelio.Core
