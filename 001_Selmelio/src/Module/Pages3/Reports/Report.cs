/*
 * Supplies two dynamic report sources from the website's pages API, one yielding all pages and one
 * all visitors. Both are marked Singleton, turn off the cron job and the date range in their
 * constructors, report themselves valid unconditionally and add nothing to the editor. GetItems
 * returns the whole collection from the API and always reports success with no error message.
 */
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Responses;
using Selmelio.Module.Reporting.Dynamic;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Pages3.Reports
{
   [Singleton]
   public class Pages : DynamicReport<Page>
   {
      public API API
      {
         get
         {
            return WEBSITE.PagesAPI();
         }
      }

      public Pages(Selmelio.Sitepages.CMS.DatastoreItem datastoreItem) : base(datastoreItem)
      {
         RequiresCronJob = false;
         IsDateRangeEnabled = false;
      }

      public override bool GetItems(DynamicReportData reportData, Action<double, string> logger, out Page[] items, out string errorMessage)
      {
         // Returns every page in the All collection, in that collection's order, without applying
         // any report filter.
         items = API.Pages.All.Values.ToArray();
         errorMessage = null;
         return true;
      }

      public override bool IsValid(out string errorMessage)
      {
         errorMessage = null;
         return true;
      }

      public override void AddTo(Editor editor)
      {
      }
   }

   [Singleton]
   public class Visitors : DynamicReport<Visitor>
   {
      public API API
      {
         get
         {
            return WEBSITE.PagesAPI();
         }
      }

      public Visitors(Selmelio.Sitepages.CMS.DatastoreItem datastoreItem) : base(datastoreItem)
      {
         RequiresCronJob = false;
         IsDateRangeEnabled = false;
      }

      public override bool GetItems(DynamicReportData reportData, Action<double, string> logger, out Visitor[] items, out string errorMessage)
      {
         // Visitors.All() is a method call, unlike Pages.All, and its values are copied into an
         // array.
         items = API.Visitors.All().Values.ToArray();
         errorMessage = null;
         return true;
      }

      public override bool IsValid(out string errorMessage)
      {
         errorMessage = null;
         return true;
      }

      public override void AddTo(Editor editor)
      {
      }
   }
}
