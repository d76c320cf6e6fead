/*
 * Base for the elements in this set: it keeps an attribute dictionary and a queue of child
 * elements and serializes both to an HTML string. Subclasses fix the tag name through the
 * constructor and seed default attributes through AttributesGetter, which runs on the first read
 * of Attributes. Text content lives in a single HtmlRawText child, while classes and inline styles
 * are stored as strings in the class and style attributes and parsed back each time they are
 * edited. ToHtml calls ToHtml on each child, so a whole tree renders from its root.
 */
using Selmelio.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public abstract class HtmlBaseElement : iHtmlElement
    {
        #region CONSTRUCTORS

        public HtmlBaseElement(string elementType)
        {
            ElementType = elementType;
        }

        #endregion

        #region PROPERTIES

        public string ElementType { get; }

        public string Id
        {
            get
            {
                if (Attributes.ContainsKey("id"))
                {
                    return Attributes["id"];
                }
                else
                {
                    return "";
                }
            }
            set => Attributes["id"] = value;
        }

        /// <summary>
        /// Reading InnerText goes through RawTextElement, so it adds an empty HtmlRawText child
        /// when none exists yet; setting it replaces the text of that one child rather than adding
        /// another.
        /// </summary>
        public string InnerText
        {
            get => RawTextElement.ToHtml();
            set => RawTextElement.RawText = value;
        }

        public HtmlRawText RawTextElement
        {
            get
            {
                // Only a child whose type is exactly HtmlRawText counts, and the first match in
                // queue order is used.
                var existing_element = (HtmlRawText)InnerElements.FirstOrDefault(e => e.GetType() == typeof(HtmlRawText));

                if (existing_element != null)
                {
                    return existing_element;
                }

                var new_element = new HtmlRawText("");

                InnerElements.Enqueue(new_element);

                return new_element;
            }
            set
            {
                var existing_element = (HtmlRawText)InnerElements.FirstOrDefault(e => e.GetType() == typeof(HtmlRawText));

                if (existing_element != null)
                {
                    // When a text child already exists, only its text is replaced with the
                    // rendered text of value; value itself is not added to the queue.
                    existing_element.RawText = value.ToHtml();
                }
                else
                {
                    InnerElements.Enqueue(value);
                }
            }
        }

        private Dictionary<string, string> _Attributes;

        /// <summary>
        /// Filled from AttributesGetter on first access, so subclasses can seed defaults such as
        /// type or href; entries computed there are not recalculated on later reads.
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get
            {
                if (_Attributes == null)
                {
                    _Attributes = AttributesGetter();
                }

                return _Attributes;
            }
        }

        /// <summary>
        /// When false and there are no children, ToHtml closes the tag with a slash instead of
        /// writing an end tag.
        /// </summary>
        public bool RequiresClosingTag { get; set; } = true;

        public ConcurrentQueue<iHtmlElement> InnerElements { get; private set; } = new ConcurrentQueue<iHtmlElement>();

        #endregion

        #region METHODS
        /// <summary>
        /// Replaces the queue with a new one rather than emptying it, so a reference to the old
        /// queue taken earlier keeps its elements.
        /// </summary>
        public void ClearInnerElements()
        {
            InnerElements = new ConcurrentQueue<iHtmlElement>();
        }

        public abstract Dictionary<string, string> AttributesGetter();

        /// <summary>
        /// Sets the text rather than appending it: a second call replaces the first call's text.
        /// Returns the text child so callers can adjust it.
        /// </summary>
        public HtmlRawText AddInnerText(string rawText)
        {
            InnerText = rawText;

            return RawTextElement;
        }

        string InnerHtml()
        {
            StringBuilder result = new StringBuilder();

            // Iterates a snapshot of the queue and skips null entries; element children end their
            // output with a newline, raw text children do not.
            foreach (var element in InnerElements.ToArray())
            {
                if (element == null)
                {
                    continue;
                }

                result.Append(element.ToHtml());
            }

            return result.ToString();
        }

        public void AddAttribute(string key, string value)
        {
            Attributes[key] = value;
        }

        public bool HasClass(string className)
        {
            var classes = Classes();

            return classes.Contains(className);
        }

        /// <summary>
        /// Rewrites the whole class attribute from the parsed list, and a name already present is
        /// not added twice: class 'a b' plus b stays 'a b', plus c becomes 'a b c'.
        /// </summary>
        public void AddClass(string className)
        {
            var classes = Classes();

            if (classes.Contains(className) == false)
            {
                classes.Add(className);

                Attributes["class"] = classes.Join(" ");
            }
        }

        public void RemoveClass(string className)
        {
            var classes = Classes();

            if (classes.Contains(className))
            {
                classes.Remove(className);

                Attributes["class"] = classes.Join(" ");
            }
        }

        /// <summary>
        /// Returns a new list parsed from the class attribute on each call; changing that list does
        /// not touch the attribute until it is written back.
        /// </summary>
        public List<string> Classes()
        {
            if (Attributes.ContainsKey("class") == false)
            {
                return new List<string>();
            }

            return StringExtensions.ToList(Attributes["class"].Split(' '));
        }

        public void AddStyle(string prop, string value)
        {
            var styles = Styles();

            // Keys are stored lowercased and Styles lowercases them too, so RemoveStyle must be
            // given the lowercase name to find a match.
            styles[prop.ToLowerInvariant()] = value;

            SetStyles(styles);
        }

        public void RemoveStyle(string prop)
        {
            var styles = Styles();

            if (styles.ContainsKey(prop))
            {
                styles.Remove(prop);

                SetStyles(styles);
            }
        }

        /// <summary>
        /// Replaces the whole style attribute: each pair is written as key:value after stripping a
        /// trailing colon from the key and a trailing semicolon from the value, and pairs are
        /// joined through AddToList with a semicolon.
        /// </summary>
        public void SetStyles(Dictionary<string, string> styles)
        {
            string styleValue = "";

            foreach (var style in styles)
            {
                styleValue = styleValue.AddToList(style.Key.Trim().StripTrailing(":") + ":" + style.Value.Trim().StripTrailing(";"), ";");
            }

            Attributes["style"] = styleValue;
        }

        public Dictionary<string, string> Styles()
        {
            if (Attributes.ContainsKey("style") == false)
            {
                return new Dictionary<string, string>();
            }

            var result = new Dictionary<string, string>();

            var styles = Attributes["style"].Split(';').ToList();

            foreach (var style in styles)
            {
                // Splits at the first colon only, so values containing colons survive and entries
                // without a colon are dropped; 'Color: red; background:url(a:b)' gives color=red
                // and background=url(a:b).
                var pair = style.Trim().Split(new[] { ':' }, 2);

                if (pair.Length > 1)
                {
                    result[pair[0].Trim().ToLowerInvariant()] = pair[1].Trim();
                }
            }

            return result;
        }

        public virtual string ToHtml()
        {
            StringBuilder result = new StringBuilder("<" + ElementType + AttributesToHtml());

            // Children force an end tag even when RequiresClosingTag is false; a div with class x
            // and no children renders its start tag with class x, an end tag right after it, and a
            // newline.
            if (RequiresClosingTag || InnerElements.Count > 0)
            {
                result.Append(">" + InnerHtml() + "</" + ElementType + ">");
            }
            else
            {
                result.Append(" />");
            }

            return result.ToString() + System.Environment.NewLine;
        }

        private string AttributesToHtml()
        {
            StringBuilder result = new StringBuilder();

            foreach (var attribute in Attributes.ToArray())
            {
                result.Append(" " + AttributeToHtml(attribute));
            }

            return result.ToString();
        }

        private string AttributeToHtml(KeyValuePair<string, string> attribute)
        {
            // A null value renders the key alone as a bare attribute, which Option uses for
            // selected and Script for async.
            if (attribute.Value == null)
            {
                return attribute.Key;
            }

            // Double quotes inside a value are replaced by single quotes, so the closing double
            // quote is the only one in the attribute.
            return attribute.Key + "=\"" + attribute.Value.DoReplace("\"", "'") + "\"";
        }

        #endregion


        /// <summary>
        /// Returns an empty string when no placeholder attribute exists, so reading it does not add
        /// the attribute.
        /// </summary>
        public string Placeholder
        {
            get
            {
                return (Attributes.ContainsKey("placeholder")) ? Attributes["placeholder"] : "";
            }
            set
            {
                Attributes["placeholder"] = value;
            }
        }
    }
}
