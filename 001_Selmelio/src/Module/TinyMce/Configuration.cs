/*
 * Describes TinyMCE editor settings serialized with Json.NET. List and dictionary properties are
 * marked JsonIgnore and written instead through read-only string properties, which join them into
 * the separated forms used in the JSON. The constructor runs every action in the static
 * OnConfigure bag, and ConfigureForArgyleFox runs OnArgyleFoxConfigure. Other code changes
 * defaults by registering actions before instances are built. DisableValidation sets four nullable
 * flags that are otherwise left out of the JSON.
 */
using Selmelio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Selmelio.Module.TinyMce
{
    public class Configuration : Selmelio.Core.iSerializable
    {
        /// <summary>
        /// Feeds two JSON keys, file_picker_types and file_browser_callback_types, so both always
        /// carry the same list.
        /// </summary>
        [JsonIgnore]
        public List<string> FilePickerTypes { get; set; } = new List<string> { "file", "image", "media" };

        /// <summary>
        /// Joined with spaces: the defaults give "file image media".
        /// </summary>
        [JsonProperty("file_picker_types")]
        public string _FilePickerTypes { get { return FilePickerTypes.Join(" "); } }

        /// <summary>
        /// Same value as _FilePickerTypes under the second key.
        /// </summary>
        [JsonProperty("file_browser_callback_types")]
        public string _FileBrowserCallbackTypes { get { return FilePickerTypes.Join(" "); } }

        [JsonProperty("skin_url")]
        public string SkinUrl { get; set; } = "/tinymce/skins/lightgray";

        /// <summary>
        /// Key is the label shown in the menu and value is the element. The joined form is
        /// "Paragraph=p;Header 1=h1;…".
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> BlockFormats { get; set; } = new Dictionary<string, string>
        {
            { "Paragraph", "p" },
            { "Header 1", "h1" },
            { "Header 2", "h2" },
            { "Header 3", "h3" },
            { "Div", "div" },
            { "UL", "ul" }
        };

        [JsonProperty("block_formats")]
        public string _BlockFormats { get { return BlockFormats.Select(pair => $"{pair.Key}={pair.Value}").Join(";"); } }

        /// <summary>
        /// Defaults to false, so the false value is written to the JSON.
        /// </summary>
        [JsonProperty("relative_urls")]
        public bool RelativeUrls { get; set; }

        [JsonProperty("convert_urls")]
        public bool ConvertUrls { get; set; }

        /// <summary>
        /// Serialized as an array of {title, value} objects; the "None" entry has an empty value.
        /// </summary>
        [JsonProperty("link_class_list")]
        public List<ItemValue> LinkClassList { get; set; } = new List<ItemValue>
        {
            { new ItemValue { Title = "None", Value = "" } },
            { new ItemValue { Title = "Button", Value = "button" } },
        };

        [JsonProperty("style_formats_merge")]
        public bool MergeStyleFormats { get; set; } = true;

        [JsonProperty("valid_children")]
        public string ValidChildren { get; set; } = "+body[style]";

        /// <summary>
        /// Editor height, 400 unless changed.
        /// </summary>
        [JsonProperty("height")]
        public int Height { get; set; } = 400;

        [JsonProperty("inline_styles")]
        public bool InlineStyles { get; set; } = true;

        /// <summary>
        /// Each inner list becomes one space-joined string in the JSON array, e.g. the last group
        /// becomes "emoticons template paste textcolor colorpicker textpattern imagetools".
        /// </summary>
        [JsonIgnore]
        public List<List<string>> Plugins { get; set; } = new List<List<string>>
        {
            new List<string> { "advlist", "autolink", "lists", "link", "image", "charmap", "print", "preview", "hr", "anchor", "pagebreak", "spellchecker" },
            new List<string> { "searchreplace", "wordcount", "visualblocks", "visualchars", "code", "fullscreen" },
            new List<string> { "insertdatetime", "media", "nonbreaking", "save", "table", "contextmenu", "directionality" },
            new List<string> { "emoticons", "template", "paste", "textcolor", "colorpicker", "textpattern", "imagetools" }
        };

        [JsonProperty("plugins")]
        public List<string> _Plugins { get { return Plugins.Select(l => l.Join(" ")).ToList(); } }

        /// <summary>
        /// Inner lists are joined with spaces and groups with " | ", e.g. "cut copy paste pastetext
        /// | undo redo". The trailing space in "code " is carried into the output.
        /// </summary>
        [JsonIgnore]
        public List<List<string>> Toolbar { get; set; } = new List<List<string>>
        {
            new List<string> { "code " },
            new List<string> { "cut", "copy", "paste", "pastetext" },
            new List<string>{ "undo", "redo" },
            new List<string>{ "searchreplace", "selectall", "fontsizeselect", "removeformat", "spellchecker" },
            new List<string> { "bold", "italic", "underline", "strikethrough" },
            new List<string> { "subscript", "superscript" },
            new List<string> { "numlist", "bullist" },
            new List<string>{ "outdent", "indent", "blockquote" },
            new List<string>{ "alignleft", "aligncenter", "alignright", "alignjustify" },
            new List<string> { "formatselect" },
            new List<string>{ "forecolor", "backcolor", "visualblocks" },
            new List<string>{ "link", "unlink", "anchor", "image", "table", "hr" }
        };

        [JsonProperty("toolbar")]
        public string _Toolbar { get { return Toolbar.Select(l => l.Join(" ")).Join(" | "); } }

        /// <summary>
        /// Plain numbers; _FontSizes adds the "px" unit.
        /// </summary>
        [JsonIgnore]
        public List<int> FontSizes { get; set; } = new List<int>
        {
            10, 11, 12, 13, 14, 16, 18, 22, 28, 32, 40, 60, 72, 90, 100
        };

        /// <summary>
        /// 10 becomes "10px", so the list serializes as "10px 11px … 100px".
        /// </summary>
        [JsonProperty("fontsize_formats")]
        public string _FontSizes { get { return FontSizes.Select(s => s.ToString() + "px").Join(" "); } }

        /// <summary>
        /// Comma-joined: "b,strong,i,em,h1,h2,a".
        /// </summary>
        [JsonIgnore]
        public List<string> PasteFromWordValidElements { get; set; } = new List<string>
        {
            "b", "strong", "i", "em", "h1", "h2", "a"
        };

        [JsonProperty("paste_word_valid_elements")]
        public string _PasteFromWordValidElements { get { return PasteFromWordValidElements.Join(","); } }

        /// <summary>
        /// Feeds both paste_webkit_styles and paste_retain_style_properties.
        /// </summary>
        [JsonIgnore]
        public List<string> PasteStyles { get; set; } = new List<string>
        {
            "color", "font-size"
        };

        [JsonProperty("paste_webkit_styles")]
        public string _PasteStyles { get { return PasteStyles.Join(","); } }

        /// <summary>
        /// Reuses _PasteStyles, so the two keys cannot differ.
        /// </summary>
        [JsonProperty("paste_retain_style_properties")]
        public string _PasteRetainStyles { get { return _PasteStyles; } }

        /// <summary>
        /// "[*]" allows any attribute on that element; entries without brackets are written as just
        /// the element name.
        /// </summary>
        [JsonIgnore]
        public List<string> ExtendedValidElements { get; set; } = new List<string>
        {
            "span[*]", "i[*]", "a[*]", "svg[*]", "defs", "rect[*]", "polygon[*]", "g[*]", "circle[*]", "path[*]", "style", "code"
        };

        [JsonProperty("extended_valid_elements")]
        public string _ExtendedValidElements { get { return ExtendedValidElements.Join(","); } }

        [JsonProperty("apply_source_formatting")]
        public bool ApplySourceFormatting { get; set; } = true;

        /// <summary>
        /// Null leaves the key out of the JSON, so the editor uses its own default. Only a value
        /// set here, e.g. by DisableValidation, is written.
        /// </summary>
        [JsonProperty("cleanup_on_startup", NullValueHandling = NullValueHandling.Ignore)]
        public bool? CleanUpOnStartup { get; set; }

        [JsonProperty("trim_span_elements", NullValueHandling = NullValueHandling.Ignore)]
        public bool? TrimSpanElements { get; set; }

        [JsonProperty("verify_html", NullValueHandling = NullValueHandling.Ignore)]
        public bool? VerifyHtml { get; set; }

        [JsonProperty("cleanup", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Cleanup { get; set; }

        /// <summary>
        /// Nested groups are serialized as is. The "Bold Text" group keeps its default empty Items
        /// list.
        /// </summary>
        [JsonProperty("style_formats")]
        public List<Styles> StyleFormats { get; set; } = new List<Styles>
        {
            new Styles
            {
                Title = "Blocks",
                Items = new List<Style>
                {
                    new Style { Title = "Paragraph", Format = "p" },
                    new Style { Title = "Blockquote", Format = "blockquote" },
                    new Style { Title = "Div", Format = "" },
                    new Style { Title = "Pre", Format = "" },
                    new Style { Title = "Code", Format = "code" },
                }
            },
            new Styles { Title = "Bold Text" }
        };

        /// <summary>
        /// Written as a nested object; MaximumWords is 0 unless an action sets it.
        /// </summary>
        [JsonProperty("customOptions")]
        public CustomOptions CustomOptions { get; set; } = new CustomOptions();

        /// <summary>
        /// Property initializers run before this body, so each registered action sees and can
        /// override the defaults. ConcurrentBag does not guarantee enumeration order, so actions
        /// should not depend on running in sequence.
        /// </summary>
        public Configuration()
        {
            foreach (Action<Configuration> configuration in OnConfigure)
            {
                configuration(this);
            }
        }

        /// <summary>
        /// Not run by the constructor; it must be called on a built instance, as
        /// API.DatastoreFieldConfiguration does.
        /// </summary>
        public void ConfigureForArgyleFox()
        {
            foreach (Action<Configuration> configuration in OnArgyleFoxConfigure)
            {
                configuration(this);
            }
        }

        /// <summary>
        /// Sets all four flags to false so they are written to the JSON. It returns the same
        /// instance so it can be chained.
        /// </summary>
        public Configuration DisableValidation()
        {
            CleanUpOnStartup = false;
            TrimSpanElements = false;
            VerifyHtml = false;
            Cleanup = false;
            return this;
        }

        /// <summary>
        /// Static and shared by every instance and thread. Actions can be added concurrently but
        /// never removed, and each one runs on every construction.
        /// </summary>
        public static ConcurrentBag<Action<Configuration>> OnConfigure { get; } = new ConcurrentBag<Action<Configuration>>();
        public static ConcurrentBag<Action<Configuration>> OnArgyleFoxConfigure { get; } = new ConcurrentBag<Action<Configuration>>();

        public class Styles : Selmelio.Core.iSerializable
        {
            [JsonProperty("title")]
            public string Title { get; set; } = string.Empty;

            [JsonProperty("items")]
            public List<Style> Items { get; set; } = new List<Style>();
        }

        /// <summary>
        /// Strings default to empty, so unset fields are written as "" rather than null.
        /// </summary>
        public class Style : Selmelio.Core.iSerializable
        {
            [JsonProperty("title")]
            public string Title { get; set; } = string.Empty;

            [JsonProperty("format")]
            public string Format { get; set; } = string.Empty;

            [JsonProperty("selector")]
            public string Selector { get; set; } = string.Empty;

            [JsonProperty("styles")]
            public Dictionary<string, string> Styles { get; set; } = new Dictionary<string, string>();

            [JsonProperty("classes")]
            public string Classes { get; set; } = string.Empty;

            [JsonProperty("inline")]
            public string Inline { get; set; } = string.Empty;
        }

        /// <summary>
        /// No defaults, so unset Title or Value serialize as null.
        /// </summary>
        public class ItemValue : Selmelio.Core.iSerializable
        {
            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }
        }
    }

    /// <summary>
    /// Extra options under "customOptions" that sit next to the editor's own keys in the JSON.
    /// </summary>
    public class CustomOptions : Selmelio.Core.iSerializable
    {
        [JsonProperty("maximumWords")]
        public int MaximumWords { get; set; }

        public CustomOptions() { }
    }
}
