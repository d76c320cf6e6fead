using LibSassHost;
namespace Selmelio.Sitepages.CMS.Libraries
{
    /// <summary>
    /// Used for compiling Sass(.sass) and Scss(.scss) into CSS
    /// 
    /// </summary>
    public class SassCompiler : SassCompiler2
    {
        /// <summary>
        /// Forwards both arguments unchanged; all compilation behaviour comes from SassCompiler2.
        /// </summary>
        public SassCompiler(iWebsite website, string sassContent) : base(website, sassContent) { }
    }

}
