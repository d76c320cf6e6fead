/*
 * Implements a confirm-then-delete action for plugin view rows. Input builds a dialog whose
 * confirmation is bound to the "sure" field, and Invoke routes the resulting request to OnRequest.
 * OnRequest removes the datastore item named by the posted spid and the request's id through the
 * session user, then records a deleted response for that spid and id. The generic Delete<T> only
 * passes the view through to the non-generic class.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System;

namespace Selmelio.Module.SolriVan.Actions
{
    public abstract class Delete<T> : Delete where T : class
    {
        public Delete(PluginView view) : base(view)
        {
        }
    }

    public class Delete : PluginViewAction
    {
        public const string ACTION = "delete-button";
        public Delete(PluginView view) : base(view)
        {
            this.Icon = "trash";
            this.IsButton = false;
            this.RefreshAfter = false;
            this.ContainsInput = true;
        }

        public override string Name { get { return ACTION; } }

        public override string Label { get { return "Delete"; } }

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke { get { return this.OnRequest; } }

        private bool OnRequest(InstanceRequest<SolriVanRequest> request)
        {
            // Without a true "sure" value nothing is deleted and no error message is set, so an
            // unconfirmed request simply returns false.
            if (!request.Request.QInt("sure").ToBool())
            {
                return false;
            }
            string spid = request.Request.Q("spid");
            int id = request.GetIdFor(this);
            if (spid.IsEmpty())
            {
                request.SetErrorMessage("No spid received.");
                return false;
            }
            // Ids below 1, including a missing id, are rejected before the datastore is touched.
            if (id < 1)
            {
                request.SetErrorMessage("No id received");
                return false;
            }
            // The user's delete call supplies its own error text, which is handed straight to the
            // request on failure.
            if (!request.Request.Session.User.DeleteDatastoreItem(spid, id, out string errorMessage))
            {
                request.SetErrorMessage(errorMessage);
                return false;
            }
            request.AddDeletedResponse(spid, id);
            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            Input input = new Input
            {
                Title = "Are you sure?",
            };
            input.AddConfirmation("Are you sure you want to delete this?", "sure");
            return input;
        }

        public override string ToHtml<T>(string template, iRow<T> row)
        {
            return base.ToHtml(template, row);
        }
    }
}
