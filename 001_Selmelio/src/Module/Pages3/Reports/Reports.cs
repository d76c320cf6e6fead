/*
 * Builds two Excel downloads from the website's enabled pages. BrokenLinks scans the data fields
 * of pages and page sections for site-relative links that match neither a page slug nor a file.
 * StaleContent records, for each page, the newest "lastupdated" date across the page and its
 * sections. Each instance creates its workbook and a single worksheet in its constructor.
 * DownloadTo then runs Scan to fill Items, writes one row per item through AddToFile and sends the
 * file to the request. The static Download method uses a fresh instance each time, so the row
 * counter starts at zero for every download.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Excel;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;
using Selmelio.OfficeOpenXml;
using File = Selmelio.Module.Excel.File;

namespace Selmelio.Module.Pages3.Reports
{
   public class BrokenLinks
   {
      public class Item
      {
         public string Spid { get; }

         public int Id { get; }

         public string Field { get; }

         public string Value { get; }

         public Item(string spid, int id, string field, string value)
         {
            Spid = spid;
            Id = id;
            Field = field;
            Value = value;
         }
      }

      /// <summary>
      /// Lazily captures the text after ' href="/' up to the next quote. For example, &lt;a
      /// href="/about/team"&gt; yields "about/team", and FindItemsIn adds the leading "/" back.
      /// </summary>
      private const string HrefPattern = @" href=""/(.+?)""";

      private iWebsite WEBSITE { get; }

      private List<Item> Items { get; }
         = new List<Item>();

      public BrokenLinks(iWebsite website)
      {
         WEBSITE = website;
         File = new File();
         Worksheet = File.WorkSheets.Add("Broken Links");
      }

      public static void Download(iWebsite website, WebsiteRequest req)
      {
         var download = new BrokenLinks(website);
         download.DownloadTo(req);
      }

      private File File { get; }

      private ExcelWorksheet Worksheet { get; }

      public void DownloadTo(WebsiteRequest req)
      {
         Scan();

         foreach (var item in Items)
         {
            AddToFile(item);
         }

         File.SendAs(req, "BrokenLinks.xlsx");
      }

      /// <summary>
      /// Starts at 0 and is incremented before writing, so the first item lands in row 1 with no
      /// header row above it.
      /// </summary>
      private int Row;
      private void AddToFile(Item item)
      {
         Row++;

         // Looks up the datastore and field definition by spid and field key. Column 3 ends up
         // holding that field's Name.
         var datastore = WEBSITE.Datastores.GetOrCreate(item.Spid);
         var field = datastore.Fields().GetOrCreate(item.Field);
         Worksheet.Cells[Row, 1].Value = item.Spid;
         Worksheet.Cells[Row, 2].Value = item.Id;
         Worksheet.Cells[Row, 3].Value = item.Field;
         Worksheet.Cells[Row, 3].Value = field.Name;
         Worksheet.Cells[Row, 4].Value = item.Value;
      }

      private void Scan()
      {
         Items.Clear();

         // Only enabled pages are scanned, in slug order, so report rows follow the slug order of
         // pages.
         foreach (var page in WEBSITE.PagesAPI().Pages.All.Values.Where(p => p.IsEnabled).OrderBy(p => p.Slug))
         {
            FindItemsIn(page);
         }
      }

      private void FindItemsIn(Page page)
      {
         foreach (var field in page.Data.Data.Keys.ToArray())
         {
            // Page fields are reported under spid "pages3" and section fields under
            // "pages-section", and AddToFile uses those same spids to find field names.
            FindItemsIn("pages3", page.Id, field, page.Data.Get(field));
         }

         foreach (var pageSection in page.PageSections.All)
         {
            foreach (var field in pageSection.Data.Data.Keys.ToArray())
            {
               FindItemsIn("pages-section", pageSection.Id, field, pageSection.Data.Get(field));
            }
         }
      }

      /// <summary>
      /// A null item is skipped. Otherwise each field is reported under the item's own datastore
      /// spid.
      /// </summary>
      private void FindItemsIn(DatastoreItem datastoreItem)
      {
         if (datastoreItem == null)
         {
            return;
         }

         foreach (var field in datastoreItem.Data.Data.Keys.ToArray())
         {
            FindItemsIn(datastoreItem.Datastore.Spid, datastoreItem.Id, field, datastoreItem.Data.Get(field));
         }
      }

      /// <summary>
      /// Skips values that are empty, contain no "/" or start with "http" (which also covers
      /// "https"). Fields whose key contains "url" or "slug" are checked as one link. For example,
      /// field "linkurl" with value "/contact" is tested as a whole, while field "body" containing
      /// href="/x" has "/x" extracted and tested.
      /// </summary>
      private void FindItemsIn(string spid, int id, string field, string value)
      {
         if (value.IsEmpty())
         {
            return;
         }

         if (!value.Contains("/"))
         {
            return;
         }

         if (value.StartsWith("http"))
         {
            return;
         }

         // The key test is case-sensitive, so a key like "URL" falls through to href scanning.
         if (field.Contains("url") || field.Contains("slug"))
         {
            if (!Exists(value))
            {
               Items.Add(new Item(spid, id, field, value));
            }

            return;
         }

         var list = value.FindPattern(HrefPattern);
         foreach (var href in list)
         {
            if (!Exists("/" + href))
            {
               Items.Add(new Item(spid, id, field, "/" + href));
            }
         }
      }

      /// <summary>
      /// Tries an exact page-slug match first and only checks the file system when no page matches.
      /// </summary>
      private bool Exists(string url)
      {
         return PageExists(url) ||
            FileExists(url);
      }

      private bool PageExists(string url)
      {
         // Scans all pages, including disabled ones, once for each link checked.
         return WEBSITE.PagesAPI().Pages.All.Values.Any(p => p.Slug == url);
      }

      private bool FileExists(string url)
      {
         return WEBSITE.FILESYSTEM.fileExists(url);
      }
   }

   public class StaleContent
   {
      public class Item
      {
         public string Slug { get; }

         public DateTime Date { get; }

         public Item(string slug, DateTime date)
         {
            Slug = slug;
            Date = date;
         }
      }

      private iWebsite WEBSITE { get; }

      private List<Item> Items { get; }
         = new List<Item>();

      public StaleContent(iWebsite website)
      {
         WEBSITE = website;
         File = new File();
         Worksheet = File.WorkSheets.Add("Stale Content");
      }

      public static void Download(iWebsite website, WebsiteRequest req)
      {
         var download = new StaleContent(website);
         download.DownloadTo(req);
      }

      private File File { get; }

      private ExcelWorksheet Worksheet { get; }

      public void DownloadTo(WebsiteRequest req)
      {
         Scan();
         // Rows are written oldest date first.
         foreach (var item in Items.OrderBy(i => i.Date))
         {
            AddToFile(item);
         }

         File.SendAs(req, "StaleContent.xlsx");
      }

      private int Row;
      private void AddToFile(Item item)
      {
         Row++;
         Worksheet.Cells[Row, 1].Value = item.Slug;

         // A date that IsNever reports is written as the text "Never" instead of a date cell.
         if (item.Date.IsNever())
         {
            Worksheet.Cells[Row, 2].Value = "Never";
            return;
         }
         Worksheet.Cells[Row, 2].Value = item.Date;
      }

      private void Scan()
      {
         Items.Clear();

         foreach (var page in WEBSITE.PagesAPI().Pages.All.Values.Where(p => p.IsEnabled).OrderBy(p => p.Slug))
         {
            var lastUpdated = DateFor(page);

            Items.Add(new Item(page.Slug, lastUpdated));
         }
      }

      /// <summary>
      /// Starts from the page's own date and replaces it with any later section date, skipping
      /// sections whose date IsNever reports. For example, a page date D1 with one section at a
      /// later D2 and one never-updated section gives D2.
      /// </summary>
      private DateTime DateFor(Page page)
      {
         var dateTime = page.Data.Get<DateTime>("lastupdated");
         foreach (var pageSection in page.PageSections.All)
         {
            var dateTime2 = DateFor(pageSection.DatastoreItem);
            if (dateTime2.IsNever())
               continue;
            if (dateTime2.IsAfter(dateTime))
            {
               dateTime = dateTime2;
            }
         }
         return dateTime;
      }

      private DateTime DateFor(DatastoreItem datastoreItem)
      {
         var dateTime = datastoreItem.Data.Get<DateTime>("lastupdated");
         return dateTime;
      }
   }
}
