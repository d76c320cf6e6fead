/*
 * Renders a trash-icon link for each table row, carrying the SPID given at construction and the
 * row's id in data attributes for the page's script to act on. Invoking the action directly
 * changes nothing and reports failure.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

/*
  
    # DeleteButton Action
     *   
     This IS NOT A REAL ACTION. It doesn't do anything because we wanna show the button on another view.
 
  */
public class DeleteButton<TRequest> : InternalAction<TRequest>
where TRequest : class, iWebsiteRequest
    {

    /// <summary>
    /// The {SPID} and {ID} placeholders are filled by ToHtml after the base rendering has run.
    /// </summary>
    public const string DeleteButtonTemplate = "<a class=\"button\" data-delete-button data-spid=\"{SPID}\" data-id=\"{ID}\"><i class=\"fa fa-trash\"></i></a>";
    public const string ACTION = "delete-button";
    string Spid { get; }
    string IdField { get; }

    public DeleteButton(View<TRequest> view,string spid, string idField) : base(view)
        {
        Icon = "times";
        IsButton = false;
        ButtonTemplate = DeleteButtonTemplate;
        RefreshAfter = false;
        Spid = spid;
        IdField = idField;
    }

        public override string Name => ACTION;

        public override string Label => "Delete";

        public override Func<InstanceRequest<TRequest>, bool> Invoke  => OnRequest;

        private bool OnRequest(InstanceRequest<TRequest> request)
        {
            // Returning false makes any direct invocation count as failed, and no item is touched.
            return false;
        }
    
    public override string ToHtml<T>(string template,iRow<T> row)
    {
        // The base rendering runs first, then spid comes from the constructor value and id from
        // row.Id.
        return base.ToHtml(template, row).ReplacePlaceholder("spid", Spid).ReplacePlaceholder("id",row.Id);
    }
}
