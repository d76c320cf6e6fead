using Newtonsoft.Json;

namespace Selmelio.Database.Collections
{
    /// <summary>
    /// The values to create an item with, or to update it to. Custom data goes into the item's
    /// custom data once the item exists; custom fields are written as columns where the model
    /// itself writes no value for them.
    /// </summary>
    public abstract class OfItemModel<T> where T : OfItem
    {
        [JsonIgnore]
        public Dictionary<string, string> CustomData { get; set; }

        [JsonIgnore]
        public Dictionary<string, string> CustomFields { get; set; }

        /// <summary>
        /// The columns of a new row.
        /// </summary>
        public abstract Dictionary<string, string> ToCreate();

        /// <summary>
        /// The columns whose values differ from the item's.
        /// </summary>
        public abstract Dictionary<string, string> ToUpdate(T item);

        public Dictionary<string, string> ToCreator()
        {
            var values = ToCreate();
            if (CustomFields != null)
            {
                foreach (var field in CustomFields)
                {
                    if (!values.ContainsKey(field.Key)) values[field.Key] = field.Value;
                }
            }
            return values;
        }

        public Dictionary<string, string> ToUpdater(T item)
        {
            var values = ToUpdate(item);
            if (CustomFields != null)
            {
                foreach (var field in CustomFields)
                {
                    if (!values.ContainsKey(field.Key) && item.Data.Get(field.Key) != (field.Value ?? string.Empty)) values[field.Key] = field.Value;
                }
            }
            return values;
        }

        /// <summary>
        /// Called once the item made from this model exists.
        /// </summary>
        public virtual void OnCreate(T item)
        {
        }

        /// <summary>
        /// Called once the item has been updated from this model.
        /// </summary>
        public virtual void OnUpdate(T item)
        {
        }
    } // OfItemModel
} // Selmelio.Database.Collections
