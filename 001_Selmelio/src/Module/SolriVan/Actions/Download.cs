/*
 * Subclasses supply only the view and label; both constructors forward exactly these two values to
 * the base download action, which holds all the behaviour.
 */
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan.Actions
{
    /// <summary>
    /// Binds the base download action to SolriVanRequest.
    /// </summary>
    public abstract class Download : Selmelio.Sitepages.CMS.Views.ModelViews.Actions.Download<SolriVanRequest>
    {
        #region Constructors

        public Download(PluginView view, string label) : base(view, label)
        {
        }

        public Download(PluginView view, string downloadAction, string label) : base(view, label)
        {
        }


        #endregion Constructors
    }
}
