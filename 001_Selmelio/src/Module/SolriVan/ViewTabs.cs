/*
 * Fixes the request type of the CMS tab base classes to ArgyleFoxRequest, so this module's tabs
 * can derive from them without repeating it.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan
{
    public abstract class SerializableTab : SerializableTab<ArgyleFoxRequest>
    {
        public SerializableTab(Instance<ArgyleFoxRequest> instance, string name, string label) : base(instance, name, label) { }
    }

    public abstract class PluginViewTab : Tab<ArgyleFoxRequest>
    {
        public PluginViewTab(Instance<ArgyleFoxRequest> instance, string name, string label) : base(instance, name, label) { }
    }

    /// <summary>
    /// Both type parameters must derive from OfItem; the generic and non-generic iPluginViewTab
    /// interfaces are also implemented.
    /// </summary>
    public abstract class PluginViewParentTab<TParent, T> : ParentTab<ArgyleFoxRequest, TParent, T>, iPluginViewTab<T>, iPluginViewTab
        where TParent : OfItem
        where T : OfItem
    {
        public PluginViewParentTab(Instance<ArgyleFoxRequest> instance, TParent parent, string name, string label) : base(instance, parent, name, label) { }

        /// <summary>
        /// Exposes the inherited Instance under the name Request.
        /// </summary>
        public Instance<ArgyleFoxRequest> Request => Instance;
    }
}
