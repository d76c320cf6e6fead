using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Sitepages.CMS.Views.ModelViews.Actions;

namespace Selmelio.Module.SolriVan.Views.DatastoresView.Actions
{
    /// <summary>An action that downloads the datastores of a plugin assembly as a zip file.</summary>
    public class DownloadAssemblyDatastores : Download<SolriVanRequest>
    {
        /// <summary>The action name.</summary>
        public const string ACTION = "DownloadAssemblyDatastores";
        /// <summary>
        /// Used both as the button label and the input form title.
        /// </summary>
        private const string LABEL = "Export Plugin Datastores...";

        /// <summary>Creates an instance of the action, associated to the specified view.</summary>
        /// <param name="view">The associated view.</param>
        public DownloadAssemblyDatastores(PluginView view) : base(view, LABEL)
        {
            ContainsInput = true;
            IsButton = true;
        }

        /// <summary>Gets an input form to use with this action.</summary>
        /// <param name="req">The model view request.</param>
        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            var input = new Input { Title = LABEL };
            var assembliesInputField = input.AddField("Plugin", InputFieldTypes.Dropdown, "name");
            // Options are sorted by assembly name and use that name as both text and value, which
            // DownloadTo matches back case-insensitively.
            foreach(var assembly in WEBSITE.Plugins.Assemblies.OrderBy(a => a.GetName().Name))
            {
                string name = assembly.GetName().Name;
                assembliesInputField.AddOption(name, name);
            }
            return input;
        }

        /// <summary>Downloads the assembly datastores within the specified request.</summary>
        /// <param name="req">The model view request.</param>
        public override bool DownloadTo(InstanceRequest<SolriVanRequest> req)
        {
            var name = req.Request.Q("name");
            // Only concrete public subclasses of OfItem in the chosen assembly count as datastore
            // types.
            var rootDatastoreType = typeof(OfItem);
            var assembly = WEBSITE.Plugins.Assemblies.FirstOrDefault(a => a.GetName().Name.IsSameAs(name));
            if (assembly == null)
            {
                req.SetErrorMessage($"Assembly not found...name={name}");
                return false;
            }
            var types = assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.IsPublic && t.IsSubclassOf(rootDatastoreType))
                .ToList();
            var spids = new List<string>();
            foreach (Type type in types)
            {
                // A type without a Spid constant, or with an empty one, is skipped.
                string spid = type.GetConstant<string>("Spid");
                if (!spid.IsEmpty())
                    spids.Add(spid + "-label");
            }
            var zip = new Selmelio.Core.ZipMaker(WEBSITE.CONTEXT);
            foreach (string spid in spids)
            {
                var datastore = WEBSITE.Datastores.Get(spid);
                // Keys with no existing datastore are left out silently, so the zip can be empty
                // when none exist.
                if (datastore != null)
                    zip.AddTextFile(datastore.ToJson(), $"/{spid}.json");
            }
            // The zip is named after the plugin, e.g. "MyPlugin-datastores.zip", with one JSON
            // file per datastore at its root.
            zip.ToDownload(req.Request, $"{name}-datastores.zip");

            return true;
        }
    }
}
