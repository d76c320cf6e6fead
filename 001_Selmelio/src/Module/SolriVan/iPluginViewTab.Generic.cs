/*
 * Typed tab contract that adds a table of items fetched by a getter function, with an optional,
 * nullable column map.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Collections.Generic;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.SolriVan;

public interface iPluginViewTab<T> : iPluginViewTab
    where T : Selmelio.Sitepages.CMS.OfItem
{
    Table<ArgyleFoxRequest,T> AddTable(Func<IEnumerable<T>> itemsGetter, Dictionary<String, String>? columns);
}
