
namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables.Actions
{
    public class Preview<TRequest> : InternalAction<TRequest> where TRequest : class, iWebsiteRequest
    {
        public Preview(View<TRequest> view) : base(view)
        {
            IsButton = false;
            RefreshAfter = false;
            Icon = "binoculars";
        }

        public const string ACTION = "table-preview";

        public override string Name => ACTION;
        public override string Label => "Preview";

        public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;


        private bool OnRequest(InstanceRequest<TRequest> req)
        {
            // Set to false first, so every early failure leaves a defined data value.
            req.Request["data"] = false;

            // The view is full of tabs, so we need to pull the tabName from the query string
            // to determine which tab is responsible for requesting to open the popup.
            string tab = req.Q("tab");

            if (!req.Instance.Tabs.Get(tab, out var t))
            {
                req.SetErrorMessage("Tab not found. tabname=" + tab);
                return false;
            }

            // Tables may only exist after configuration, so this must run before reading t.Tables.
            t.EnsureConfigured();

            // Only one table is supported, the second table will be ignored.
            var table = t.Tables.FirstOrDefault();
            if (table == null)
            {
                req.SetErrorMessage("No table found within tab.  tabname=" + tab);
                return false;
            }

            // The id comes from the request and goes to the table's own preview item getter.
            if (!table.GetPreview(req.Id, out var preview, out var errorMessage))
            {
                req.SetErrorMessage(errorMessage);
                return false;
            }

            req.Request["data"] = preview;

            return true;
        }
    }
}
