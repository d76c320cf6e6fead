/*
 * Per-request view instance for the PLC server manager that passes its arguments through to
 * PluginViewInstance and sets only the title when configured.
 */
using System.Collections.Concurrent;

using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Newtonsoft.Json;
using Selmelio;
using System.Text.Json;
using System.Collections.Immutable;
using Selmelio.Module.SolriVan;
using PlcServer;

namespace PlcServer.Manager
{
    public class Instance : PluginViewInstance
    {
        private API API => WEBSITE.PlcServerAPI();

        public Instance(View req, string spid,int id, string field) : base(req,spid, id,field)
        {
        }

        public override void Configure()
        {
            Title = "PLC Server Manager";
        }
    }
}
