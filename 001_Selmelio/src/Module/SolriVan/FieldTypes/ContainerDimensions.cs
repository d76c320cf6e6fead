/*
 * Selectors for container sizes at a fixed width. Each ratio in a shared table becomes one option:
 * the key is the ratio as a percentage, and the label is the width with the derived height. The
 * large variant uses a width of 1920, while the medium and small variants take the Maximum of the
 * site's matching media query.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Pages3;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    public abstract class ContainerDimensions : DictionaryStringField
    {
        /// <summary>
        /// Height-to-width ratios, shared by all variants, and walked in this order by GetValues.
        /// </summary>
        private static double[] Sizes { get; } = new[] { 0.12, 0.25, 0.286, 0.33, 0.435, 0.500, 0.5625, 0.600, 0.660, 0.750, 1.00, 1.25 };
        public ContainerDimensions(DatastoreItem item, DatastoreField field, int width) : base(item, field) 
        {
            Width = Converters.ToDouble(width);
        }
        private double Width { get; }
        public override IDictionary<string, string> GetValues()
        {
            var results = new Dictionary<string, string>();
            foreach(var size in Sizes)
            {
                // Math.Round with no mode rounds halves to even. For Width 1920 and size 0.5625
                // the height is 1080, the key is "56.25" and the label is "1920 x 1080".
                var height = Math.Round(size * Width);
                var selector = (size * 100).ToString();
                var label = $"{Width} x {height}";
                // The indexer overwrites, so if two ratios produced the same key, only the last
                // would be kept.
                results[selector] = label;
            }
            return results;
        }
    }
    [FieldType(TYPE, "Container Dimensions - Large")]
    public class ContainerDimensionsLarge : ContainerDimensions
    {
        public const string TYPE = "container-dimensions-large";
        public ContainerDimensionsLarge(DatastoreItem item, DatastoreField field) : base(item, field, 1920)
        {
        }
    }
    [FieldType(TYPE, "Container Dimensions - Medium")]
    public class ContainerDimensionsMedium : ContainerDimensions
    {
        public const string TYPE = "container-dimensions-medium";
        public ContainerDimensionsMedium(DatastoreItem item, DatastoreField field) 
            : base(item, field, item.WEBSITE.PagesAPI().MediaQueries.Medium.Maximum)
        {
        }
    }
    [FieldType(TYPE, "Container Dimensions - Small")]
    public class ContainerDimensionsSmall : ContainerDimensions
    {
        public const string TYPE = "container-dimensions-small";
        public ContainerDimensionsSmall(DatastoreItem item, DatastoreField field) 
            : base(item, field, item.WEBSITE.PagesAPI().MediaQueries.Small.Maximum)
        {
        }
    }
}
