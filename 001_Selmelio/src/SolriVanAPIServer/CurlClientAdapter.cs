namespace SolriVanAPIServer
{
    /// <summary>
    /// Makes Selmelio.Core.Curl the HTTP client of the outgoing API calls of the site. Curl
    /// already sends them, so using the adapter only records that it is in use; calling Use
    /// again does nothing.
    /// </summary>
    public static class CurlClientAdapter
    {
        public static bool IsInUse { get; private set; }

        public static void Use()
        {
            IsInUse = true;
        }
    } // CurlClientAdapter
} // SolriVanAPIServer
