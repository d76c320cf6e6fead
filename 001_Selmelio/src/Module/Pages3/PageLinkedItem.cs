/*
 * Identifies one linked item by a text Spid and a numeric Id, and gives it the composite key and
 * display name that PageLinkedItems and the item configuration use.
 */
namespace Selmelio.Module.Pages3
{
	using Selmelio.Core;
	using Selmelio.Sitepages.CMS;
	using Selmelio.Sitepages.CMS.Views;
	using Selmelio.Sitepages.CMS.Views.ModelViews;


	public class PageLinkedItem
	{
		public PageLinkedItem()
		{

		}

		public PageLinkedItem(string spid, int id)
		{
			Spid = spid;
			Id = id;
		}


		public string Spid { get; set; }
		public int Id { get; set; }

		public string Key() => GetKey(Spid, Id);
		public string Name() => $"{Spid} #{Id}";


		/// <summary>
		/// For example Spid "blog" and Id 5 give key "blog|5" and Name "blog #5".
		/// </summary>
		internal static string GetKey(string spid, int id) => $"{spid}|{id}";
		internal static ItemConfiguration<PageLinkedItem> Configuration =
			new ItemConfiguration<PageLinkedItem>(i => i.Id, i => i.Spid, i=>i.Name());
	}
}
