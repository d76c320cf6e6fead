/*
 * Extension methods that add columns to a model view table. They cover edit buttons, edit links to
 * one or several linked items, a page edit button paired with a link, and a delete action. Each
 * method builds a column on the table's item configuration, appends it to the columns list and
 * returns it. The link methods render an anchor marked as an edit button that carries the target's
 * spid and id. The single-item AddEditLink also registers a text filter on the table.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS;
using Selmelio.Core;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Module.SolriVan.Actions;
using System.Reflection;

namespace Selmelio.Module.SolriVan
{
    public static class ModelViewTableExtensions
    {
        public static Column<ArgyleFoxRequest, T> AddEditButton<T>(this Columns<ArgyleFoxRequest, T> columns) where T : class
        {
            return AddEditButton<T>(columns, "Edit");
        }
        /// <summary>
        /// Returns both columns in order, link first; both have already been added to the table.
        /// </summary>
        public static List<Column<ArgyleFoxRequest, T>> AddEditPageButtonAndLink<T>(this Columns<ArgyleFoxRequest, T> columns, Func<T, int?> pageIdGetter) where T : class
        {
            var cols = new List<Column<ArgyleFoxRequest, T>>()
            {
                columns.AddLinkToPageButton(pageIdGetter),
                AddEditPageButton(columns, pageIdGetter)
            };
            return cols;
        }
        public static Column<ArgyleFoxRequest, T> AddEditButton<T>(this Columns<ArgyleFoxRequest, T> columns, string label) where T : class
        {
            // Marked as a non-value column and given a fixed template with {SPID} and {ID}
            // placeholders.
            var col = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, "_edit", label, null);
            col.IsValue = false;
            col.NonValueTemplate = "<a class=\"button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\"><i class=\"fa fa-edit\"></i></a>";
            columns.All.Add(col);
            return col;
        }

        public static Column<ArgyleFoxRequest, T> AddEditPageButton<T>(this Columns<ArgyleFoxRequest, T> columns, Func<T, int?> pageIdGetter) where T : class
        {
            // Uses a fixed spid and maps missing page ids to null through PageIdGetterNullable.
            return columns.AddEditButton("Edit Page", "pages3", (i) => PageIdGetterNullable(i, pageIdGetter));
        }
        /// <summary>
        /// Treats null, zero and negative ids as no page, so 0 gives null and 12 gives 12.
        /// </summary>
        private static int? PageIdGetterNullable<T>(T item, Func<T, int?> pageIdGetter) where T : class
        {
            var id = pageIdGetter.Invoke(item);
            if(id == null) { return null; }
            if(id.Value < 1) { return null; }
            return id;
        }

        

        public static Column<ArgyleFoxRequest, T> AddEditButton<T>(this Columns<ArgyleFoxRequest, T> columns, string label, Func<T, string> spidGetter, Func<T, int?> idGetter) where T : class
        {
            // A row with no id or an empty spid renders an empty cell; the spid is fetched only
            // once an id exists.
            var col = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, label, (item) => 
            {
                var id = idGetter.Invoke(item);
                if(id == null) { return string.Empty; }
                var spid = spidGetter.Invoke(item);
                if(spid.IsEmpty()) { return string.Empty; }
                return EditButton<ArgyleFoxRequest>.Get(spid, id);
            });
            columns.All.Add(col);
            return col;
        }

        public static Column<ArgyleFoxRequest, T> AddEditButton<T>(this Columns<ArgyleFoxRequest, T> columns, string label, string spid, Func<T, int?> idGetter) where T : class
        {
            // Unlike the overload above, the id is passed on exactly as returned, including null.
            var col = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, label, (item) => 
            {
                return EditButton<ArgyleFoxRequest>.Get(spid, idGetter.Invoke(item));
            });
            columns.All.Add(col);
            return col;
        }
        public static Column<ArgyleFoxRequest, T> AddEditLink<T>(this Columns<ArgyleFoxRequest, T> columns, string label, Func<T, string>? textGetter = default) where T : class
        {
            // The default text getter is stored before the column is built, so the TextFilter below
            // receives the same getter that rows render with.
            if (textGetter == null)
                textGetter = i => columns.Table.ItemConfiguration.GetId(i);
            Column<ArgyleFoxRequest, T> col = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, label, (item) =>
            {
                // The column label wrapped in <em> is passed as the OrDefault fallback for the
                // link text, so a "Customer" column can show "<em>Customer</em>".
                return WebsiteStringExtensions.ReplacePlaceholders("<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>", new Dictionary<string, string>() {
                    { "id" , columns.Table.ItemConfiguration.GetId(item) },
                    { "spid", columns.Table.ItemConfiguration.GetSpid(item) },
                    { "isdownload", "false" },
                    { "text", textGetter.Invoke(item).OrDefault("<em>" + label + "</em>") },
                });
            });
            columns.All.Add(col);
            columns.Table.Add(new TextFilter<T>(label, textGetter));
            return col;
        }


        public static Column<ArgyleFoxRequest, T> AddEditLink<T, TLinkItem>(this Columns<ArgyleFoxRequest, T> columns, string label, Func<T, TLinkItem?> itemGetter) where T : class where TLinkItem : Database.Collections.OfItem
        {
            // Labels each link with the linked item's Name.
            return AddEditLink(columns, label, itemGetter, (i, p) => p.Name);
        }
        public static Column<ArgyleFoxRequest, T> AddEditLink<T, TLinkItem>(this Columns<ArgyleFoxRequest, T> columns, string label, Func<T, TLinkItem?> itemGetter, Func<T, TLinkItem, string>? labelGetter = null) where T : class where TLinkItem : Database.Collections.OfItem
        {
            var col = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, label, (item) =>
            {
                // A missing linked item gives an empty cell. With no label getter, the captured
                // variable is replaced on the first rendered row by one that returns the column
                // label, so every link shows that label.
                var linkItem = itemGetter.Invoke(item);
                if (linkItem == null) { return string.Empty; }
                if (labelGetter == null)
                    labelGetter = (i, s) => label;
                return WebsiteStringExtensions.ReplacePlaceholders("<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>", new Dictionary<string, string>() {
                    { "id" , linkItem.Id.ToString() },
                    { "spid", linkItem.GetSpid() },
                    { "isdownload", "false" },
                    { "text", labelGetter.Invoke(item, linkItem) },
                });
            });
            columns.All.Add(col);
            return col;
        }


        public static Column<ArgyleFoxRequest, T> AddEditLinks<T, TLinkItem>(this Columns<ArgyleFoxRequest, T> columns, string label, Func<T, TLinkItem[]?> itemsGetter, Func<T, TLinkItem, string> labelGetter) where T : class where TLinkItem : Sitepages.CMS.OfItem
        {
            // Each linked item becomes its own anchor, and the anchors are joined with "<br />",
            // so three items give three lines. A null array gives an empty cell.
            var col = new Column<ArgyleFoxRequest, T>(columns.Table.ItemConfiguration, label, (item) =>
            {
                var linkItems = itemsGetter.Invoke(item);
                if (linkItems == null) { return string.Empty; }
                var labels = new List<string>();
                foreach (var linkItem in linkItems)
                {
                    labels.Add(WebsiteStringExtensions.ReplacePlaceholders("<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>", new Dictionary<string, string>() {
                        { "id" , linkItem.Id.ToString() },
                        { "spid", linkItem.GetSpid() },
                        { "isdownload", "false" },
                        { "text", labelGetter.Invoke(item, linkItem) },
                    }));
                }
                return labels.Join("<br />");
            });
            columns.All.Add(col);
            return col;
        }


        /// <summary>
        /// Adds the Delete action type as a column through AddAction.
        /// </summary>
        public static Column<ArgyleFoxRequest, T> AddDeleteButton<T>(this Columns<ArgyleFoxRequest, T> columns) where T : class
        {
            return columns.AddAction(typeof(Delete));
        }
    }
}
