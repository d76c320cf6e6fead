/*
 * Abstract row action that marks an item as the default. Subclasses supply the lookup by id, the
 * test for "is default" and the update itself. This class resolves the id, reports a missing item,
 * and renders a check mark in place of the action for an item that is already the default.
 */
using Selmelio.Module.Do;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public abstract class SetAsDefault<TRequest,T> : InternalAction<TRequest,T> 
    where TRequest : class, iWebsiteRequest
    where T : class, iItem

{

    /// <summary>
    /// Returns false when no item matches the id; the item is not used in that case.
    /// </summary>
    public abstract bool GetItem(int id, out T? item);
    public abstract bool IsDefault(T item);
    public abstract void SetItemAsDefault(T item);

    public SetAsDefault(View<TRequest> view) : base(view)
    {
        Icon = "level-up";
        ContainsInput = false;
        IsButton = false;
        RefreshAfter = true;
    }


    public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;

    private bool OnRequest(InstanceRequest<TRequest> req)
    {
        if(!GetItem(req.GetIdFor(this), out T item))
        {
            req.SetErrorMessage("item not found.");
            return false;
        }
        SetItemAsDefault(item);
        return true;
    }

    /// <summary>
    /// The default item shows a check icon; every other item gets the base action rendering.
    /// </summary>
    public override string ToHtml(string column, T item)
    {
        if (IsDefault(item))
        {
            return "<i class=\"fa fa-check\"></i>";
        }
        else
        {
            return base.ToHtml(column, item);
        }
    }

}
