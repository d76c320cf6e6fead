/*
 * Decides whether an image looks different from a fixed source image by comparing small grayscale
 * fingerprints. The constructor reads the source file once and stores its 16x16 gray values. Each
 * IsDifferent call shrinks the other image the same way and takes the absolute difference in each
 * cell. It then counts the cells above Threshold and flags the image as different when that share
 * exceeds two percent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Selmelio.Module.Images.ComparisonTool
{
    using Image = System.Drawing.Image;
    public class ImageComparer
    {
        /// <summary>
        /// Luminance weights: in GDI+ each output channel becomes .3 R + .59 G + .11 B, so every
        /// pixel turns into a neutral gray while alpha is kept.
        /// </summary>
        private static readonly ColorMatrix ColorMatrix = new ColorMatrix(
        new[]
        {
            new[] {.3f, .3f, .3f, 0, 0},
            new[] {.59f, .59f, .59f, 0, 0},
            new[] {.11f, .11f, .11f, 0, 0},
            new float[] {0, 0, 0, 1, 0},
            new float[] {0, 0, 0, 0, 1}
        });
        private FileInfo SourceFile
        {
            get;
        }

        private byte Threshold
        {
            get;
        }
        public byte[,] SourceValues
        {
            get;
        }

        /// <summary>
        /// The source file is opened and decoded here, so a missing or unreadable source throws
        /// from the constructor, not from IsDifferent.
        /// </summary>
        public ImageComparer(FileInfo sourceFile, byte threshold = 3)
        {
            SourceFile = sourceFile;
            Threshold = threshold;
            SourceValues = SourceValuesGetter();
        }

        private byte[,] SourceValuesGetter()
        {
            byte[,] resultValue = null;

            using (var sourceStream = new FileStream(SourceFile.FullName, FileMode.Open, FileAccess.Read))
            {
                using (var sourceImage = System.Drawing.Image.FromStream(sourceStream))
                {
                    using (var sourceImageGreyScale = (Bitmap)sourceImage.Resize(16, 16).GetGrayScaleVersion())
                    {
                        resultValue = sourceImageGreyScale.GetGrayScaleValues();
                    }
                }
            }

            return resultValue;
        }

        /// <summary>
        /// Returns true when the comparison ran and puts the verdict in isDifferent. Any exception
        /// while opening, decoding or comparing gives false and a null verdict.
        /// </summary>
        public bool IsDifferent(FileInfo imageToCompare, out bool? isDifferent)
        {
            isDifferent = null;

            try
            {
                using (var imgToCompareStream = new FileStream(imageToCompare.FullName, FileMode.Open, FileAccess.Read))
                {
                    using (var imgToCompare = System.Drawing.Image.FromStream(imgToCompareStream))
                    {
                        // There are 256 cells, so 5 differing cells give 1.95 and do not count as
                        // different, while 6 give 2.34 and do; six cells is the smallest change
                        // reported.
                        var percentOfDifference = PercentageDifference(imgToCompare) * 100;
                        //how sensitive will this be? Let's start with 2.
                        isDifferent = percentOfDifference > 2;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                isDifferent = null;
            }

            return false;
        }

        private float PercentageDifference(Image img2)
        {
            var differences = GetDifferences(img2);

            //get the percentage of the 256 which are greater than the threshold
            float totalVariance = 0;

            // GetUpperBound is inclusive, which is why the loops use <=; for the 16x16 array both
            // run from 0 through 15.
            var lengthOfOne = differences.GetUpperBound(0);
            var lengthOfTwo = differences.GetUpperBound(1);

            var lowerBoundOne = differences.GetLowerBound(0);
            var lowerBoundTwo = differences.GetLowerBound(1);

            for (var x = lowerBoundOne; x <= lengthOfOne; x++)
            {
                for (var y = lowerBoundTwo; y <= lengthOfTwo; y++)
                {
                    var value = differences[x, y];
                    // A cell counts only when its difference is strictly greater than Threshold;
                    // with the default of 3, a difference of 3 is ignored and 4 counts.
                    if (value > this.Threshold)
                    {
                        totalVariance++;
                    }
                }
            }

            var maxDifferences = 16 * 16;
            return totalVariance / maxDifferences;
        }

        private byte[,] GetDifferences(Image img2)
        {
            var differences = new byte[16, 16];
            using (var image = (Bitmap)img2.Resize(16, 16).GetGrayScaleVersion())
            {
                var grayScaleValues = image.GetGrayScaleValues();
                for (var y = 0; y < 16; y++)
                {
                    for (var x = 0; x < 16; x++)
                    {
                        // The subtraction happens in int, so the absolute value stays within
                        // 0..255 and fits the byte cast. A values array smaller than 16x16 would
                        // throw here, and IsDifferent would then return false.
                        differences[x, y] = (byte)Math.Abs(this.SourceValues[x, y] - grayScaleValues[x, y]);
                    }
                }
            }
            return differences;
        }
        
        /// <summary>
        /// Draws the original through the luminance matrix onto a new bitmap of the same size; the
        /// caller receives the new bitmap and must dispose it.
        /// </summary>
        private Image GetGrayScaleVersion(Image original)
        {
            var grayBitmap = new Bitmap(original.Width, original.Height);
            using (var g = Graphics.FromImage(grayBitmap))
            {
                var attributes = new ImageAttributes();
                attributes.SetColorMatrix(ColorMatrix);
                g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
            }
            return grayBitmap;
        }
    }
}
