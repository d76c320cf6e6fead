/*
 * Publishes the page attached to a datastore item, identified by the "spid" query value and the
 * request id. It fails with a message when the item is missing, when Publish reports failure, or
 * when no page exists after a reported success.
 */
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

public class PublishPage<TRequest> : InternalAction<TRequest>
    where TRequest : class, iWebsiteRequest
{
    public const string ACTION = "af-publish-page";
    /// <summary>
    /// Static helper so other code can render this action's level-up button for a given spid and
    /// id.
    /// </summary>
    public static string GetPublishPageButton(View<TRequest> view, string spid, int id)
    {
        return GetActionButton(view, ACTION, spid, id, "level-up", false);
    }
    public PublishPage(View<TRequest> view) : base(view)
    {
        Icon = "level-up";
        IsButton = false;
        RefreshAfter = true;
    }


    public override string Name => ACTION;
    public override string Label => "Publish Page";

    public override Func<InstanceRequest<TRequest>, bool> Invoke => OnRequest;

    private bool OnRequest(InstanceRequest<TRequest> req)
    {
        string spid = req.Request.Q("spid");
        if(!DatastoreItems.Get(WEBSITE, spid, req.Request.Id, out DatastoreItem item))
        {
            req.SetErrorMessage($"Item not found. spid={spid}, id={req.Request.Id}");
            return false;
        }
        // When publishing fails, sb holds the reasons, and they are appended to the error message.
        if(!item.Page().Publish(out System.Text.StringBuilder? sb))
        {
            req.SetErrorMessage("Page Publish Failed becase " + sb);
            return false;
        }
        // Even after a reported success, a null Page afterwards is treated as failure.
        if(item.Page().Page == null)
        {
            req.SetErrorMessage("Page Publish failed for unknown reason.");
            return false;
        }
            
        return true;
    }

}
