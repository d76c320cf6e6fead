using Selmelio.Core;
using System.Linq;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The full address of a page in its stored form: lower case, with one leading and one
    /// trailing slash and no empty segments. For example "About/Team" becomes "/about/team/", and
    /// an empty text becomes "/".
    /// </summary>
    public readonly struct Slug
    {
        public Slug(string value)
        {
            Segments = (value ?? string.Empty)
                .Trim()
                .ToLowerInvariant()
                .Split('/')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();
        }

        private Slug(string[] segments)
        {
            Segments = segments;
        }

        private string[] Segments { get; }

        public string Value => Segments == null || Segments.Length == 0 ? "/" : "/" + Segments.Join("/") + "/";

        public bool IsHome => Segments == null || Segments.Length == 0;

        /// <summary>
        /// The last segment, e.g. "team" for "/about/team/"; empty for "/".
        /// </summary>
        public string CleanUrl => IsHome ? string.Empty : Segments[Segments.Length - 1];

        /// <summary>
        /// The slug one level up, e.g. "/about/" for "/about/team/"; "/" stays "/".
        /// </summary>
        public Slug Parent => IsHome ? this : new Slug(Segments.Take(Segments.Length - 1).ToArray());

        public override string ToString() => Value;
    } // Slug
}
