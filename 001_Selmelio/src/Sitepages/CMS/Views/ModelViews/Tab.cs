/*
 * Base class for one tab of a model view. It owns an ordered list of content plugins (tables, HTML
 * blocks and calendars) and a lazily built button bar. It renders itself as a selector option, a
 * tab header or a content panel. Subclasses add plugins in Configure, which runs once under a lock
 * on the first render. Adding a table or calendar also switches on the matching actions of the
 * owning View, and refresh and item removal fan out over the registered plugins.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmelio.Module.Pages3.Content;

using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Calendars;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Html;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Serializables;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

using HtmlAgilityPack;
using Selmelio.Core;
using System.Linq.Expressions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public abstract class Tab<TRequest> 
        where TRequest : class, iWebsiteRequest
    {
        /// <summary>
        /// Set only after Configure, AddForTypePlugins and OnConfigured have all finished. If one
        /// of them throws, the next render runs the whole sequence again.
        /// </summary>
        private bool IsConfigured = false;




        const string SelectorTemplate = @"<option value=""{NAME}"">{LABEL}</option>";
        const string TabTemplate = @"<li><a class=""button {CLASS}"" data-tab=""{NAME}""><i class=""fa fa-{ICON}""></i><span>{LABEL}</span></a></li>";
        const string ContentTemplate = @"<div class=""app-tab {CLASS}"" data-tab=""{NAME}"" data-label=""{LABEL}"" data-is-filtering-enabled=""{IsFilteringEnabled}"">{CONTENTS}</div>";
        public Instance<TRequest> Instance { get; }

        public View<TRequest> View => Instance.View;

        public iWebsite WEBSITE => Instance.WEBSITE;

        public string Name { get; }
        public string Label { get; set; } = "";
        public string Title { get; set; } = "";
        public string Icon { get; set; } = "th-list";
        public List<iTable<TRequest>> Tables { get; } = new List<iTable<TRequest>>();
        public List<iHtml<TRequest>> Htmls { get; } = new List<iHtml<TRequest>>();
        public List<iCalendar<TRequest>> Calendars { get; } = new List<iCalendar<TRequest>>();
        /// <summary>
        /// Holds every plugin in the order it was added and drives both rendering and invalidation.
        /// Tables, Htmls and Calendars are typed lists of the same plugins.
        /// </summary>
        public List<iPlugin<TRequest>> Contents { get; } = new List<iPlugin<TRequest>>();


        public Tab(Instance<TRequest> instance, string label)
        {
            Instance = instance;
            // With this constructor, every instance of the same subclass gets the same Name,
            // derived from the type's full name via ToMD5. Tabs indexes tabs by Name, so two such
            // instances would share a key.
            Name = GetType().FullName.ToMD5();
            Label = label;
            Title = Label;

            // The factory only captures this, so the button bar is built on first access, after
            // the subclass constructor has run.
            _Buttons = ApplicationExtensions.GetLazy<TabButtons<TRequest>>(() =>
            {
                return new TabButtons<TRequest>(this);
            });
        }

        public Tab(Instance<TRequest> instance, string name, string label)
        {
            Instance = instance;
            Name = name;
            Label = label;
            Title = Label;

            _Buttons = ApplicationExtensions.GetLazy<TabButtons<TRequest>>(() =>
            {
                return new TabButtons<TRequest>(this);
            });
        }

        public bool IsActive { get; set; } = false;
        public bool IsDownloadEnabled { get; } = false;

        public bool IsFilteringEnabled { get; set; } = false;
        public virtual Tab<TRequest>[] Tabs()
        {
            return new Tab<TRequest>[0];
        }
        readonly object ConfigureLocker = new object();

        private Lazy<TabButtons<TRequest>> _Buttons { get; }

        public TabButtons<TRequest> Buttons => _Buttons.Value;

        void _Configure()
        {
            if (IsConfigured)
            {
                return;
            }

            // Double-checked locking. The unlocked test skips the lock once the tab is configured,
            // and the second test stops a thread that waited on the lock from configuring again.
            lock (ConfigureLocker)
            {
                if (IsConfigured)
                {
                    return;
                }

                Configure();
                AddForTypePlugins();
                OnConfigured();
                IsConfigured = true;
            }
        }


        /// <summary>
        /// Runs after Configure and before OnConfigured; it does nothing by default.
        /// </summary>
        internal virtual void AddForTypePlugins()
        {
        }



        public virtual void Configure()
        {

        }

        protected virtual void OnConfigured()
        {

        }


        public virtual Type GetItemType()
        {
            return typeof(object);
        }


        public string ToSelectorHtml()
        {
            var html = SelectorTemplate
                .ReplacePlaceholder("name", Name)
                .ReplacePlaceholder("label", Label)
                ;
            return html;
        }

        public string ToTabHtml()
        {
            var html = TabTemplate
                .ReplacePlaceholder("name", Name)
                .ReplacePlaceholder("icon", Icon)
                .ReplacePlaceholder("label", Label)
                .ReplacePlaceholder("class", Class())
                ;
            return html;
        }



        /// <summary>
        /// Tabs.ToSerializable leaves out any tab for which this returns false; by default every
        /// tab qualifies.
        /// </summary>
        public virtual bool IsValidFor(TRequest req)
        {
            return true;
        }


        public Serializable ToSerializable(TRequest req)
        {
            return new Serializable() 
            { 
                Name = Name, Label = Label, Icon = Icon, Content = ToContentHtml(req), IsActive = IsActive 
            };
        }

        public string ToContentHtml(TRequest req)
        {
            // The inner HTML is built, and the tab configured, before the IsActive check. So
            // inactive tabs are configured too, even though their contents are then left out.
            var html_inner = ContentsHtml(req);

            var html = ContentTemplate
                .ReplacePlaceholder("name", Name)
                .ReplacePlaceholder("label", Label.Strip("\""))
                .ReplacePlaceholder("class", Class())
                .ReplacePlaceholder("IsFilteringEnabled", IsFilteringEnabled.ToString().ToLower())
                ;
            // Only the active tab ships its contents inline; the others render an empty panel that
            // still has their name and label.
            if (IsActive)
            {
                html = html.ReplacePlaceholder("contents", html_inner);
            }
            else
            {
                html = html.ReplacePlaceholder("contents", "");
            }
            return html;
        }



        string ContentsHtml(TRequest req)
        {
            // Configuring first makes sure the plugins added in Configure are in Contents before
            // it is read.
            EnsureConfigured();

            var sb = new StringBuilder();

            sb.Append(Buttons.ToHtml());

            // Looping over a copy keeps the loop valid if a plugin's ToHtml adds to Contents.
            var plugins = Contents.ToArray();

            foreach (var plugin in plugins)
            {
                sb.Append(plugin.ToHtml(req));
            }

            return sb.ToString();
        }




        /// <summary>
        /// "active loaded" marks the active tab in both its header and its content panel; other
        /// tabs get no class.
        /// </summary>
        string Class()
        {
            if (IsActive)
            {
                return "active loaded";
            }

            return "";
        }

        /// <summary>
        /// Unlike ToContentHtml, this writes the inner HTML whatever IsActive is, without the panel
        /// wrapper, under the request key "data".
        /// </summary>
        public void To(TRequest req)
        {
            req["data"] = ContentsHtml(req);
        }

        public void EnsureConfigured()
        {
            _Configure();
        }


        #region "Tables"

        /// <summary>
        /// The table goes into both Tables and Contents, and the view's table actions are switched
        /// on. EnableTables returns early after its first call, so adding many tables is harmless.
        /// </summary>
        public void AddTable(iTable<TRequest> table)
        {
            Tables.Add(table);
            Contents.Add(table);

            View.EnableTables();
        }
        #endregion

        #region "Html"

        public void AddHtml(iHtml<TRequest> plugin)
        {
            Htmls.Add(plugin);
            Contents.Add(plugin);
        }

        #endregion

        #region "Calendars"

        public void AddCalendar(iCalendar<TRequest> calendar)
        {
            Calendars.Add(calendar);
            Contents.Add(calendar);

            Instance.View.EnableCalendar();
        }

        #endregion


        #region "Api"
        public Action<TRequest> FindAction(Type type)
        {
            return Instance.View.FindAction(type);
        }

        

        /// <summary>
        /// By default a hard refresh is just a refresh, and that invalidates every content plugin.
        /// </summary>
        public virtual void HardRefresh()
        {
            Refresh();
        }

        public virtual void Refresh()
        {
            Invalidate();
        }

        public void Invalidate()
        {
            foreach (var plugin in Contents)
            {
                plugin.Invalidate();
            }
        }

        public virtual void Delete(string spid, int id)
        {
            foreach(var table in Tables)
            {
                
            }
        }


        /// <summary>
        /// The id is passed to Remove on every table of this tab.
        /// </summary>
        public void RemoveItem(int id)
        {
            foreach(var table in Tables)
            {
                table.Remove(id);
            }
        }
        #endregion

        #region "Plugins"

        public ObjectHtml<TRequest> AddHtml()
        {
            var plugin = new ObjectHtml<TRequest>(this);
            plugin.AddTo(this);
            return plugin;
        }
        public SerializablePlugin<TRequest> AddHtml(Func<Plugins.Serializables.Serializable> data, Func<string> htmlContainer, Func<string[]> javascriptResources, Func<string[]> cssResources)
        {
            // Registered through AddHtml(iHtml), so it joins Htmls and Contents and renders in
            // order with the other plugins.
            var plugin = new SerializablePlugin<TRequest>(this, data, htmlContainer, javascriptResources, cssResources);
            AddHtml(plugin);
            return plugin;
        }
        #endregion

        /// <summary>
        /// Plain snapshot of a tab for serialization. Content is the panel HTML, which is empty for
        /// inactive tabs.
        /// </summary>
        public class Serializable: iSerializable
        {
            public string Name { get; set; }
            public string Label { get; set; }
            public string Icon { get; set; }
            public string Content { get; set; }
            public bool IsActive { get; set; } = false;
        }
    }
}
