/*
 * Groups child tabs under one parent tab. TabsContainer creates a TabsContainerPlugin, which adds
 * itself to the tab's Contents, and hands it the child tabs. The plugin records each child and
 * registers it under the parent in the instance's tab collection. At render time the plugin fills
 * a container template with one button and one content block per child.
 */
using Selmelio.Core;
using Selmelio.Module;
using System.Text;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins
{
    public class TabsContainer<TRequest> : Tab<TRequest> where TRequest : class, iWebsiteRequest
    {
        internal TabsContainer(Instance<TRequest> instance, string name, string label, string icon, IEnumerable<Tab<TRequest>> tabs)
            : base(instance, name, label)
        {
            Icon = icon;
            _Plugin = new TabsContainerPlugin<TRequest>(this);
            _Tabs = tabs.ToList();
        }

        private TabsContainerPlugin<TRequest> _Plugin { get; }

        private List<Tab<TRequest>> _Tabs { get; }

        /// <summary>
        /// Passes the constructor's tabs to the plugin, which registers each one as a child tab.
        /// </summary>
        public override void Configure()
        {
            foreach (var tab in _Tabs)
            {
                _Plugin.Add(tab);
            }
        }

        /// <summary>
        /// Returns only the tabs given to the constructor; tabs added later through Add are held by
        /// the plugin, not here.
        /// </summary>
        public override Tab<TRequest>[] Tabs()
        {
            return _Tabs.ToArray();
        }

        public void Add(Tab<TRequest> tab)
        {
            _Plugin.Add(tab);
        }
    }

    public class TabsContainerPlugin<TRequest> :
        iPlugin<TRequest>
        where TRequest : class, iWebsiteRequest
    {
        public Tab<TRequest> Tab { get; }

        public List<Tab<TRequest>> All { get; } = new List<Tab<TRequest>>();

        #region Constructor

        internal TabsContainerPlugin(Tab<TRequest> tab)
        {
            Tab = tab;
            tab.Contents.Add(this);
        }

        #endregion Constructor

        public void Invalidate()
        {
        }

        /// <summary>
        /// Keeps the child for rendering and links it under the parent tab in Instance.Tabs.
        /// </summary>
        public void Add(Tab<TRequest> tab)
        {
            All.Add(tab);
            Tab.Instance.Tabs.AddChildTab(Tab, tab);
        }

        /// <summary>
        /// Loads the container template from the website resources and fills title and icon from
        /// the parent tab, then subbuttons and subtabs from the children in the order they were
        /// added.
        /// </summary>
        public string ToHtml(TRequest req)
        {
            return Tab.WEBSITE.RESOURCES.Text("/functions/modules/argylefox/templates/app-plugin-container-tabs.html")
                .ReplacePlaceholder("title", Tab.Label)
                .ReplacePlaceholder("icon", Tab.Icon)
                .ReplacePlaceholder("subbuttons", GetButtonsHtml(req))
                .ReplacePlaceholder("subtabs", GetTabsHtml(req));
        }

        private string GetButtonsHtml(TRequest req)
        {
            var sb = new StringBuilder();
            foreach (var t in All)
                sb.Append(t.ToTabHtml());
            return sb.ToString();
        }

        private string GetTabsHtml(TRequest req)
        {
            var sb = new StringBuilder();
            foreach (var tab in All)
                sb.Append(tab.ToContentHtml(req));
            return sb.ToString();
        }
    }
}
