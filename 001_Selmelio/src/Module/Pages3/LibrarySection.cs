using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// A container of the library: a kind of section, identified by module and section name, that
    /// can be put on pages. Its HTML templates are resources of the module
    /// ("/functions/modules/&lt;module&gt;/sections/&lt;section&gt;/container.html") unless the
    /// item overrides them.
    /// </summary>
    public class LibrarySection : OfItem
    {
        public const string Spid = "container-library";

        public LibrarySection(DatastoreItem item) : base(item)
        {
        }

        public string Module => Data.Get("module");

        public string Section => Data.Get("section");

        /// <summary>
        /// The <see cref="PageSection"/> type that the page sections made from this container are
        /// built as; <see cref="LegacyPageSection"/> when none is stored.
        /// </summary>
        public string TypeName => Data.Get(PageSection.TypeKey).OrDefault(typeof(LegacyPageSection).FullName);

        /// <summary>
        /// The stored display name, else the name, else the section name.
        /// </summary>
        public string DisplayName => Data.Get("displayname").OrDefault(Name.OrDefault(Section));

        public string Icon => Data.Get("icon");

        /// <summary>
        /// The spid of the datastore whose items the container shows.
        /// </summary>
        public string ItemSpid => Data.Get("spid");

        /// <summary>
        /// The container shows the item the page is linked to rather than an item of its own.
        /// </summary>
        public bool UsesPageSpidId => Data.Get<bool>("usespagespidid");

        public bool IsOneToOneLinked => Data.Get<bool>("onetoonelink");

        /// <summary>
        /// The container shows one item of its datastore.
        /// </summary>
        public bool IsLinkedToDatastore => IsOneToOneLinked && !ItemSpid.IsEmpty();

        public bool IsPageable => Data.Get<bool>("pageable");

        public bool IsDisplayedInBuilder => Data.Get<bool>("displayinbuilder");

        public string Selector => Data.Get("selector");

        public string ContainerTemplate => Data.Get("containertemplate").OrDefault(Template("container"));

        public string ItemTemplate => Data.Get("itemtemplate").OrDefault(Template("item"));

        /// <summary>
        /// The text of the container's template of the type, such as "container" or "item";
        /// empty when the module ships none.
        /// </summary>
        public string Template(string type) => WEBSITE.RESOURCES.Text(GetTemplateResourcePath(Module, Section, type));

        /// <summary>
        /// For example module "blog", section "posts" and type "item" give
        /// "/functions/modules/blog/sections/posts/item.html"; without a module the shared path
        /// "/functions/sections/posts/item.html" is used.
        /// </summary>
        public static string GetTemplateResourcePath(string module, string section, string type)
        {
            if (module.IsEmpty())
            {
                return "/functions/sections/" + section + "/" + type + ".html";
            }

            return Config.ModuleFolder(module) + "/sections/" + section + "/" + type + ".html";
        }

        public Model ToModel() => new Model { Module = Module, Section = Section };

        /// <summary>
        /// Names a container by module and section, as datastore page settings store them.
        /// </summary>
        public class Model
        {
            [JsonProperty("Module")]
            public string Module { get; set; }

            [JsonProperty("Section")]
            public string Section { get; set; }
        }
    } // LibrarySection
}
