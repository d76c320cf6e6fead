using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.Actions
{
    /// <summary>
    /// Only fixes the request type to SolriVanRequest; the behaviour is the base's.
    /// </summary>
    public abstract class SetAsDefault<T> : Selmelio.Sitepages.CMS.Views.ModelViews.Actions.SetAsDefault<SolriVanRequest, T> where T : class, iItem
    {
        #region Constructors

        public SetAsDefault(PluginView view)
            : base(view)
        {

        }

        #endregion Constructors

    }
}
