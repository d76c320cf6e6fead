using Selmelio.Module.Pages3.Content;

namespace Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Serializables
{
    /// <summary>
    /// Contains the object which is serialized to JSON.
    /// </summary>
    public class Serializable : iSerializable
    {
        /// <summary>
        /// Filled by SerializablePlugin with the buttons keyed by action name just before
        /// serialization.
        /// </summary>
        public Dictionary<string, Selmelio.Module.Pages3.Content.Button> Actions { get; internal set; }
    }
}
