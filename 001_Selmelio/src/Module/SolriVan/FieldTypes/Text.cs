/*
 * Registers a "text" field type that keeps the base datastore field behaviour unchanged.
 */
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
	[FieldType("text", "Text Input Field")]
	public class Text : DatastoreItemField
	{
		public Text(DatastoreItem item, DatastoreField field) : base(item, field) { }			
	}
}
