/*
 * Wraps the stored IP-address items of the visitor feature. VisitorIpAddress reads its address
 * from the item name and reads and writes an isscraper flag. Model maps those two fields, and
 * VisitorsIpAddresses loads the items under their Spid and builds a lookup keyed by IP address.
 */
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3
{

	public class VisitorIpAddress : OfItem
	{
		internal const string Spid = "pages3-visitors-ipaddresses";

		internal VisitorIpAddress(DatastoreItem item) : base(item) { }

		public string IpAddress => Name;
		public bool IsScraper
		{
			get => Data.Get<bool>("isscraper");
			// Writes straight to the item's data.
			set => Data.Update("isscraper", value);
		}

		public class Model : OfItemData<VisitorIpAddress>
		{
			[JsonProperty("name")]
			public string IpAddress { get; set; }
			[JsonProperty("isscraper")]
			public bool? IsScraper { get; set; }
		}
	}

	public class VisitorsIpAddresses : OfItems<VisitorIpAddress, VisitorIpAddress.Model>
	{
		internal VisitorsIpAddresses(API api) : base(api.WEBSITE, VisitorIpAddress.Spid)
		{
			this.ByIpAddress = this.Lookups.Create(i => i.IpAddress, null, null);
		}

		public override VisitorIpAddress CreateInstance(Sitepages.CMS.DatastoreItem datastoreItem) => new VisitorIpAddress(datastoreItem);

		public Selmelio.Database.Collections.OfItems<VisitorIpAddress>.OfItemsLookup<string> ByIpAddress { get; }
	}
}
