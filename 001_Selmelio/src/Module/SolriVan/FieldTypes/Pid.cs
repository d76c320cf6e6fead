/*
 * Page selector field that searches the Pages module's pages. It shows slugs as names and stores
 * the page id as text. Scoring runs in three tiers: an exact slug or id match, then a
 * case-insensitive slug substring, then the term's phrase scoring over the slug. The field's
 * minimum relevance is set to Medium.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "Page Selector")]
    public class Pid : OfItemsSearchField<Page>
    {
        public const string TYPE = "pid";

        public Pid(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.MinimumRelevance = Relevance.Medium;
        }

        public override string GetCurrentValueName(string id)
        {
            // The stored id text is turned into an integer and shown as that page's slug.
            return Selmelio.Module.Pages3.APIExtensions.PagesAPI(WEBSITE).Pages.Slug(id.ToInteger());
        }

        public override string GetName(Page item)
        {
            return item.Slug;
        }

        public override OfItems<Page> MasterGetter()
        {
            return Selmelio.Module.Pages3.APIExtensions.PagesAPI(WEBSITE).Pages;
        }

        public override SearchResult ToSearchResult(Page item, Relevance relevance)
        {
            var ret = new SearchResult(relevance, item.Id, item.Slug, item.IsEnabled);
            // Adds the page's section count to the result, e.g. "# of Containers" = "3".
            ret.Info["# of Containers"] = item.PageSections.Lookup.Count.ToString();
            return ret;
        }

        public override Relevance GetRelevance(Page item, Term term)
        {
            if (item.Id == 1_058_158)
            {
                Logger.Important($"Value={term.Value}");
            }

            // An exact slug match or an exact id match ranks High, so typing a page number finds
            // that page.
            if (item.Slug.IsSameAs(term.Value) || item.Id == term.Value.ToInteger())
            {
                return Relevance.High;
            }
            else if (item.Slug.Contains(term.Value, System.StringComparison.OrdinalIgnoreCase))
            {
                return Relevance.Medium;
            }

            // Otherwise the score comes from the term's own phrase matching over the slug.
            return term.GetRelevance(new Phrases(item.Slug));
        }

        public static DatastoreField.Model ToModel(string name, string label = "Page", string description = null) =>
           new DatastoreField.Model
           {
               Name = name,
               Label = label,
               Type = TYPE,
               Description = description
           };
    }

}
