/*
 * Contract for an item editor: the website, request, datastore and item being edited, its tabs,
 * its display style and a serializable form.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public interface Editor
{
    iWebsite                        WEBSITE { get; }
    ArgyleFoxRequest                WebsiteRequest { get; }
    Datastore                       Datastore { get; }
    DatastoreItem                   Item { get; }
    Int32                           Id { get; }
    String                          Spid { get; set; }
    String                          Icon { get; set; }
    DatastoreItemEditorTabs         Tabs { get; }
    /// <summary>
    /// DisplayStyle picks a tabbed or untabbed layout from EditorDisplayStyles below.
    /// </summary>
    EditorDisplayStyles             DisplayStyle { get; set; }
    DatastoreItemEditor.Serializable ToSerializable();
    void                            DisableAllFields();
}

public enum EditorDisplayStyles
{
    Tabs,
    NoTabs
}
