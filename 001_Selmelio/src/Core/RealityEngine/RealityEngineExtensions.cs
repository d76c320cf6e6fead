namespace Selmelio.Core.RealityEngine
{
    /// <summary>
    /// Tells the email addresses whose accounts the outside account service keeps: those of its
    /// domains.
    /// </summary>
    public static class RealityEngineExtensions
    {
        /// <summary>
        /// The domains of the accounts of the service.
        /// </summary>
        public static List<string> EmailDomains { get; } = new List<string>() { "realityhub.example" };

        /// <summary>
        /// True when the address is of one of the service's domains, or of a subdomain of one.
        /// </summary>
        public static bool IsRealityEngineEmail(this string email)
        {
            if (email.IsEmpty())
            {
                return false;
            }

            var at = email.LastIndexOf('@');
            if (at < 1 || at == email.Length - 1)
            {
                return false;
            }

            var domain = email.Substring(at + 1).Trim().ToLowerInvariant();
            return EmailDomains.Any(d => domain == d.ToLowerInvariant() || domain.EndsWith("." + d.ToLowerInvariant()));
        }
    } // RealityEngineExtensions
} // Selmelio.Core.RealityEngine
