using Newtonsoft.Json;

namespace Selmelio.Core
{
    public static class JsonExtensions
    {
        public static JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
    } // JsonExtensions
} // Selmelio.Core
