using Selmelio.Core;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Grids
{
    public partial class Grid<TRequest, TX, TY>
    {
        /// <summary>
        /// Makes new lazy holders for the items, columns and rows, so the next read fetches the X
        /// and Y items again from their getters and rebuilds the columns and rows from them.
        /// </summary>
        public void Invalidate()
        {
            _XItems = this.GetLazy(() => XItemsGetter.Invoke().ToList());
            _YItems = this.GetLazy(() => YItemsGetter.Invoke().ToList());
            _Columns = this.GetLazy(ColumnsGetter);
            _Rows = this.GetLazy(RowsGetter);
        }
    }
}
