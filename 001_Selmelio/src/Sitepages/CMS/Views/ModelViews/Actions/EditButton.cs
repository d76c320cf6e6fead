/*
 * Produces edit links for items. The static Get builds the icon link from an SPID and id, and the
 * action renders the same markup per table row. Invoking the action directly does nothing and
 * reports failure.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public class EditButton<TRequest> : InternalAction<TRequest>
where TRequest : class, iWebsiteRequest
    {
    /// <summary>
    /// The text variant also has a {text} placeholder that its caller must fill, since nothing here
    /// replaces it.
    /// </summary>
    public const string TextEditButtonTemplate = "<a class=\"text-button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\">{text}</a>";
    public const string EditButtonTemplate = "<a class=\"button\" data-edit-button data-spid=\"{SPID}\" data-id=\"{ID}\"><i class=\"fa fa-edit\"></i></a>";
    public const string ACTION = "edit-button";

    public static string Get(string spid, int? id)
    {
        // Null or 0 is taken as no item, so no link is rendered: Get(spid, 0) returns an empty
        // string, while Get(spid, 5) yields a link with data-id 5.
        if (id == null || id == 0) return string.Empty;
        return EditButtonTemplate.ReplacePlaceholder("spid",spid).ReplacePlaceholder("id",id.Value.ToString());
    }

    string Spid { get; }
    string IdField { get; }

    public EditButton(View<TRequest> view,string spid, string idField) : base(view)
        {
        Icon = "edit";
        IsButton = false;
        ButtonTemplate = EditButtonTemplate;
        RefreshAfter = false;
        Spid = spid;
        IdField = idField;
    }

        public override string Name => ACTION;

        public override string Label => "Edit";

        public override Func<InstanceRequest<TRequest>, bool> Invoke  => OnRequest;

        private bool OnRequest(InstanceRequest<TRequest> request)
        {
            // False marks a direct call as failed; the edit link itself is the point of this
            // action.
            return false;
        }
    
    /// <summary>
    /// Same substitution as Get, but the id comes from the row, and a zero id is not filtered out
    /// here.
    /// </summary>
    public override string ToHtml<T>(string template, iRow<T> row)
    {
        return base.ToHtml(template, row).ReplacePlaceholder("spid", Spid).ReplacePlaceholder("id",row.Id);
    }
}
