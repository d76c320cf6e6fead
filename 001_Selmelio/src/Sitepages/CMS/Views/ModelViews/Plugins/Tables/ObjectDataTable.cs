/*
 * Does the same datatables rendering as DataTable but takes any class T. Its items come either
 * from a plain getter or from an async getter that returns an AsyncResult. At render time the
 * column ordering flags become Options ordering unless ordering was already set, and the
 * serialized options follow the base attributes.
 */
using Selmelio;
using Selmelio.Core;
using Selmelio.Database.Collections;
using Selmelio.Module.Pages3.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{

    public class ObjectDataTable<TRequest, T> : ObjectTable<TRequest, T> where TRequest : class, iWebsiteRequest where T : class
    {
        public DataTableOptions Options { get; set; } = new DataTableOptions();



        public ObjectDataTable(Tab<TRequest> tab, Func<IEnumerable<T>> items, ItemConfiguration<T> itemConfiguration) : base(tab, items, itemConfiguration)
        {
            Type = Table.Types.DataTable;

        }
        public ObjectDataTable(Tab<TRequest> tab, Func<Task<AsyncResult<IEnumerable<T>>>> itemsGetter, ItemConfiguration<T> itemConfiguration) : base(tab, itemsGetter, itemConfiguration)
        {
            Type = Table.Types.DataTable;

        }

        public override string[] JavascriptResourcePaths() => new string[] { @"/functions/modules/pages3/plugins/datatables/datatables.min.js" };
        public override string[] CssResourcePaths() => new string[] { @"/functions/modules/pages3/plugins/datatables/datatables.min.scss" };

        /// <summary>
        /// The index i is each column's position in Columns.All, and a column flagged descending
        /// adds its position with descending order.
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




}
