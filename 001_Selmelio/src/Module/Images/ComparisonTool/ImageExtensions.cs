using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Selmelio.Module.Images.ComparisonTool
{
    /// <summary>
    /// The reductions ImageComparer makes of an image before comparing it (GDI+).
    /// </summary>
    public static class ImageExtensions
    {
        /// <summary>
        /// .3R + .59G + .11B in every channel: a gray weighted by luminance.
        /// </summary>
        private static readonly ColorMatrix GrayScaleMatrix = new ColorMatrix(new[]
        {
            new[] {.3f, .3f, .3f, 0, 0},
            new[] {.59f, .59f, .59f, 0, 0},
            new[] {.11f, .11f, .11f, 0, 0},
            new float[] {0, 0, 0, 1, 0},
            new float[] {0, 0, 0, 0, 1}
        });

        /// <summary>
        /// A new bitmap of the image drawn at width by height. The caller disposes of it.
        /// </summary>
        public static System.Drawing.Image Resize(this System.Drawing.Image image, int width, int height)
        {
            var result = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return result;
        }

        /// <summary>
        /// A new bitmap of the image in grays, at its size. The caller disposes of it.
        /// </summary>
        public static System.Drawing.Image GetGrayScaleVersion(this System.Drawing.Image original)
        {
            var result = new Bitmap(original.Width, original.Height);
            using (var graphics = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(GrayScaleMatrix);
                graphics.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        /// <summary>
        /// The gray value of each pixel of a gray bitmap (its red channel), indexed [x, y].
        /// </summary>
        public static byte[,] GetGrayScaleValues(this Bitmap bitmap)
        {
            var result = new byte[bitmap.Width, bitmap.Height];
            for (var y = 0; y < bitmap.Height; y++)
            {
                for (var x = 0; x < bitmap.Width; x++)
                {
                    result[x, y] = bitmap.GetPixel(x, y).R;
                }
            }
            return result;
        }
    } // ImageExtensions
}
