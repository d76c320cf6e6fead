using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using SkiaSharp;
using System;
using System.IO;
using System.Text;

namespace Selmelio.Module.Images
{
    /// <summary>
    /// One image file of the website. Width, Height and Resolution are read when it is made, and
    /// sizes are those of the image as shown, turned upright by its EXIF orientation. Resizing
    /// writes the file again in place, upright and in the same format.
    /// </summary>
    public class Image
    {
        /// <summary>
        /// How Resize fits the image to the width and height it is given; the codes of ToConstraints
        /// are those of the image field settings.
        /// </summary>
        public enum ImageContraints
        {
            /// <summary>Scaled to exactly the width and height; a size of 0 follows the other one.</summary>
            Default,
            /// <summary>"C": scaled to cover width by height, then cropped to it around the centre.</summary>
            Crop,
            /// <summary>"W": scaled down to the width only when wider.</summary>
            MaximumWidth,
            /// <summary>"H": scaled down to the height only when higher.</summary>
            MaximumHeight,
            /// <summary>"CO": cropped to width by height around the centre, not scaled.</summary>
            CropOnly,
            /// <summary>"WF": scaled to the width.</summary>
            ForcedWidth,
            /// <summary>"HF": scaled to the height.</summary>
            ForcedHeight,
            /// <summary>"F": scaled to exactly width by height, whatever its proportions.</summary>
            Forced
        }

        /// <summary>
        /// The pixels per inch taken for a file that does not give its own.
        /// </summary>
        public const float DefaultResolution = 96f;

        /// <summary>
        /// JPEG and WEBP quality of written images.
        /// </summary>
        public const int Quality = 90;

        internal static readonly SKSamplingOptions Sampling = new SKSamplingOptions(SKCubicResampler.Mitchell);

        public static ImageContraints ToConstraints(string code)
        {
            switch (code?.Trim().ToUpperInvariant())
            {
                case "C": return ImageContraints.Crop;
                case "W": return ImageContraints.MaximumWidth;
                case "H": return ImageContraints.MaximumHeight;
                case "CO": return ImageContraints.CropOnly;
                case "WF": return ImageContraints.ForcedWidth;
                case "HF": return ImageContraints.ForcedHeight;
                case "F": return ImageContraints.Forced;
                default: return ImageContraints.Default;
            }
        }

        internal static bool CanEncode(SKEncodedImageFormat format)
        {
            return format == SKEncodedImageFormat.Jpeg || format == SKEncodedImageFormat.Png || format == SKEncodedImageFormat.Webp;
        }

        public Image(iWebsite website, string url)
        {
            WEBSITE = website;
            PublicPath = url;
            Type = Path.GetExtension(url ?? string.Empty).TrimStart('.').ToUpperInvariant();
            LocalPath = url.IsEmpty() ? null : website.FILESYSTEM.castLocalFile(url);
            Read();
        }

        public iWebsite WEBSITE { get; }
        public string PublicPath { get; }
        public string LocalPath { get; }

        /// <summary>
        /// The file's extension in upper case, e.g. "JPG": the type it claims to be.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Whether the file is there and holds a bitmap image that can be read.
        /// </summary>
        public bool IsValid { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Horizontal pixels per inch, from the file (JPEG JFIF, PNG pHYs), else DefaultResolution.
        /// </summary>
        public float Resolution { get; private set; } = DefaultResolution;

        public ImageOrientation Orientation { get; private set; }
        internal SKEncodedImageFormat Format { get; private set; }

        private void Read()
        {
            IsValid = false;
            if (LocalPath.IsEmpty() || !File.Exists(LocalPath))
            {
                return;
            }
            using (var codec = SKCodec.Create(LocalPath))
            {
                if (codec == null)
                {
                    return;
                }
                Format = codec.EncodedFormat;
                Orientation = Enum.IsDefined(typeof(ImageOrientation), (int)codec.EncodedOrigin) ? (ImageOrientation)(int)codec.EncodedOrigin : ImageOrientation.None;
                var isTurned = Orientation == ImageOrientation.Rotated90 || Orientation == ImageOrientation.Rotated270;
                Width = isTurned ? codec.Info.Height : codec.Info.Width;
                Height = isTurned ? codec.Info.Width : codec.Info.Height;
            }
            Resolution = ReadResolution(LocalPath);
            IsValid = Width > 0 && Height > 0;
        }

        /// <summary>
        /// The height that keeps the image's proportions at width.
        /// </summary>
        public int CalculateHeight(int width)
        {
            return Width == 0 ? 0 : (int)Math.Round((double)Height * width / Width);
        }

        private int CalculateWidth(int height)
        {
            return Height == 0 ? 0 : (int)Math.Round((double)Width * height / Height);
        }

        /// <summary>
        /// Fits the image to width by height as the constraints say and writes it back. True when
        /// the image is as asked, written or already so; false, with the reason, when it cannot be.
        /// </summary>
        public bool Resize(int width, int height, ImageContraints constraints, out string errorMessage)
        {
            if (!IsValid)
            {
                errorMessage = "the file is not a valid image";
                return false;
            }
            if (!CanEncode(Format))
            {
                errorMessage = $"{Format.ToString().ToUpperInvariant()} images cannot be written, only JPEG, PNG and WEBP";
                return false;
            }

            // The scaled size, then the final size cut from its centre.
            int scaledWidth, scaledHeight;
            switch (constraints)
            {
                case ImageContraints.MaximumWidth:
                    if (width <= 0 || Width <= width) { errorMessage = null; return true; }
                    scaledWidth = width;
                    scaledHeight = CalculateHeight(width);
                    break;
                case ImageContraints.MaximumHeight:
                    if (height <= 0 || Height <= height) { errorMessage = null; return true; }
                    scaledWidth = CalculateWidth(height);
                    scaledHeight = height;
                    break;
                case ImageContraints.ForcedWidth:
                    if (width <= 0) { errorMessage = "no width was given"; return false; }
                    scaledWidth = width;
                    scaledHeight = CalculateHeight(width);
                    break;
                case ImageContraints.ForcedHeight:
                    if (height <= 0) { errorMessage = "no height was given"; return false; }
                    scaledWidth = CalculateWidth(height);
                    scaledHeight = height;
                    break;
                case ImageContraints.Crop:
                    if (width <= 0 || height <= 0) { errorMessage = "cropping needs a width and a height"; return false; }
                    var scale = Math.Max((double)width / Width, (double)height / Height);
                    scaledWidth = Math.Max(width, (int)Math.Round(Width * scale));
                    scaledHeight = Math.Max(height, (int)Math.Round(Height * scale));
                    break;
                case ImageContraints.CropOnly:
                    if (width <= 0 || height <= 0) { errorMessage = "cropping needs a width and a height"; return false; }
                    scaledWidth = Width;
                    scaledHeight = Height;
                    width = Math.Min(width, Width);
                    height = Math.Min(height, Height);
                    break;
                default:
                    if (width <= 0 && height <= 0) { errorMessage = "no width or height was given"; return false; }
                    scaledWidth = width > 0 ? width : CalculateWidth(height);
                    scaledHeight = height > 0 ? height : CalculateHeight(width);
                    break;
            }
            if (scaledWidth < 1 || scaledHeight < 1)
            {
                errorMessage = $"the image cannot be made {scaledWidth} by {scaledHeight} pixels";
                return false;
            }
            var isCropped = constraints == ImageContraints.Crop || constraints == ImageContraints.CropOnly;
            var finalWidth = isCropped ? width : scaledWidth;
            var finalHeight = isCropped ? height : scaledHeight;

            try
            {
                using var original = Decode();
                using var scaled = scaledWidth == original.Width && scaledHeight == original.Height ? original.Copy() : original.Resize(new SKImageInfo(scaledWidth, scaledHeight, original.ColorType, original.AlphaType), Sampling);
                if (scaled == null)
                {
                    errorMessage = "the image could not be scaled";
                    return false;
                }
                using var result = new SKBitmap(new SKImageInfo(finalWidth, finalHeight, scaled.ColorType, scaled.AlphaType));
                using (var canvas = new SKCanvas(result))
                {
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawBitmap(scaled, -(scaledWidth - finalWidth) / 2, -(scaledHeight - finalHeight) / 2);
                }
                using (var buffer = new MemoryStream())
                {
                    if (!result.Encode(buffer, Format, Quality))
                    {
                        errorMessage = "the image could not be encoded";
                        return false;
                    }
                    File.WriteAllBytes(LocalPath, buffer.ToArray());
                }
            }
            catch (Exception e)
            {
                errorMessage = "the image could not be resized because " + e.Message;
                return false;
            }

            Read();
            errorMessage = null;
            return true;
        }

        /// <summary>
        /// The pixels of the file, turned upright. The caller disposes of it.
        /// </summary>
        internal SKBitmap Decode()
        {
            SKBitmap bitmap;
            using (var codec = SKCodec.Create(LocalPath))
            {
                bitmap = SKBitmap.Decode(codec);
            }
            if (bitmap == null)
            {
                throw new InvalidDataException("the image could not be decoded");
            }
            if (Orientation == ImageOrientation.None || Orientation == ImageOrientation.Rotated0)
            {
                return bitmap;
            }

            var isTurned = Orientation == ImageOrientation.Rotated90 || Orientation == ImageOrientation.Rotated270;
            var upright = new SKBitmap(isTurned ? bitmap.Height : bitmap.Width, isTurned ? bitmap.Width : bitmap.Height, bitmap.ColorType, bitmap.AlphaType);
            using (var canvas = new SKCanvas(upright))
            {
                switch (Orientation)
                {
                    case ImageOrientation.Rotated180:
                        canvas.Translate(bitmap.Width, bitmap.Height);
                        canvas.RotateDegrees(180);
                        break;
                    case ImageOrientation.Rotated270:
                        // EXIF 6: shown turned a quarter clockwise.
                        canvas.Translate(bitmap.Height, 0);
                        canvas.RotateDegrees(90);
                        break;
                    case ImageOrientation.Rotated90:
                        // EXIF 8: shown turned a quarter anticlockwise.
                        canvas.Translate(0, bitmap.Width);
                        canvas.RotateDegrees(270);
                        break;
                }
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            bitmap.Dispose();
            return upright;
        }

        /// <summary>
        /// The density a JPEG (JFIF header) or PNG (pHYs chunk) file gives, in pixels per inch.
        /// </summary>
        private static float ReadResolution(string path)
        {
            try
            {
                using var reader = new BinaryReader(File.OpenRead(path));
                var head = reader.ReadBytes(8);
                if (head.Length >= 2 && head[0] == 0xFF && head[1] == 0xD8)
                {
                    reader.BaseStream.Position = 2;
                    while (reader.BaseStream.Position < reader.BaseStream.Length - 4)
                    {
                        if (reader.ReadByte() != 0xFF) break;
                        var marker = reader.ReadByte();
                        var length = ReadBigEndian(reader, 2);
                        if (marker == 0xDA) break;
                        var segment = reader.ReadBytes((int)length - 2);
                        if (marker == 0xE0 && segment.Length >= 12 && Encoding.ASCII.GetString(segment, 0, 4) == "JFIF")
                        {
                            var density = (segment[8] << 8) | segment[9];
                            if (density > 0 && segment[7] == 1) return density;
                            if (density > 0 && segment[7] == 2) return density * 2.54f;
                            break;
                        }
                    }
                }
                else if (head.Length == 8 && head[0] == 0x89 && head[1] == 0x50 && head[2] == 0x4E && head[3] == 0x47)
                {
                    while (reader.BaseStream.Position < reader.BaseStream.Length - 12)
                    {
                        var length = ReadBigEndian(reader, 4);
                        var type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        if (type == "IDAT" || type == "IEND") break;
                        if (type == "pHYs" && length >= 9)
                        {
                            var perUnit = ReadBigEndian(reader, 4);
                            reader.ReadBytes(4);
                            if (reader.ReadByte() == 1 && perUnit > 0) return (float)(perUnit * 0.0254);
                            break;
                        }
                        reader.BaseStream.Position += length + 4;
                    }
                }
            }
            catch
            {
                // An unreadable header gives the default below.
            }
            return DefaultResolution;
        }

        private static long ReadBigEndian(BinaryReader reader, int bytes)
        {
            long value = 0;
            for (var i = 0; i < bytes; i++)
            {
                value = (value << 8) | reader.ReadByte();
            }
            return value;
        }
    } // Image
}
