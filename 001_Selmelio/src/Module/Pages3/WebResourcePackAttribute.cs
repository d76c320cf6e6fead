/*
 * Lets a pack type set its display name, description and whether it starts enabled (true by
 * default); WebResourcePack.Model reads it when creating the pack's item.
 */
using System;

namespace Selmelio.Module.Pages3
{
    public class WebResourcePackAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool DefaultEnabled { get; set; } = true;
    }
}
