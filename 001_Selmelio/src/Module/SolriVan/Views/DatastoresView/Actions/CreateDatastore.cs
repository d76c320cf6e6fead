/*
 * Creates a datastore from a name typed into the form. The name is trimmed and lower-cased, then
 * rejected when it is empty or when an existing datastore has exactly that name. Otherwise it is
 * passed to GetOrCreate.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.DatastoresView.Actions
{
    public class CreateDatastore : PluginViewAction
    {
        public const string ACTION = "create-datastore";

        public CreateDatastore(PluginView view) : base(view)
        {
            Icon = "plus-square-o";
            ContainsInput = true;
            IsButton = true;
        }

        public override string Name => ACTION;

        public override string Label => "Create Datastore";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // Normalising here turns input such as " Products " into "products" before both the
            // duplicate check and creation.
            var name = req.Request.Q("name").Trim().ToLower();
            if (name.IsEmpty())
            {
                req.SetErrorMessage("No name entered.");
                return false;
            }

            // The comparison is ==, so the normalised name must match a stored Name exactly.
            var datastore = WEBSITE.Datastores.All.Values.FirstOrDefault(d => d.Name == name);
            if (datastore != null)
            {
                req.SetErrorMessage("Datastore already exists.");
                return false;
            }

            WEBSITE.Datastores.GetOrCreate(name);

            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            var input = new Input();
            input.Title = "Add a new Datastore";
            // The field is labelled Spid but posts under "name", which is the key OnRequest reads.
            input.AddField("Spid", InputFieldTypes.Text, "name");

            return input;
        }
    }
}
