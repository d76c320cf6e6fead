using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// The control panel of the back office (the slider). It is made of groups of panels
    /// (sections), each panel holding buttons, trees and html blocks. Plugins add their buttons
    /// through the "cms-slider" hook; each user sees what its roles allow.
    /// </summary>
    [HookEmitter(Slider.Hook, typeof(Slider))]
    public class Slider
    {
        public const string Hook = "cms-slider";

        public Slider(ArgyleFox api)
        {
            API = api;
            _Groups = ApplicationExtensions.GetLazy(() => new SliderGroups(this));
        }

        public ArgyleFox API { get; }

        public iWebsite WEBSITE => API.WEBSITE;

        private Lazy<SliderGroups> _Groups { get; }

        /// <summary>
        /// The groups, with the main group the built-in panels belong to.
        /// </summary>
        public SliderGroups Groups => _Groups.Value;

        /// <summary>
        /// The panel of the administrators' tools.
        /// </summary>
        public SliderSection AdminSettings => API.Sliders.Sections.AdminSettings;

        /// <summary>
        /// The panel of the settings every user may reach.
        /// </summary>
        public SliderSection Settings => API.Sliders.Sections.Settings;

        /// <summary>
        /// The panel of the managers of the data.
        /// </summary>
        public SliderSection DataManagement => API.Sliders.Sections.DataManagement;

        /// <summary>
        /// Lets every plugin add its buttons.
        /// </summary>
        public Task TriggerHooks()
        {
            return WEBSITE.HOOKS.Trigger(Hook, this);
        }

        /// <summary>
        /// The control panel as the user may see it: the enabled groups, panels and buttons whose
        /// permissions the user meets.
        /// </summary>
        public Serializable ToSerializable(User user)
        {
            var groups = new List<SliderGroup.Serializable>();

            foreach (var group in API.Sliders.Groups.Ordered.Where(g => g.IsEnabled && user.IsPermittedTo(g.DatastoreItem)))
            {
                var sections = group.Sections.Ordered
                    .Where(s => s.IsEnabled && user.IsPermittedTo(s.DatastoreItem))
                    .Select(s => s.ToSerializable())
                    .ToArray();

                if (sections.Length == 0)
                    continue;

                groups.Add(new SliderGroup.Serializable()
                {
                    Id = group.Id,
                    Name = group.Name,
                    Sections = sections
                });
            }

            return new Serializable() { Groups = groups.ToArray() };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("groups")]
            public SliderGroup.Serializable[] Groups { get; set; }
        }
    }

    /// <summary>
    /// A group of panels of the control panel.
    /// </summary>
    public class SliderGroup : OfItem
    {
        public const string Spid = "system-slider-groups";

        public SliderGroup(DatastoreItem item) : base(item)
        {
            _Sections = ApplicationExtensions.GetLazy(() => new SliderGroupSections(this));
        }

        public ArgyleFox API => WEBSITE.ArgyleFoxAPI();

        /// <summary>
        /// The name code looks the group up by; the Name may be changed by hand.
        /// </summary>
        public string MachineName => Data.Get("machinename");

        public int ListOrder => ListOrders.Get(OfItemsCategoryBase<int, SliderGroup, SliderSection>.DefaultListOrderKey);

        private Lazy<SliderGroupSections> _Sections { get; }
        public SliderGroupSections Sections => _Sections.Value;

        /// <summary>
        /// Removes the panels of the group that repeat another of the same machine name (or name,
        /// for hand-made panels), and the buttons that repeat another of the same label in a panel.
        /// The oldest one is kept.
        /// </summary>
        public void DeDupe()
        {
            var duplicates = Sections.All
                .GroupBy(s => s.MachineName.OrDefault(() => "name:" + s.Name).ToLowerInvariant())
                .SelectMany(g => g.OrderBy(s => s.Id).Skip(1))
                .ToArray();

            foreach (var section in duplicates)
            {
                API.Sliders.Sections.Delete(section, out _);
            }

            foreach (var section in Sections.All.ToArray())
            {
                section.DeDupe();
            }
        }

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("name", "Name"),
                new ToggleField("active", "Status")
            );

            editor.Tabs.Manager.AddFields(Spid, Id,
                new ManagementField("control-panel-group-manager")
            );
        }

        public class Model : OfItemData<SliderGroup>
        {
            [JsonProperty("machinename")] public string MachineName { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("active")] public bool? IsEnabled { get; set; } = true;
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("sections")] public SliderSection.Serializable[] Sections { get; set; }
        }
    }

    /// <summary>
    /// Every group of the control panel.
    /// </summary>
    public class SlidersGroups : OfItems<SliderGroup, SliderGroup.Model>
    {
        public SlidersGroups(ArgyleFox api) : base(api.WEBSITE, SliderGroup.Spid)
        {
            API = api;
            ByMachineName = Lookups.Create(i => i.MachineName.ToLowerInvariant(), k => k.ToLowerInvariant());
        }

        private ArgyleFox API { get; }

        public OfItemsLookup<string> ByMachineName { get; }

        public override SliderGroup CreateInstance(DatastoreItem datastoreItem) => new SliderGroup(datastoreItem);

        /// <summary>
        /// The groups in their set order, then by name.
        /// </summary>
        public SliderGroup[] Ordered => All.Values.OrderBy(g => g.ListOrder).ThenBy(g => g.Name).ToArray();

        /// <summary>
        /// The panels of a deleted group go with it.
        /// </summary>
        public override bool Delete(SliderGroup item, out string errorMessage)
        {
            var sections = item.Sections.All.ToArray();

            if (!base.Delete(item, out errorMessage))
                return false;

            foreach (var section in sections)
                API.Sliders.Sections.Delete(section, out _);

            return true;
        }
    }

    /// <summary>
    /// The panels of one group, in their set order.
    /// </summary>
    public class SliderGroupSections : OfItemChildren<SliderGroup, SliderGroupsSections, SliderSection, SliderSection.Model>
    {
        internal SliderGroupSections(SliderGroup group) : base(group, group.API.Sliders.Sections, i => i.ByGroupId, SliderSection.GroupIdKey)
        {
        }

        public override SliderSection[] OrderedGetter() => All.OrderBy(i => i.ListOrders.Get(ListOrderKey)).ThenBy(i => i.Name).ToArray();
    }

    /// <summary>
    /// A panel of the control panel.
    /// </summary>
    public class SliderSection : OfItem
    {
        public const string Spid = "system-slider-sections";
        internal const string GroupIdKey = "groupid";

        public SliderSection(DatastoreItem item) : base(item)
        {
            _Buttons = ApplicationExtensions.GetLazy(() => new SliderSectionButtons(this));
            _Datastores = ApplicationExtensions.GetLazy(() => new SliderSectionDatastores(this));
            _Htmls = ApplicationExtensions.GetLazy(() => new SliderSectionHtmls(this));
        }

        public ArgyleFox API => WEBSITE.ArgyleFoxAPI();

        public new string Name
        {
            get => Data.Get("name");
            set => DatastoreItem.Update("name", value);
        }

        /// <summary>
        /// The name code looks the panel up by; the Name may be changed by hand.
        /// </summary>
        public string MachineName => Data.Get("machinename");

        public int GroupId => Data.Get<int>(GroupIdKey);

        public SliderGroup Group => API.Sliders.Groups.Get(GroupId, out var group) ? group : null;

        public string GroupName => Group?.Name ?? string.Empty;

        private Lazy<SliderSectionButtons> _Buttons { get; }
        public SliderSectionButtons Buttons => _Buttons.Value;

        private Lazy<SliderSectionDatastores> _Datastores { get; }

        /// <summary>
        /// The trees of the panel: datastores shown as item trees.
        /// </summary>
        public SliderSectionDatastores Datastores => _Datastores.Value;

        private Lazy<SliderSectionHtmls> _Htmls { get; }
        public SliderSectionHtmls Htmls => _Htmls.Value;

        /// <summary>
        /// Removes the buttons that repeat another of the same label; the oldest one is kept.
        /// </summary>
        internal void DeDupe()
        {
            var duplicates = Buttons.All
                .GroupBy(b => b.Name.ToLowerInvariant())
                .SelectMany(g => g.OrderBy(b => b.Id).Skip(1))
                .ToArray();

            if (duplicates.Length > 0)
                API.Sliders.Sections.Buttons.Delete(duplicates, out _);
        }

        public void AddTo(Editor editor)
        {
            editor.Tabs.Properties.AddFields(Spid, Id,
                new TextField("name", "Name"),
                new ToggleField("active", "Status")
            );

            editor.Tabs.Manager.AddFields(Spid, Id,
                new ManagementField("control-panel-manager")
            );
        }

        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Id = Id,
                Name = Name,
                Buttons = Buttons.Ordered.Where(b => b.IsEnabled).Select(b => b.ToSerializable()).ToArray(),
                Trees = Datastores.Ordered.Where(d => d.IsEnabled).Select(d => d.ToSerializable()).ToArray(),
                Htmls = Htmls.Ordered.Where(h => h.IsEnabled).Select(h => h.ToSerializable()).ToArray()
            };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("buttons")] public SliderSectionsButton.Serializable[] Buttons { get; set; }
            [JsonProperty("trees")] public SliderSectionsDatastore.Serializable[] Trees { get; set; }
            [JsonProperty("htmls")] public SliderSectionsHtml.Serializable[] Htmls { get; set; }
        }

        public class Model : OfItemData<SliderSection>
        {
            public Model(SliderGroup group)
            {
                GroupId = group.Id;
            }

            [JsonProperty("groupid")] public int GroupId { get; set; }
            [JsonProperty("machinename")] public string MachineName { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("active")] public bool? IsEnabled { get; set; } = true;
        }
    }

    /// <summary>
    /// Every panel of the control panel, with the built-in ones, and every button, tree and html
    /// block of the panels.
    /// </summary>
    public class SliderGroupsSections : OfItems<SliderSection, SliderSection.Model>
    {
        public const string AdminSettingsMachineName = "admin-settings";
        public const string SettingsMachineName = "settings";
        public const string DataManagementMachineName = "data-management";

        public SliderGroupsSections(ArgyleFox api) : base(api.WEBSITE, SliderSection.Spid)
        {
            API = api;
            ByGroupId = Lookups.CreateGroup(i => i.GroupId);
            ByMachineName = Lookups.Create(i => i.MachineName.ToLowerInvariant(), k => k.ToLowerInvariant());
            _Buttons = ApplicationExtensions.GetLazy(() => new SliderSectionsButtons(API));
            _Datastores = ApplicationExtensions.GetLazy(() => new SliderSectionsDatastores(API));
            _Htmls = ApplicationExtensions.GetLazy(() => new SliderSectionsHtmls(API));
        }

        private ArgyleFox API { get; }

        internal Selmelio.Database.Collections.OfItems<SliderSection>.OfItemsLookupGroup<int> ByGroupId { get; }
        public OfItemsLookup<string> ByMachineName { get; }

        private Lazy<SliderSectionsButtons> _Buttons { get; }
        public SliderSectionsButtons Buttons => _Buttons.Value;

        private Lazy<SliderSectionsDatastores> _Datastores { get; }
        public SliderSectionsDatastores Datastores => _Datastores.Value;

        private Lazy<SliderSectionsHtmls> _Htmls { get; }
        public SliderSectionsHtmls Htmls => _Htmls.Value;

        private readonly object CreateLocker = new object();

        public override SliderSection CreateInstance(DatastoreItem datastoreItem) => new SliderSection(datastoreItem);

        public SliderSection AdminSettings => GetOrCreate(AdminSettingsMachineName, "Admin Settings");

        public SliderSection Settings => GetOrCreate(SettingsMachineName, "Settings");

        public SliderSection DataManagement => GetOrCreate(DataManagementMachineName, "Data Management");

        /// <summary>
        /// The built-in panel of the machine name, made in the main group when missing. A panel of
        /// that name made before panels had machine names is taken over.
        /// </summary>
        public SliderSection GetOrCreate(string machineName, string name)
        {
            if (ByMachineName.TryGetValue(machineName, out var section))
                return section;

            lock (CreateLocker)
            {
                if (ByMachineName.TryGetValue(machineName, out section))
                    return section;

                var group = new Slider(API).Groups.Main;

                section = group.Sections.All.FirstOrDefault(s => s.MachineName.IsEmpty() && s.Name.IsSameAs(name));

                if (section != null)
                {
                    section.DatastoreItem.Update("machinename", machineName);
                    Lookups.OnUpdate(section);
                    return section;
                }

                return group.Sections.Create(new SliderSection.Model(group)
                {
                    MachineName = machineName,
                    Name = name
                });
            }
        }

        /// <summary>
        /// The buttons, trees and html blocks of a deleted panel go with it.
        /// </summary>
        public override bool Delete(SliderSection item, out string errorMessage)
        {
            var buttons = item.Buttons.All.ToArray();
            var trees = item.Datastores.All.ToArray();
            var htmls = item.Htmls.All.ToArray();

            if (!base.Delete(item, out errorMessage))
                return false;

            if (buttons.Length > 0) Buttons.Delete(buttons, out _);
            if (trees.Length > 0) Datastores.Delete(trees, out _);
            if (htmls.Length > 0) Htmls.Delete(htmls, out _);

            return true;
        }
    }

    /// <summary>
    /// A button of a panel. An action button runs a back-office action; an edit button opens the
    /// editor of an item.
    /// </summary>
    public class SliderSectionsButton : OfItem
    {
        public const string Spid = "system-slider-sections-buttons";
        internal const string SectionIdKey = "sectionid";
        public const string ActionType = "action";
        public const string EditType = "edit";

        public SliderSectionsButton(DatastoreItem item) : base(item) { }

        public int SectionId => Data.Get<int>(SectionIdKey);
        public string Action => Data.Get("action");
        public string Icon => Data.Get("icon");
        public string Type => Data.Get("type").OrDefault(ActionType);
        public string ItemSpid => Data.Get("itemspid");
        public int ItemId => Data.Get<int>("itemid");

        /// <summary>
        /// True when what the button opens exists: the handler of its action, or the datastore of
        /// its item.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                if (Type == EditType)
                    return WEBSITE.Datastores.Get(ItemSpid) != null;

                return ArgyleFoxRequest.Hooks.Contains(Action);
            }
        }

        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Id = Id,
                Label = Name,
                Type = Type,
                Action = Action,
                Icon = Icon,
                Spid = ItemSpid,
                ItemId = ItemId
            };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("label")] public string Label { get; set; }
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("action")] public string Action { get; set; }
            [JsonProperty("icon")] public string Icon { get; set; }
            [JsonProperty("spid")] public string Spid { get; set; }
            [JsonProperty("itemid")] public int ItemId { get; set; }
        }

        public class Model : OfItemData<SliderSectionsButton>
        {
            public Model(SliderSection section)
            {
                SectionId = section.Id;
                Type = ActionType;
            }

            [JsonProperty("sectionid")] public int SectionId { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("action")] public string Action { get; set; }
            [JsonProperty("icon")] public string Icon { get; set; }
            [JsonProperty("type")] public string Type { get; set; }
            [JsonProperty("itemspid")] public string ItemSpid { get; set; }
            [JsonProperty("itemid")] public int? ItemId { get; set; }
            [JsonProperty("active")] public bool? IsEnabled { get; set; } = true;
        }
    }

    /// <summary>
    /// Every button of every panel.
    /// </summary>
    public class SliderSectionsButtons : OfItems<SliderSectionsButton, SliderSectionsButton.Model>
    {
        public SliderSectionsButtons(ArgyleFox api) : base(api.WEBSITE, SliderSectionsButton.Spid)
        {
            BySectionId = Lookups.CreateGroup(i => i.SectionId);
        }

        internal Selmelio.Database.Collections.OfItems<SliderSectionsButton>.OfItemsLookupGroup<int> BySectionId { get; }

        public override SliderSectionsButton CreateInstance(DatastoreItem datastoreItem) => new SliderSectionsButton(datastoreItem);
    }

    /// <summary>
    /// The buttons of one panel, in their set order. Code adds its buttons here on every start:
    /// a button is found by its label and kept up to date rather than made again.
    /// </summary>
    public class SliderSectionButtons : OfItemChildren<SliderSection, SliderSectionsButtons, SliderSectionsButton, SliderSectionsButton.Model>
    {
        internal SliderSectionButtons(SliderSection section) : base(section, section.API.Sliders.Sections.Buttons, i => i.BySectionId, SliderSectionsButton.SectionIdKey)
        {
            Section = section;
        }

        private SliderSection Section { get; }

        private readonly object CreateLocker = new object();

        public override SliderSectionsButton[] OrderedGetter() => All.OrderBy(i => i.ListOrders.Get(ListOrderKey)).ThenBy(i => i.Name).ToArray();

        /// <summary>
        /// A button running the back-office action.
        /// </summary>
        public SliderSectionsButton AddAction(string label, string icon, string action)
        {
            return CreateOrUpdate(new SliderSectionsButton.Model(Section)
            {
                Name = label,
                Icon = icon,
                Action = action,
                Type = SliderSectionsButton.ActionType
            });
        }

        /// <summary>
        /// A button opening the editor of the item.
        /// </summary>
        public SliderSectionsButton AddEditButton(string label, string spid, int id, string icon)
        {
            return CreateOrUpdate(new SliderSectionsButton.Model(Section)
            {
                Name = label,
                Icon = icon,
                Action = "edit-get",
                Type = SliderSectionsButton.EditType,
                ItemSpid = spid,
                ItemId = id
            });
        }

        /// <summary>
        /// A button opening a manager view: the editor of the label datastore (the one of the
        /// given spid, or its label) shows the view in an app field of its first tab.
        /// </summary>
        public SliderSectionsButton AddManagementButton(string label, string viewName, string labelSpid, string icon)
        {
            if (!labelSpid.EndsWith("-label"))
                labelSpid += "-label";

            var datastore = Section.WEBSITE.Datastores.GetOrCreate(labelSpid);
            var fieldName = viewName.ToLowerInvariant().Strip("-").Strip(" ");

            datastore.Fields().CreateOrUpdateManagementField(fieldName, viewName);

            var fields = datastore.Data.Get("editfields");
            if (!fields.Split(',').Any(f => f.Trim().IsSameAs(fieldName)))
            {
                datastore.Update("editfields", fields.AddToList(fieldName, ","));
            }

            return AddEditButton(label, labelSpid, -1, icon);
        }

        private SliderSectionsButton CreateOrUpdate(SliderSectionsButton.Model model)
        {
            lock (CreateLocker)
            {
                var button = All.FirstOrDefault(b => b.Name.IsSameAs(model.Name));

                if (button == null)
                    return Create(model);

                model.IsEnabled = null;
                Update(button, model);
                return button;
            }
        }
    }

    /// <summary>
    /// A tree of a panel: the items of a datastore, from a root item.
    /// </summary>
    public class SliderSectionsDatastore : OfItem
    {
        public const string DatastoreName = "system-slider-sections-datastores";
        internal const string SectionIdKey = "sectionid";

        public SliderSectionsDatastore(DatastoreItem item) : base(item) { }

        public int SectionId => Data.Get<int>(SectionIdKey);

        /// <summary>
        /// The spid of the datastore shown.
        /// </summary>
        public string Spid => Data.Get("spid");

        public int RootId => Data.Get<int>("rootid");

        public override string Name => Data.Get("name").OrDefault(Spid);

        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Id = Id,
                Name = Name,
                Spid = Spid,
                RootId = RootId
            };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("spid")] public string Spid { get; set; }
            [JsonProperty("rootid")] public int RootId { get; set; }
        }

        public class Model : OfItemData<SliderSectionsDatastore>
        {
            public Model(SliderSection section)
            {
                SectionId = section.Id;
            }

            [JsonProperty("sectionid")] public int SectionId { get; set; }
            [JsonProperty("spid")] public string Spid { get; set; }
            [JsonProperty("rootid")] public int? RootId { get; set; }
            [JsonProperty("active")] public bool? IsEnabled { get; set; } = true;
        }
    }

    /// <summary>
    /// Every tree of every panel.
    /// </summary>
    public class SliderSectionsDatastores : OfItems<SliderSectionsDatastore, SliderSectionsDatastore.Model>
    {
        public SliderSectionsDatastores(ArgyleFox api) : base(api.WEBSITE, SliderSectionsDatastore.DatastoreName)
        {
            BySectionId = Lookups.CreateGroup(i => i.SectionId);
        }

        internal Selmelio.Database.Collections.OfItems<SliderSectionsDatastore>.OfItemsLookupGroup<int> BySectionId { get; }

        public override SliderSectionsDatastore CreateInstance(DatastoreItem datastoreItem) => new SliderSectionsDatastore(datastoreItem);
    }

    /// <summary>
    /// The trees of one panel, in their set order.
    /// </summary>
    public class SliderSectionDatastores : OfItemChildren<SliderSection, SliderSectionsDatastores, SliderSectionsDatastore, SliderSectionsDatastore.Model>
    {
        internal SliderSectionDatastores(SliderSection section) : base(section, section.API.Sliders.Sections.Datastores, i => i.BySectionId, SliderSectionsDatastore.SectionIdKey)
        {
        }

        public override SliderSectionsDatastore[] OrderedGetter() => All.OrderBy(i => i.ListOrders.Get(ListOrderKey)).ThenBy(i => i.Name).ToArray();
    }

    /// <summary>
    /// A block of html shown in a panel.
    /// </summary>
    public class SliderSectionsHtml : OfItem
    {
        public const string Spid = "system-slider-sections-htmls";
        internal const string SectionIdKey = "sectionid";

        public SliderSectionsHtml(DatastoreItem item) : base(item) { }

        public int SectionId => Data.Get<int>(SectionIdKey);

        public string Html => Data.Get("html");

        public Serializable ToSerializable()
        {
            return new Serializable()
            {
                Id = Id,
                Name = Name,
                Html = Html
            };
        }

        public class Serializable : iSerializable
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("html")] public string Html { get; set; }
        }

        public class Model : OfItemData<SliderSectionsHtml>
        {
            public Model(SliderSection section)
            {
                SectionId = section.Id;
            }

            [JsonProperty("sectionid")] public int SectionId { get; set; }
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("html")] public string Html { get; set; }
            [JsonProperty("active")] public bool? IsEnabled { get; set; } = true;
        }
    }

    /// <summary>
    /// Every html block of every panel.
    /// </summary>
    public class SliderSectionsHtmls : OfItems<SliderSectionsHtml, SliderSectionsHtml.Model>
    {
        public SliderSectionsHtmls(ArgyleFox api) : base(api.WEBSITE, SliderSectionsHtml.Spid)
        {
            BySectionId = Lookups.CreateGroup(i => i.SectionId);
        }

        internal Selmelio.Database.Collections.OfItems<SliderSectionsHtml>.OfItemsLookupGroup<int> BySectionId { get; }

        public override SliderSectionsHtml CreateInstance(DatastoreItem datastoreItem) => new SliderSectionsHtml(datastoreItem);
    }

    /// <summary>
    /// The html blocks of one panel, in their set order.
    /// </summary>
    public class SliderSectionHtmls : OfItemChildren<SliderSection, SliderSectionsHtmls, SliderSectionsHtml, SliderSectionsHtml.Model>
    {
        internal SliderSectionHtmls(SliderSection section) : base(section, section.API.Sliders.Sections.Htmls, i => i.BySectionId, SliderSectionsHtml.SectionIdKey)
        {
        }

        public override SliderSectionsHtml[] OrderedGetter() => All.OrderBy(i => i.ListOrders.Get(ListOrderKey)).ThenBy(i => i.Name).ToArray();
    }
}
