/*
 * Pairs an integer Id with an API key that may be null.
 */
namespace PlcServer.ObjectModel {
    public class Press
    {
        public int Id { get; set; }
        public string? APIKey { get; set; }
    }
}
