using Selmelio.Core;
using Selmelio.Module.TinyMce;
using Selmelio.Sitepages.CMS;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Module.Pages3
{
    /// <summary>
    /// The font styles for the website.
    /// </summary>
    public class FontStyles : OfItems<FontStyle, FontStyle.Model>
    {
        private API API { get; }
        public FontStyles(API api) : base(api.WEBSITE, "site-font-styles")
        {
            API = api;
        }

        public override FontStyle CreateInstance(DatastoreItem item)
        {
            return new FontStyle(item);
        }

        /// <summary>
        /// Get a font style by its name.
        /// </summary>
        /// <param name="name">The name of the font style. This is case insensitive.</param>
        /// <param name="style">The output for when a true values is returned.</param>
        /// <returns>True if a font style is found with the given name. False otherwise.</returns>
        public bool Get(string name, out FontStyle style)
        {
            // Matching goes through IsSameAs, so lookup follows that comparison; if several styles
            // share a name, the first one in All wins.
            style = All.Values.FirstOrDefault(f => f.Name.IsSameAs(name));
            return style != null;
        }

        /// <summary>
        /// Seeds the default styles; sizes are in the units FontStyle uses. Running it again does
        /// not duplicate or overwrite anything.
        /// </summary>
        public void Install()
        {
            Install("body", 14);
            Install("h1", 32);
            Install("h2", 28);
            Install("h3", 24);
            Install("h4", 18);
            Install("h5", 14);
            Install("h6", 12);
            Install("p", 14);
        }
        private void Install(string name, int size)
        {
            // A style is created only when none of that name exists, so a size already edited on
            // the site is kept.
            if (!Get(name, out _))
            {
                var m = new FontStyle.Model
                {
                    Name = name,
                    Size = size
                };
                Create(m);
            }
        }

        /// <summary>
        /// Adds the needed css to the writer.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        public void AddTo(CssStyleOverrideWriter writer)
        {
            // Ordering by name keeps the emitted CSS in the same order whatever order the store
            // returns.
            foreach (var s in All.Values.OrderBy(f => f.Name))
            {
                writer.Add(s);
            }
        }

        /// <summary>
        /// Converts the styles to css.
        /// </summary>
        /// <returns>The Css representation of the styles.</returns>
        public StringBuilder ToCss()
        {
            var css = new StringBuilder();
            // Same name order as AddTo, so both outputs list styles identically.
            foreach (var s in All.Values.OrderBy(f => f.Name))
            {
                css.Append(s.ToCss());
            }
            return css;
        }

        public void AddTo(TinyMce.Configuration tinyMce)
        {
            // Key and value are both the style name; indexer assignment makes a duplicate name
            // overwrite instead of throwing.
            var formats = new Dictionary<string, string>();
            foreach (var s in All.Values.OrderBy(f => f.Name))
            {
                formats[s.Name] = s.Name;
            }
            // BlockFormats is replaced outright, but StyleFormats gets one more group appended on
            // every call.
            tinyMce.BlockFormats = formats;
            tinyMce.StyleFormats.Add(TinyMceStylesGetter());
        }

        /// <summary>
        /// Builds one titled TinyMCE group holding every style, in name order.
        /// </summary>
        private Configuration.Styles TinyMceStylesGetter()
        {
            return new Configuration.Styles
            {
                Title = "Website Font Styles",
                Items = All.Values.OrderBy(f => f.Name).Select(f => f.ToTinyMceStyle()).ToList()
            };
        }
    }
}
