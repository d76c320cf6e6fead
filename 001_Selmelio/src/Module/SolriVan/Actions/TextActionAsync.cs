using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System.Reflection;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Module.SolriVan.Actions
{
    /// <summary>
    /// Binds the async text action to SolriVanRequest; T must be a class implementing iItem.
    /// </summary>
    public abstract class TextActionAsync<T> : Selmelio.Sitepages.CMS.Views.ModelViews.TextActionAsync<SolriVanRequest, T> where T : class, iItem
    {
        #region Constructors

        public TextActionAsync(PluginView view)
            : base(view)
        {
        }
        #endregion Constructors
    }
}
