using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Actions
{
    /// <summary>
    /// Binds the base upload action to SolriVanRequest.
    /// </summary>
    public abstract class Upload : Selmelio.Sitepages.CMS.Views.ModelViews.Actions.Upload<SolriVanRequest>
    {
        #region Constructors

        public Upload(PluginView view, string action, string label) : base(view, action, label)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Delegates to the request, so reading the upload and handling the target folder stay in
        /// SolriVanRequest.
        /// </summary>
        public override bool TryGetUpload(SolriVanRequest req, Input.Types method, string key, string targetFolder, out DoUpload upload, out string errorMessage)
        {
            return req.TryGetUpload(method, key, targetFolder, out upload, out errorMessage);
        }
    }
}
