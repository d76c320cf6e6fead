/*
 * Icon picker field that lets editors search the FontAwesome module's icon names, and shows both
 * search hits and the current value as rendered icons. It supplies the inherited search field with
 * three things: the candidate list, a relevance score for each name against the typed term, and
 * result HTML. ToModel builds a field definition of this type for code that declares fields.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.FontAwesome;
using Selmelio.Module.Search;
using Selmelio.Sitepages.CMS;

using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "Icon Picker (FontAwesome)")]
    public class FontAwesome : StringSearchField
    {
        public const string TYPE = "fontawesome";

        public FontAwesome(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            // Narrow column, since the value is shown as a single icon.
            this.ColumnSize = 3;
        }

        public override string[] GetItemsToSearch()
        {
            // Icon names sorted alphabetically are the whole search space.
            var values = Selmelio.Module.FontAwesome.APIExtensions.FontAwesomeAPI(WEBSITE).Icons.Keys.OrderBy(k => k);

            return values.ToArray();
        }

        public override SearchResult ToSearchResult(string item, Relevance relevance)
        {
            return new SearchResult(relevance, item, this.GetIconHtml(item));
        }

        public override string GetCurrentValueName(string value)
        {
            return this.GetIconHtml(value);
        }

        public override Relevance GetRelevance(string item, Term term)
        {
            if (item.IsSameAs(term.Value))
            {
                return Relevance.High;
            }
            else if (item.Contains(term.Value.ToLower()))
            {
                return Relevance.Medium;
            }

            return Relevance.None;
        }

        private string GetIconHtml(string v)
        {
            // E.g. "home" yields <i class="fa fa-home" style="font-size: 40px"></i>.
            return $"<i class=\"fa fa-{v}\" style=\"font-size: 40px\"></i>";
        }

        public static DatastoreField.Model ToModel(string name, string label = "FontAwesome Icon", string description = null) =>
         new DatastoreField.Model
         {
             Name = name,
             Label = label,
             Type = TYPE,
             Description = description
         };
    }
}
