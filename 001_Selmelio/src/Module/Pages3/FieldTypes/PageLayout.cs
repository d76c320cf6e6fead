/*
 * Defines the datastore field type "pages3-page-layout", which is edited with the page layout
 * editor. ToModel builds the model used to declare such a field. ToSerializable hands the field to
 * PageLayoutSerializable, which queries the pages API in its constructor for the container library
 * details and the current page's sections.
 */
using System;

namespace Selmelio.Module.Pages3.FieldTypes
{
    [Selmelio.Module.SolriVan.FieldType(TYPE, "Page Layout Field")]
    public class PageLayout : Selmelio.Module.SolriVan.DatastoreItemField
    {
        public const string TYPE = "pages3-page-layout";
        public PageLayout(Sitepages.CMS.DatastoreItem item, ArgyleFox.DatastoreField field) : base(item, field)
        {
            DomType = "pagelayouteditor";
        }
        public override Sitepages.CMS.Field ToSerializable()
        {
            return new PageLayoutSerializable(this);
        }

        /// <summary>
        /// Type is set to TYPE, the same value the FieldType attribute registers, and the label
        /// defaults to "Page Layout Editor".
        /// </summary>
        public static ArgyleFox.DatastoreField.Model ToModel(string name, string label = "Page Layout Editor" , string description = null)
        {
            return new ArgyleFox.DatastoreField.Model()
            {
                Name = name,
                Label = label,
                Type = TYPE,
                Description = description
            };
        }

        public class PageLayoutSerializable : Serializable
        {
            public PageLayoutSerializable(PageLayout field) : base(field)
            {
                ContainerLibrary = field.WEBSITE.PagesAPI().LibrarySections.ToPageLayoutEditorDetails();
                // The null-conditional leaves PageContainers null, instead of throwing, when the
                // pages API has no page for the item's id.
                PageContainers = field.WEBSITE.PagesAPI().Pages.Get(field.Item.Id)?.PageSections.ToSerializable();
            }
            /// <summary>
            /// What conainers are avalible to use in the editor for the page
            /// </summary>
            [Newtonsoft.Json.JsonProperty("containerLibrary")]
            public Pages3.LibrarySections.PageLayoutEditorDetails ContainerLibrary { get; set; }

            [Newtonsoft.Json.JsonProperty("pageContainers")]
            public Pages3.PageSection.Serializable[] PageContainers { get; set; }
        }
    }
}
