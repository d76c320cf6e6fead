/*
 * Collects rich-text editor settings for one datastore field as plain mutable properties, all
 * filled with fixed values by the constructor so that a new instance is usable without further
 * setup. Every property has a public setter, so callers may replace or edit any list afterwards.
 * The plugin list comes from DefaultPlugins, which keeps four rows of plugin names as separate
 * inner lists, and the style formats start from DefaultStyleFormats. TinyMceLinkClass holds one
 * selectable link class as a title and a value, and TinyMceStyleFormats groups TinyMceStyleFormat
 * entries under a shared title.
 */
using Selmelio.Core;
using System.Collections.Generic;
namespace Selmelio.Module.SolriVan
{
    public class DatastoreFieldTinyMceProperties : iDictable
    {
        DatastoreField Field { get; }
        /// <summary>
        /// The Default notes on the properties below list values that differ from the ones assigned
        /// here. A newly built instance holds the values set in this constructor; for example,
        /// Height is 400 and ConvertUrls is false.
        /// </summary>
        public DatastoreFieldTinyMceProperties(DatastoreField field)
        {
            this.Field = field;
            // Each entry is a display label and an element tag joined by '=', with one format per
            // list item.
            this.BlockFormats = new List<string>()
            {
                "Paragraph=p",
                "Header 1=h1",
                "Header 2=h2",
                "Header 3=h3",
                "Div=div",
                "UL=ul"
            };
            this.ConvertUrls = false;
            this.ExtendedValidElements = "span[style|id|name|class]";
            this.FileBrowserCallbackTypes = new List<string>
            {
                "file",
                "image",
                "media"
            };
            this.FilePickerTypes = new List<string>
            {
                "file",
                "image",
                "media"
            };
            this.FontSizeFormats = new List<string>
            {
                "10px",
                "11px",
                " 12px",
                "13px",
                "14px",
                "16px",
                "18px",
                "22px",
                "28px",
                "32px",
                "40px",
                "60px",
                "72px",
                "90px",
                "100px"
            };
            this.Height = 400;
            this.InlineStyles = true;
            // The "None" entry has an empty value, so the choices include a link with no class
            // alongside the "button" class.
            this.LinkClassList = new List<TinyMceLinkClass>()
            {
                new TinyMceLinkClass("None", ""),
                new TinyMceLinkClass("Button", "button")
            };
            this.PasteRetainStyleProperties = new List<string>()
            {
                "color",
                "font-size"
            };
            this.PasteWebkitStyles = new List<string>()
            {
                "color",
                "font-size"
            };
            this.PasteWordValidElements = new List<string>()
            {
                "b",
                "strong",
                "i",
                "em",
                "h1",
                "h2"
            };
            // Plugins is a list of rows rather than one flat list, so the grouping made in
            // DefaultPlugins is kept.
            this.Plugins = DefaultPlugins();
            this.RelativeUrls = false;
            this.StyleFormats = DefaultStyleFormats();
            this.StyleFormatsMerge = true;
            // The "|" entry is its own list item between "code" and the remaining buttons, not
            // part of any name.
            this.Toolbar = new List<string>()
            {
                "code",
                "|",
                "bold",
                "italic",
                "underline",
                "formatselect",
                "fontsizeselect",
                "forecolor",
                "link",
                "unlink",
                "bullist",
                "image",
                "spellchecker",
            };
        }

        /// <summary>
        /// Default: "Paragraph=p Header 1=h1 Header 2=h2 Header 3=h3 Div=div Pre=pre UL=ul"
        /// </summary>
        public List<string> BlockFormats { get; set; }

        /// <summary>
        /// Default: true
        /// </summary>
        public bool ConvertUrls { get; set; }

        /// <summary>
        /// Default: "span[style]"
        /// </summary>
        public string ExtendedValidElements { get; set; }

        /// <summary>
        /// Default: ["file", "image", "media"]
        /// </summary>
        public List<string> FileBrowserCallbackTypes { get; set; }

        /// <summary>
        /// Default: ["file", "image", "media"]
        /// </summary>
        public List<string> FilePickerTypes { get; set; }

        /// <summary>
        /// Default: "8px 10px 12px 14px 18px 24px 36px"
        /// </summary>
        public List<string> FontSizeFormats { get; set; }

        /// <summary>
        /// Default: 300
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Default: false
        /// </summary>
        public bool InlineStyles { get; set; }

        /// <summary>
        /// Default: <see cref="List&lt;TinyMceLinkClass&gt;"/>
        /// </summary>
        public List<TinyMceLinkClass> LinkClassList { get; set; }

        /// <summary>
        /// Default: "empty black medium-2"
        /// </summary>
        public List<string> PasteRetainStyleProperties { get; set; }

        /// <summary>
        /// Default: "color font-size"
        /// </summary>
        public List<string> PasteWebkitStyles { get; set; }

        /// <summary>
        /// Default: "b,strong,i,em,h1,h2"
        /// </summary>
        public List<string> PasteWordValidElements { get; set; }

        /// <summary>
        /// Default: "advlist autolink lists link image charmap print preview hr anchor pagebreak spellchecker searchreplace wordcount visualblocks visualchars code fullscreen insertdatetime media nonbreaking save table contextmenu directionality emoticons template paste textcolor colorpicker textpattern imagetools"
        /// </summary>
        public List<List<string>> Plugins { get; set; }

        /// <summary>
        /// Default: false
        /// </summary>
        public bool RelativeUrls { get; set; }

        public List<TinyMceStyleFormats> StyleFormats { get; set; }

        /// <summary>
        /// Default: false
        /// </summary>
        public bool StyleFormatsMerge { get; set; }

        /// <summary>
        /// Default: undo redo | bold italic | alignleft aligncenter alignright alignjustify | bullist numlist outdent indent | link image
        /// </summary>
        public List<string> Toolbar { get; set; }
        /// <summary>
        /// Splits each of the four rows on single spaces and copies the pieces into a new inner
        /// list, giving inner lists of 12, 6, 7 and 7 names. The rows have exactly one space
        /// between names, so no empty entries appear; a double space would add an empty string to
        /// that row.
        /// </summary>
        List<List<string>> DefaultPlugins()
        {
            List<string> rows = new List<string>();
            rows.Add("advlist autolink lists link image charmap print preview hr anchor pagebreak spellchecker");
            rows.Add("searchreplace wordcount visualblocks visualchars code fullscreen");
            rows.Add("insertdatetime media nonbreaking save table contextmenu directionality");
            rows.Add("emoticons template paste textcolor colorpicker textpattern imagetools");
            List<List<string>> result = new List<List<string>>();
            foreach (string row in rows)
            {
                List<string> rowOut = new List<string>();
                string[] items = row.Split(' ');
                foreach (string item in items)
                {
                    rowOut.Add(item);
                }
                result.Add(rowOut);
            }
            return result;
        }
        /// <summary>
        /// Returns a new empty list on each call, so StyleFormats starts with no entries until a
        /// caller adds some.
        /// </summary>
        List<TinyMceStyleFormats> DefaultStyleFormats()
        {
            List<TinyMceStyleFormats> result = new List<TinyMceStyleFormats>();
            return result;
        }


        public DICT ToDict()
        {
            DICT result = new DICT();
            return result;
        }
    }

    /// <summary>
    /// One link class choice: Title is the text offered for selection and Value is the string
    /// paired with it, both set through the constructor or the public setters.
    /// </summary>
    public class TinyMceLinkClass
    {
        public TinyMceLinkClass(string title, string value)
        {
            this.Title = title;
            this.Value = value;
        }

        public string Title { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Items is not initialised here, so it stays null until a caller assigns a list.
    /// </summary>
    public class TinyMceStyleFormats
    {
        public List<TinyMceStyleFormat> Items { get; set; }
        public string Title { get; set; }
    }

    public class TinyMceStyleFormat
    {
        public string Title { get; set; }
        public string Format { get; set; }
    }
}
