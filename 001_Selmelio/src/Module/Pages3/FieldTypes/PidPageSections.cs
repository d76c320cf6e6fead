/*
 * Fills a select2 list with the sections, in their stored order, of the page whose id the item
 * stores as "pid".
 */
namespace Selmelio.Module.Pages3.FieldTypes
{
    [Selmelio.Module.SolriVan.FieldType(TYPE, "Linked Page - Page Section")]
	public class PidPageSections : Selmelio.Module.SolriVan.DatastoreItemField
	{
		public PidPageSections(Sitepages.CMS.DatastoreItem item, ArgyleFox.DatastoreField field) : base(item, field)
		{
			DomType = "select2";
		}

		public override void AddOptions()
		{
			var pid = Item.Data.Get<int>("pid");
			// A pid below 1 gives a single placeholder option with value "0" and stops here; a
			// page id that is not found gives no options at all.
			if (pid < 1)
			{
				Options.Add("0", "Please select a page to link to before selecting a page container.");
				return;
			}

			if (WEBSITE.PagesAPI().Pages.Get(pid,out var page))
            {
				foreach (var container in page.PageSections.Ordered)
					Options.Add(container.Id.ToString(), container.Name);
			}
		}

		public const string TYPE = "pid-page-sections";
	}
}
