/*
 * Holds a process-wide flag that ConfigureSslValidationCallback sets to true; the method does
 * nothing else.
 */
#nullable enable



namespace Selmelio.Core
{
    public static class CurlExtensions
    {
        public static bool IsSslValidationCallbackConfigured
        {
            get;
            set;
        }

        public static void ConfigureSslValidationCallback()
        {
            IsSslValidationCallbackConfigured = true;
        }
    } // CurlExtensions
} // namespace Selmelio.Core
