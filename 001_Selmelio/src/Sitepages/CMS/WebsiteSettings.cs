namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// The site's settings: the first item of the "admin-system" datastore.
	/// </summary>
	public class WebsiteSettings
	{
		public WebsiteSettings(DatastoreItem datastoreItem)
		{
			DatastoreItem = datastoreItem;
		}

		public DatastoreItem DatastoreItem { get; }
	} // WebsiteSettings
}
