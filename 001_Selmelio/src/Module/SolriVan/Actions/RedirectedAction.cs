/*
 * Both classes fix the base redirected action's request type to SolriVanRequest and forward the
 * view and label unchanged. The generic form also carries an item type T, which must derive from
 * OfItem, while the non-generic form has no item type.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.Actions
{
    /// <summary>
    /// Ties the base redirected action to SolriVanRequest for item type T.
    /// </summary>
    public abstract class RedirectedAction<T> : Selmelio.Sitepages.CMS.Views.ModelViews.Actions.RedirectedAction<SolriVanRequest, T> where T : OfItem
    {
        #region Constructors

        public RedirectedAction(PluginView view, string label) : base(view, label)
        {

        }

        #endregion Constructors
    }

    public abstract class RedirectedAction : Selmelio.Sitepages.CMS.Views.ModelViews.Actions.RedirectedAction<SolriVanRequest>
    {
        #region Constructors

        public RedirectedAction(PluginView view, string label) : base(view, label)
        {

        }

        #endregion Constructors
    }
}
