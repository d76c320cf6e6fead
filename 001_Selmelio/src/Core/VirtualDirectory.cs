namespace Selmelio.Core
{
    /// <summary>
    /// A public path served from a local folder outside the site's root.
    /// </summary>
    public class VirtualDirectory
    {
        public string PublicPath { get; set; }
        public string LocalPath { get; set; }
    } // VirtualDirectory
} // Selmelio.Core
