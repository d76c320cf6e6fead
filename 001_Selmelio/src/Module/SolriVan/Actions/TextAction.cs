/*
 * Fixes the base text action's request type to SolriVanRequest; the constructor only hands the
 * view on, so all behaviour comes from the base class.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Actions
{
    /// <summary>
    /// Synchronous counterpart, bound to SolriVanRequest.
    /// </summary>
    public abstract class TextAction<T> : Selmelio.Sitepages.CMS.Views.ModelViews.TextAction<SolriVanRequest, T> where T : class, iItem
    {
        #region Constructors

        public TextAction(PluginView view)
            : base(view)
        {
        }
        #endregion Constructors
    }
}
