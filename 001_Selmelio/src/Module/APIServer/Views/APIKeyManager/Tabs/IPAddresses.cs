/*
 * Tab listing the IP addresses stored for the parent key, in the collection's Ordered sequence,
 * with one delete button per row. Its label appends the key's IP address access mode label. New
 * rows come from the CreateIPAddress action on the same view.
 */
using Selmelio.Core;
using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;

namespace Selmelio.Module.APIServer.Views.APIKeyManager.Tabs
{
    public class IPAddresses : PluginViewTab<APIKeyIpAddress>
    {
        public IPAddresses(Instance req, APIKey parent) : base(req, NAME, LABEL)
        {
            Icon = "code-fork";
            Parent = parent;
            Label = $"IP Addresses {parent.IpAddressAccessMode.ToLabel()}";
        }

        APIKey Parent { get; }

        public const string NAME = "IPAddresses";
        public const string LABEL = "IPAddresses";

        public override void Configure()
        {
            var table = AddTable(() => Parent.IpAddresses.Ordered);           

            // The Name field holds the address text entered through the "name" form field.
            table.Columns.Add("IP Address", i => i.Name);

            table.Columns.AddDeleteButton();
        }
    }
}
