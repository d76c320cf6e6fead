/*
 * Provides a search field whose items come from the site API's user collection, plus a helper that
 * builds field models of this type.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
	[FieldType("ArgyleFoxUsers", "Argyle Fox User")]
	public class Users : BaseOfItemsSearchField<User>
	{
		public const string TYPE = "ArgyleFoxUsers";
		ArgyleFox API
		{
			get { return WEBSITE.ArgyleFoxAPI(); }
		}
		public Users(DatastoreItem item, DatastoreField field) : base(item, field) { }		
		public override Selmelio.Database.Collections.OfItems<User> MasterGetter()
		{
			return API.Users;
		}

		public static DatastoreField.Model ToModel(string name, string label = "Argyle Fox User", string? description = null)
		{
			// Type is set to TYPE, the same string the attribute registers, so models built here
			// resolve to this field.
			return new DatastoreField.Model() { Name = name, Label = label, Type = TYPE, Description = description };
		}
	}
}
