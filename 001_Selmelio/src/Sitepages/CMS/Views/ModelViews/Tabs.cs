/*
 * Keeps a view's top-level tabs in order, plus a name index that also covers grouped child tabs. A
 * group is a TabsContainer whose Name comes from its lowercased label via ToMD5, which is how
 * GetGroup and AddToGroup find it again. Serialization walks only the top-level list, filtered for
 * each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public class Tabs<TRequest>
        where TRequest : class, iWebsiteRequest
    {
        public enum Layouts
        {
            Standard,
            Select
        }

        public Instance<TRequest> Instance { get; }
        internal Dictionary<String, Tab<TRequest>> AllWithChildren { get; } = new Dictionary<string, Tab<TRequest>>();
        public List<Tab<TRequest>> All { get; } = new List<Tab<TRequest>>();
        public Tabs(Instance<TRequest> instance)
        {
            Instance = instance;
        }

        public Layouts Layout { get; set; }
        public void Add(Tab<TRequest> tab)
        {
            // The first tab added becomes the active one, so its contents are rendered inline.
            if (All.Count == 0)
            {
                tab.IsActive = true;
            }

            All.Add(tab);
            // A repeated Name overwrites the earlier index entry, while All keeps both tabs.
            AllWithChildren[tab.Name] = tab;
        }

        public Plugins.TabsContainer<TRequest> AddGroup(string label, string icon, IEnumerable<Tab<TRequest>> tabs)
        {
            var group = new TabsContainer<TRequest>(Instance,
                label.ToLower().ToMD5(),
                label,
                icon,
                tabs
                );
            this.Add(group);

            foreach (var tab in tabs)
            {
                AddChildTab(group, tab);
            }

            return group;
        }

        public Plugins.TabsContainer<TRequest> AddGroup(string label, IEnumerable<Tab<TRequest>> tabs)
        {

            // The tabs are read into an array once, so the emptiness check and both later passes
            // see the same tabs. An empty group gets the icon "ban"; otherwise it takes the first
            // tab's icon.
            var tabs_ = tabs.ToArray();

            if (tabs_.Length == 0)
            {
                return AddGroup(label, "ban", tabs_);
            }

            return AddGroup(label, tabs_[0].Icon, tabs_);
        }

        public void AddToGroup(string groupLabel, Tab<TRequest> tab)
        {
            // When no group has that label, a new group is created with this tab as its only
            // member.
            if (!GetGroup(groupLabel, out Plugins.TabsContainer<TRequest>? group))
            {
                AddGroup(groupLabel, new Tab<TRequest>[] { tab });
                return;
            }

            group.Add(tab);
        }


        public bool GetGroup(string label, out Plugins.TabsContainer<TRequest>? tabGroup)
        {
            var i = All
                .FirstOrDefault(i => i.Name == label.ToLower().ToMD5());

            if (i == null)
            {
                tabGroup = null;
                return false;
            }

            tabGroup = i as Plugins.TabsContainer<TRequest>;

            // Returns false both when no tab has the hashed name and when the tab found is not a
            // TabsContainer.
            return tabGroup != null;
        }


        internal void AddChildTab(Tab<TRequest> parentTab, Tab<TRequest> childTab)
        {


            // A child named "c" under a group named "g" is stored as "g|c", so Get needs this full
            // key to reach it.
            var key = parentTab.Name + "|" + childTab.Name;

            AllWithChildren[key] = childTab;
        }


        public Tab<TRequest>.Serializable[] ToSerializable(TRequest req)
        {
            return All
                .Where(i => i.IsValidFor(req))
                .ToArray()
                .Select(i => i.ToSerializable(req))
                .ToArray();
        }



        public bool Get(string tabName, out Tab<TRequest>? tab)
        {
            return AllWithChildren.TryGetValue(tabName, out tab);
        }

        public void Invalidate(string tabName)
        {
            if(Get(tabName, out Tab<TRequest>? tab))
            {
                tab.Refresh();
            }
        }
    }
}
