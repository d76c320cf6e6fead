/*
 * Makes a table of OfItem objects that the client-side datatables plugin renders. It marks the
 * table type, names the plugin's script and style files, and appends the DataTableOptions settings
 * as a JSON data-options attribute. When no ordering has been set, the ordering comes from the
 * columns flagged IsOrderBy. The option defaults turn paging off and searching and keys on, and
 * set Dom to "t".
 */
using Selmelio;
using Selmelio.Database.Collections;
using Selmelio.Module.Pages3.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{

    public class DataTable<TRequest, T> : Table<TRequest,T> where TRequest : class, iWebsiteRequest where T : OfItem
    {
        public DataTableOptions Options { get; set; } = new DataTableOptions();

        public DataTable( Tab<TRequest> tab, Func<IEnumerable<T>> items, ItemConfiguration<T> itemConfiguration) : base(tab, items, itemConfiguration)
        {
            Type = Table.Types.DataTable;

        }

        public override string[] JavascriptResourcePaths() => new string[] { @"/functions/modules/pages3/plugins/datatables/datatables.min.js" };
        public override string[] CssResourcePaths() => new string[] { @"/functions/modules/pages3/plugins/datatables/datatables.min.scss" };

        /// <summary>
        /// Runs only while OrderBys is null, so ordering set by the caller is kept. With columns
        /// [Name, Date] and Date flagged descending, this calls AddOrderBy(1, true).
        /// </summary>
        internal override string AttributesToHtml(TRequest req)
        {
            if (Options.OrderBys == null)
            {
                int i = 0;
                foreach (var col in Columns.All.ToArray())
                {
                    if (col.IsOrderBy) Options.AddOrderBy(i, col.IsDescending);
                    i++;
                }
            }

            return base.AttributesToHtml(req) + Options.ToAttribute();
        }
    }

    public class DataTableOptions : Selmelio.Module.Pages3.Content.DataTableOptions
    {
        public DataTableOptions()
        {
            Paging = false;
            Searching = true;
            Dom = "t";
            Keys = true;
        }

        /// <summary>
        /// Double quotes become &amp;quot; so the JSON fits inside a double-quoted attribute:
        /// {"a":1} is written as {&amp;quot;a&amp;quot;:1}.
        /// </summary>
        internal string ToAttribute() => " data-options=\"" + JsonConvert.SerializeObject(this).DoReplace("\"", "&quot;") + "\"";


    }

}
