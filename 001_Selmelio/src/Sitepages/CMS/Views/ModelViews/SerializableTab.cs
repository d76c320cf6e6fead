/*
 * Abstract tab that describes itself through data, a container, an action list and JavaScript and
 * CSS resource lists, and wires these into the tab in Configure.
 */
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Serializables;
using System;
using System.Linq.Expressions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public abstract class SerializableTab<TRequest> : Tab<TRequest> where TRequest : class, iWebsiteRequest
    {
        public SerializableTab(Instance<TRequest> instance, string name, string label) : base(instance, name, label)
        {
        }

        public abstract Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Serializables.Serializable GetData();

        public abstract string GetContainer();

        public virtual Type[] GetActions() => new Type[0];

        public abstract string[] GetJavascriptResources();

        public abstract string[] GetCssResources();

        public override void Configure()
        {
            // The four methods are passed as delegates, not called here, so when they run is up to
            // AddHtml; GetActions is not passed.
            var plugin = this.AddHtml(GetData, GetContainer, GetJavascriptResources, GetCssResources);
        }
    }
}
