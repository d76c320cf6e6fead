/*
 * Holds every stored API key for the website, indexed by sid so that a request token resolves to
 * its key in one lookup, and lazily builds the shared collection of key IP addresses.
 */
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Database.Collections;

using System;
using System.Linq.Expressions;

namespace Selmelio.Module.APIServer
{
	public class APIKeys : OfItems<APIKey, APIKey.Model>
	{

		public APIKeys(API api) : base(api.WEBSITE, APIKey.Spid)
		{
			_IpAddresses = this.GetLazy(() => new APIKeysIpAddresses(api));

			BySid = Lookups.Create(i => i.Sid);
		}

		public OfItemsLookup<string> BySid { get; }

		private Lazy<APIKeysIpAddresses> _IpAddresses { get; }
		public APIKeysIpAddresses IpAddresses => _IpAddresses.Value;

		/// <summary>
		/// Wraps each raw datastore item as an APIKey when the base collection materializes items.
		/// </summary>
		public override APIKey CreateInstance(DatastoreItem datastoreItem) => new APIKey(datastoreItem);

		[SolriVan.FieldType(TYPE, "API Key")]
		public class SolriVanField : SolriVan.FieldTypes.OfItemsSearchField<APIKey>
		{
			public const string TYPE = "apiserverAPIKeys";

			private API API => WEBSITE.APIServerAPI();

			public SolriVanField(DatastoreItem item, DatastoreField field) : base(item, field)
			{ }

			public override Sitepages.CMS.OfItems<APIKey> MasterGetter() => API.APIKeys;

			/// <summary>
			/// Builds a datastore field definition whose Type is TYPE, the same name the FieldType
			/// attribute registers for SolriVanField.
			/// </summary>
			public static DatastoreField.Model ToModel(string name, string label = "API Key",
				string description = null)
			{
				return new DatastoreField.Model
				{
					Name = name,
					Label = label,
					Type = TYPE,
					Description = description
				};
			}



		}
	}


}
