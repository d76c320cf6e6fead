/*
 * Multi-line text fields in two sizes. Height comes from the field definition's "height" setting,
 * falling back through OrDefault to DefaultHeight: 200 for TextArea and 80 for TextAreaSmall. It
 * reaches the client through a serializable subclass that adds a height property.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType("textarea", "Text Area (large)")]
    public class TextArea : DatastoreItemField
    {
        public int DefaultHeight { get; set; } = 200;

        public TextArea(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DomType = "textarea";
            this.DoType = InputFieldTypes.TextArea;
        }

        public int Height
        {
            get
            {
                // The stored setting is preferred; DefaultHeight is the fallback supplied through
                // OrDefault.
                var height = Field.Data.Get<int>("height").OrDefault(this.DefaultHeight);
                return height;
            }
            // Writes the setting on the field definition, so it applies to every item using this
            // field.
            set => Field.DatastoreItem.Update("height", value);
        }

        public override Field ToSerializable()
        {
            return new TextAreaSerializable (this);
        }

        public class TextAreaSerializable : Serializable
        {
            [JsonProperty("height")]
            public int? Height { get; set; }

            public TextAreaSerializable(TextArea field) : base(field)
            {
                // Reads the Height property, so the serialized value already has the fallback
                // applied.
                this.Height = field.Height;
            }
        }
    }

    [FieldType("textarea-small", "Text Area")]
    public class TextAreaSmall : TextArea
    {
        public TextAreaSmall(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            // Repeats settings already made by the TextArea constructor.
            DomType = "textarea";
            this.DoType = InputFieldTypes.TextArea;
            // Set after the base constructor has run, which makes the fallback height for this
            // type 80 instead of 200.
            this.DefaultHeight = 80;
        }
    }
}
