/*
 * Image uploader field. On each non-empty update it loads the image through the Images module and
 * resizes it in place before the base update stores the value. An image above the default
 * resolution is resized at its current dimensions, and an image wider than 1920 px is scaled to
 * 1920 px wide. Alt text lives in the item's custom data under the field name plus "_alttag" and
 * is edited through a two-step input dialog. Serialization uses a subclass that also sends anchor
 * coordinates and the alt-tag settings.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Images;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "Image Uploader")]
    public class Image : DatastoreItemField
    {
        public const string TYPE = "image";

        public Image(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            this.DoType = InputFieldTypes.FileUploader;
            DomType = TYPE;
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            // An empty value means the image was removed, so there is nothing to resize.
            if (!request.RequestedValue.IsEmpty())
            {
                this.AutoResizeImage(request.RequestedValue);
            }

            return base.Update(request, out errorMessage);
        }

        private void AutoResizeImage(string url)
        {
            // SVG is vector, so it is skipped; the check is on the URL suffix and is
            // case-sensitive.
            if (url.EndsWith("svg"))
            {
                return;
            }

            try
            {
                var image = Selmelio.Module.Images.APIExtensions.ImagesAPI(WEBSITE).Images.Get(url);
                if (image == null)
                {
                    return;
                }

                const int MAXIMUM_WIDTH = 1920;

                // The resolution check wins: an image that is both over-resolution and wider than
                // 1920 px only gets the same-size resize, not the width cap.
                if (image.Resolution > Images.Image.DefaultResolution)
                {
                    image.Resize(image.Width, image.Height, Selmelio.Module.Images.Image.ImageContraints.Default, out _);
                }
                else if (image.Width > MAXIMUM_WIDTH)
                {
                    // E.g. a 2400 px wide image is resized to 1920 px wide, with its height taken
                    // from CalculateHeight(1920).
                    image.Resize(MAXIMUM_WIDTH, image.CalculateHeight(MAXIMUM_WIDTH), Selmelio.Module.Images.Image.ImageContraints.Default, out _);
                }

            }
            catch (Exception ex)
            {
                // Failures are recorded and swallowed so a resize problem does not stop the update
                // from going ahead.
                WEBSITE.Exceptions.Add(ex);
            }
        }

        internal string AltTag
        {
            get => this.Item.CustomData.Get(Name + "_alttag");
            set => Item.CustomData.Update(Name + "_alttag", value);
        }

        public bool IsAltTagEnabled
        {
            get => Field.Data.Get<bool>("isalttagenabled");
            set => Field.DatastoreItem.Update("isalttagenabled", value);
        }

        internal void OnAltTagEditor(ArgyleFoxRequest req)
        {
            // When there is no "alttag" post, the dialog opens prefilled with the current alt text
            // and the method returns; a later request carrying "alttag" takes the saving path.
            if (req.Post.TryGetValue("alttag", out var altTag) == false)
            {
                req.Input.Title = "Edit Alt Tag...";
                req.Input.Type = Do.Input.Types.Success;
                req.Input.AddField("Alt Tag", InputFieldTypes.Html, "alttag", this.AltTag);
                req.RequestInput();
                return;
            }

            /* Post it and return it back to the client */
            this.AltTag = altTag;
            // Echoes the saved text back in the response data.
            req["data"] = altTag;
        }

        public override Field ToSerializable()
        {
            return new ImageSerializable(this);
        }

        public class ImageSerializable : Serializable
        {
            /// <summary>
            /// DefaultValueHandling.Ignore omits these from the JSON when null; the two alt-tag
            /// properties below are always written.
            /// </summary>
            [JsonProperty("anchorx", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string ImageAnchorX { get; set; }

            [JsonProperty("anchory", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public string ImageAnchorY { get; set; }

            [JsonProperty("isanchorenabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public bool? IsImageAnchorEnabled { get; set; }

            [JsonProperty("isalttagenabled")]
            public bool? IsAltTagEnabled { get; set; }

            [JsonProperty("imagealttag")]
            public string AltTag { get; set; }

            public ImageSerializable(Image field) : base(field)
            {
                // Anchor values are read from the item's Data under the field name plus "_anchorx"
                // or "_anchory", while the alt tag comes from CustomData.
                this.ImageAnchorX = field.Item.Data.Get(field.Name + "_anchorx");
                this.ImageAnchorY = field.Item.Data.Get(field.Name + "_anchory");
                this.IsImageAnchorEnabled = field.Field.Image.IsAnchorEnabled;
                this.IsAltTagEnabled = field.IsAltTagEnabled;
                this.AltTag = field.AltTag;
            }
        }
    }
}
