/*
 * Holds an Id and an API key as two plain settable strings, with no logic.
 */
namespace PlcServer.ObjectModel
{
    public class CreateClientResponse
    {
        public string Id { get; set; }
        public string APIKey { get; set; }
    }
}
