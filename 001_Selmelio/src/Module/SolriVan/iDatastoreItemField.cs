/*
 * Contract for one field on a datastore item. It exposes the field's identity and definition, the
 * owning item and datastore, display text, live and draft values, options, combo and linked-item
 * access. Its Update reports failure through an out message.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan;

public interface iDatastoreItemField
{
    iWebsite                        WEBSITE { get; }
    Int32                           Id { get; }
    String                          Name { get; }
    DatastoreField                  Field { get; }
    DatastoreItem                   Item { get; }
    Datastore                       Datastore { get; }
    String                          Label { get; set; }
    String                          HelperText { get; set; }
    String                          Value { get; set; }
    /// <summary>
    /// Value and DraftValue are separate settable strings, and IsInDraftMode is settable as well.
    /// </summary>
    String                          DraftValue { get; set; }
    /// <summary>
    /// Update returns a Boolean and passes error text out through errorMessage.
    /// </summary>
    Boolean                         Update(DatastoreItemUpdateRequest value, out String errorMessage);
    DatastoreItemFieldOptions       Options { get; }
    void                            AddOptions();
    String                          HtmlEditorCss();
    Int32                           Priority { get; set; }
    String                          Type { get; set; }
    String                          Key { get; }
    Boolean                         IsMultiSelect { get; }
    String                          DomType { get; set; }
    DatastoreItemFieldCombo         Combo { get; }
    /// <summary>
    /// IsLinkedItem pairs with LinkedItem, the item this field links to.
    /// </summary>
    Boolean                         IsLinkedItem { get; }
    DatastoreItem                   LinkedItem { get; }
    String                          HtmlAfter { get; set; }
    String                          HtmlBefore { get; set; }
    String                          OptionsValue { get; set; }
    Boolean                         IsInDraftMode { get; set; }
}
