/*
 * Extends the object table for OfItem types with cache invalidation, item-aware columns and drag
 * sorting. The constructor subscribes Invalidate to model changes of T. EnableSorting stores the
 * handler, makes sure the view has a TableSort action, puts that action's column first and sets
 * data-sorting. Sort then finds the moved item and the item it was placed before from the request,
 * calls the handler and invalidates on success.
 */
using Selmelio.Core;
using Selmelio.Database.Collections;
using System;
using System.Collections.Generic;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Actions;
using System.Linq;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables
{
    public class Table<TRequest,T> : ObjectTable<TRequest,T> where TRequest : class, iWebsiteRequest where T : OfItem
	{
		public Table(Tab<TRequest> tab, Func<IEnumerable<T>> items, ItemConfiguration<T> itemConfiguration) : base(tab, items, itemConfiguration)
		{
			Models.Subscribe<T>(Invalidate);
		}

        /// <summary>
        /// The cast holds because ColumnsGetter below builds the columns as iItemColumns.
        /// </summary>
        public iItemColumns<TRequest,T> Columns => (iItemColumns<TRequest,T>)base.Columns;

        public override Columns<TRequest, T> ColumnsGetter() => new iItemColumns<TRequest, T>(this);

        public Func<T, T, bool> SortHandler { get; set; }

        public void EnableSorting(Func<T, T, bool> sortHandler)
        {
            SortHandler = sortHandler;
            // An existing TableSort action on the view is reused; otherwise one is created and
            // registered. Each call inserts one more column at index 0.
            var sortAction = Tab.View.FindAction(typeof(TableSort<TRequest>));
            if (sortAction == null)
            {
                sortAction = new TableSort<TRequest>(Tab.View);
                Tab.View.AddAction(sortAction);
            }
            Columns.Insert(0, sortAction);
            Attributes["data-sorting"] = "true";
        }

        /// <summary>
        /// These wrappers always report success, so Sort's failure message comes only from a custom
        /// handler.
        /// </summary>
        public void EnableSorting(OfItems<T> items) => EnableSorting((item, before) => { items.SortHandler(item, before); return true; });
        public void EnableSorting(iOfItemsCategory< T> items) => EnableSorting((item,before) => { items.SetListOrder(item, before); return true; });

        public override bool Sort(InstanceRequest<TRequest> req)
        {
            if(SortHandler == null)
            {
                req.SetErrorMessage("SortHandler is not set.");
                return false;
            }

            if(req.Request.Id<1)
            {
                req.SetErrorMessage("No id received.");
                return false;
            }

            // Items are fetched once and searched for both the moved item and the item it goes
            // before.
            var items = Items(req.Request);
            var item = items.FirstOrDefault(i => i.Id == req.Request.Id);

            if(item == null)
            {
                req.SetErrorMessage("Item not found. id=" + req.Request.Id);
                return false;
            }

            var before = req.Request.QInt("beforeid");
            // When no item has the beforeid value, the handler receives null as the item to place
            // before.
            T beforeItem = items.FirstOrDefault(i => i.Id == before);

            if (!SortHandler(item, beforeItem))
            {
                req.SetErrorMessage("An error occured while performing the sort operation.");
                return false;
            }

            // Invalidation follows only a successful sort; every failure path returns before it.
            Invalidate();

            return true;
        }

        /// <summary>
        /// Returns the Table type so calls can be chained with Table members.
        /// </summary>
        public Table<TRequest,T> Add(Filter<T> filter)
        {
            base.Add(filter);
            return this;
        }

        public void EnablePreviews(Func<iOfItems<T>> masterGetter,  Func<T, Preview> previewGetter)
        {
            // masterGetter is called here once, and its Get method is passed on as the preview
            // item lookup.
            EnablePreviews(masterGetter().Get, previewGetter);
        }
    }
}
