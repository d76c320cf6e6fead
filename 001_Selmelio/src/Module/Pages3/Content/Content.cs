/*
 * Defines a serializable content model. A Content holds a list of ContentElement objects, its own
 * attribute map and a ContentProperties record with the item type, item id and a maximum width.
 * Each element records a Type string, which defaults to its runtime type name. Button is a fluent
 * builder: every With…/As… method changes its attribute map, its style object or its CSS variables
 * and returns the same instance, so calls can be chained before ToHtml renders an anchor tag from
 * that state. Cell and TextCell evaluate a column's getters against one item when they are built.
 */
using System.Text;
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS.HtmlStyles;

namespace Selmelio.Module.Pages3.Content;

public class Content : iSerializable
{
   public List<ContentElement> Elements { get; set; } = new List<ContentElement>();
   public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

   /// <summary>
   /// Default properties: an empty ItemType, an ItemId of 0 and a MaxWidth of 1000.
   /// </summary>
   public Content()
   {
      Properties = new ContentProperties();
   }

   public Content(string itemType, int itemId)
   {
      Properties = new ContentProperties(itemType, itemId);
   }

   public ContentProperties Properties { get; set; }
}

public class ContentProperties
{
   public string ItemType { get; set; } = string.Empty;
   /// <summary>
   /// Stays 1000 unless it is set; neither constructor changes it.
   /// </summary>
   public int MaxWidth { get; set; } = 1000;

   public ContentProperties()
   {
   }

   public ContentProperties(string itemType, int itemId)
   {
      ItemType = itemType;
      ItemId = itemId;
   }

   public int ItemId { get; set; }
}

public abstract class ContentElement : iSerializable
{
   public Dictionary<string, string> Attributes
   {
      get;
      set;
   } = new Dictionary<string, string>();

   /// <summary>
   /// Lets a caller set Type to any string instead of the runtime type name.
   /// </summary>
   public ContentElement(string type)
   {
      Type = type;
   }

   /// <summary>
   /// Stores the full runtime type name. Subclasses whose constructors call this one implicitly,
   /// such as Accordion or Div, record their own namespace-qualified name rather than
   /// ContentElement's.
   /// </summary>
   public ContentElement()
   {
      Type = GetType().FullName;
   }

   public string Type { get; set; }
   /// <summary>
   /// Child elements start as null, unlike Attributes, which starts as an empty map.
   /// </summary>
   public ContentElement[] Elements { get; set; }
}

public class Accordion : ContentElement
{
   public AccordionSection[] Sections { get; set; }

   public Accordion()
   {
   }
}

public class AccordionSection : iSerializable
{
   public AccordionSection(string label, ContentElement[] elements)
   {
      Label = label;
      Elements = elements;
   }

   public string Label { get; set; }
   public ContentElement[] Elements { get; set; }
}

public class Button : iSerializable
{
   public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

   /// <summary>
   /// Left out of JSON; its CSS reaches the serialized output only through the Css property.
   /// </summary>
   [JsonIgnore]
   public Element Style { get; set; }
      = new Element();

   public Dictionary<string, string> CssVariables { get; set; } = new Dictionary<string, string>();

   public Button()
   {
   }

   public Button(string label, string icon)
   {
      Label = label;
      Icon = icon;
   }

   public string Label { get; set; }
   public string Icon { get; set; }
   /// <summary>
   /// Turns each variable into a custom property. For example, {"size":"40"} becomes "--size:40;".
   /// A null or empty map gives an empty string.
   /// </summary>
   private string CssVariablesToCss()
   {
      if (CssVariables == null || CssVariables.Count == 0)
      {
         return string.Empty;
      }

      StringBuilder str = new System.Text.StringBuilder();
      foreach (var cssVariable in CssVariables)
      {
         str.Append($"--{cssVariable.Key}:{cssVariable.Value};");
      }

      return str.ToString();
   }

   /// <summary>
   /// Combines the style's own CSS with the custom properties. It has no JsonIgnore, so the
   /// combined string is serialized.
   /// </summary>
   public string Css
   {
      get
      {
         return Style.ToCss() + CssVariablesToCss();
      }
   }

   [JsonIgnore]
   private ButtonTypes __Type { get; set; }

   /// <summary>
   /// The setter also writes the enum's ToName value into the data-type attribute, so the attribute
   /// follows every change made through Type or AsType.
   /// </summary>
   [JsonIgnore]
   public ButtonTypes Type
   {
      get { return __Type; }
      set
      {
         __Type = value;
         EnsureAttributes();
         Attributes["data-type"] = value.ToName();
      }
   }

   /// <summary>
   /// Serializes the enum under the JSON key "Type" as its ToName string, because Type itself is
   /// ignored.
   /// </summary>
   [JsonProperty("Type")]
   public string _Type
   {
      get
      {
         return Type.ToName();
      }
   }

   /// <summary>
   /// Splits the existing class list on single spaces and skips the name if it is already present.
   /// For example, "btn primary" plus "large" becomes "btn primary large", while adding "primary"
   /// leaves it unchanged.
   /// </summary>
   public Button AddClass(string className)
   {
      EnsureAttributes();
      if (Attributes.ContainsKey("class"))
      {
         if (Attributes["class"].Split(' ').Contains(className))
         {
            // dude, already there
            return this;
         }
      }

      if (Attributes.TryGetValue("class", out var existingClassNames))
      {
         Attributes["class"] = existingClassNames + " " + className;
      }
      else
      {
         Attributes["class"] = className;
      }

      return this;
   }

   public Button AsType(ButtonTypes buttonType)
   {
      Type = buttonType;
      return this;
   }

   public Button AsToggle()
   {
      EnsureAttributes();
      Attributes["data-toggle-button"] = "true";
      return this;
   }

   /// <summary>
   /// Sets the same data-circle-button attribute as the parameterless AsCircle.
   /// </summary>
   public Button AsCircleIcon()
   {
      EnsureAttributes();
      Attributes["data-circle-button"] = "true";
      return this;
   }

   public Button AsCircle()
   {
      EnsureAttributes();
      Attributes["data-circle-button"] = "true";
      return this;
   }

   /// <summary>
   /// Also records the size as a CSS variable. For example, a size of 40 adds "--size:40;" to the
   /// rendered style.
   /// </summary>
   public Button AsCircle(int size)
   {
      AsCircle();
      WithCssVariable("size", size.ToString());
      return this;
   }

   /// <summary>
   /// Overwrites any variable that already has the same key.
   /// </summary>
   public Button WithCssVariable(string key, string value)
   {
      CssVariables[key] = value;
      return this;
   }

   /// <summary>
   /// Clears the label, so ToHtml writes no span, and marks the absence with
   /// data-with-label="false".
   /// </summary>
   public Button NoLabel()
   {
      Label = null;
      WithAttribute("data-with-label", "false");
      return this;
   }

   /// <summary>
   /// Clears the icon, so ToHtml writes no icon element, and marks the absence with
   /// data-with-icon="false".
   /// </summary>
   public Button NoIcon()
   {
      Icon = null;
      WithAttribute("data-with-icon", "false");
      return this;
   }

   public Button WithIcon(string icon)
   {
      Icon = icon;
      return this;
   }

   public Button WithLabel(string label)
   {
      Label = label;
      return this;
   }

   public Button WithFontColor(string color)
   {
      Style.FontColor = color;
      return this;
   }

   public Button WithOpacity(double opacity)
   {
      Style.Opacity = opacity;
      return this;
   }

   /// <summary>
   /// An empty URL leaves the style unchanged. Otherwise the image is set to cover and centre
   /// without repeating.
   /// </summary>
   public Button WithBackgroundImage(string imageUrl)
   {
      if (!imageUrl.IsEmpty())
      {
         Style.BackgroundImage = imageUrl;
         Style.BackgroundSize = "cover";
         Style.BackgroundRepeat = "no-repeat";
         Style.BackgroundPosition = "center center";
      }
      return this;
   }

   public Button WithAttribute(string key, int value)
   {
      return WithAttribute(key, value.ToString());
   }

   /// <summary>
   /// Lowercases the value because bool.ToString yields "True" or "False", which becomes "true" or
   /// "false".
   /// </summary>
   public Button WithAttribute(string key, bool value)
   {
      return WithAttribute(key, value.ToString().ToLower());
   }

   public Button WithAttribute(string key, string value)
   {
      EnsureAttributes();
      Attributes[key] = value;
      return this;
   }

   /// <summary>
   /// Prefixes each key with "data-" and overwrites existing entries. For example, {"page":"2"}
   /// becomes data-page="2".
   /// </summary>
   public Button WithQueryString(Dictionary<string, string> queryString)
   {
      EnsureAttributes();
      foreach (var nv in queryString)
      {
         Attributes["data-" + nv.Key] = nv.Value;
      }
      return this;
   }

   public Button WithItemId(int itemId)
   {
      return WithItemId(itemId.ToString());
   }

   public Button WithItemId(string itemId)
   {
      EnsureAttributes();
      Attributes["data-item-id"] = itemId;
      return this;
   }

   /// <summary>
   /// Recreates Style if it is null before assigning both colours.
   /// </summary>
   public Button WithColor(string foregroundColor, string backgroundColor)
   {
      EnsureStyle();
      Style.BackgroundColor = backgroundColor;
      Style.FontColor = foregroundColor;
      return this;
   }

   /// <summary>
   /// Renders an unauthorized button at 0.25 opacity. An authorized call leaves any earlier opacity
   /// as it is.
   /// </summary>
   public Button SetAuthorization(bool isAuthorized)
   {
      if (!isAuthorized)
      {
         WithOpacity(0.25);
      }
      return this;
   }

   private void EnsureStyle()
   {
      if (Style == null)
      {
         Style = new Element();
      }
   }

   /// <summary>
   /// Also recreates the CSS-variable map, so callers that change either map can rely on both being
   /// non-null.
   /// </summary>
   private void EnsureAttributes()
   {
      if (Attributes == null)
      {
         Attributes = new Dictionary<string, string>();
      }

      if (CssVariables == null)
      {
         CssVariables = new Dictionary<string, string>();
      }
   }

   /// <summary>
   /// Writes the id, the action key and requiresInput as a lowercase "true" or "false".
   /// </summary>
   public Button AsAction(int id, string actionKey, bool requiresInput)
   {
      EnsureAttributes();
      Attributes["data-id"] = id.ToString();
      Attributes["data-action"] = actionKey;
      Attributes["data-requires-input"] = requiresInput.ToString().ToLower();
      return this;
   }

   public Button Disable()
   {
      Attributes["data-enabled"] = "false";
      return this;
   }

   /// <summary>
   /// Writes the attributes in map order with double quotes escaped, then data-type and then a
   /// style attribute only when Css is non-empty. It follows with a Font Awesome icon and a label
   /// span when each is set. For example, with icon "edit", label "Edit" and no attributes or
   /// style, the result is &lt;a data-type="…"&gt;&lt;i class="fa
   /// fa-edit"&gt;&lt;/i&gt;&lt;span&gt;Edit&lt;/span&gt;&lt;/a&gt;.
   /// </summary>
   public virtual string ToHtml()
   {
      StringBuilder str = new System.Text.StringBuilder("<a");

      if (Attributes != null)
      {
         foreach (var attribute in Attributes)
         {
            // Double quotes in attribute values are escaped as &quot; so that a value cannot end
            // the attribute early.
            str.Append($" {attribute.Key}=\"{attribute.Value.DoReplace("\"", "&quot;")}\"");
         }
      }

      str.Append($" data-type=\"{Type.ToName()}\"");

      if (!Css.IsEmpty())
      {
         str.Append($" style=\"{Css}\"");
      }
      str.Append(">");

      if (!Icon.IsEmpty())
      {
         str.Append($"<i class=\"fa fa-{Icon}\"></i>");
      }

      if (!Label.IsEmpty())
      {
         str.Append($"<span>{Label}</span>");
      }

      str.Append("</a>");

      return str.ToString();
   }
}

public class HelpButton : iSerializable
{
   public HelpButton()
   {
   }

   public HelpButton(string helpContent)
   {
      Content = helpContent;
   }

   /// <summary>
   /// Defaults to the "question-circle-o" icon name until it is set.
   /// </summary>
   public string Icon { get; set; } = "question-circle-o";
   public string Content { get; set; }
}

public class A : ContentElement
{
   public A(string html)
   {
      Html = html;
   }

   public string Html { get; set; }
}

public class Div : ContentElement
{
   public Div()
   {
   }

   public Div(string html)
   {
      Html = html;
   }

   public string Html { get; set; }
}

/// <summary>
/// Number is the heading level exactly as the caller passes it.
/// </summary>
public class H : ContentElement
{
   public H(int hNumber, string html)
   {
      Number = hNumber;
      Html = html;
   }

   public int Number { get; set; }
   public string Html { get; set; }
}

public class Span : ContentElement
{
   public Span(string html)
   {
      Html = html;
   }

   public string Html { get; set; }
}

public class Field : ContentElement
{
   /// <summary>
   /// Builds a Select input whose options come from the enum's label dictionary, ordered by the
   /// dictionary's values. AddOption receives each value first and the key's string form second.
   /// </summary>
   public static Field New<T>(string question, string variable) where T : Enum
   {
      var field = new Module.Do.InputField
      {
         Question = question,
         Variable = variable,
         Type = Module.Do.InputFieldTypes.Select
      };

      var dictionary = StringExtensions.ToEnumLabelDictionary<T>();
      foreach (var item in dictionary.OrderBy(i => i.Value))
      {
         field.AddOption(item.Value, item.Key.ToString());
      }

      return new Field(field);
   }

   /// <summary>
   /// Wraps the question, variable, input type and current value into a new InputField.
   /// </summary>
   public Field(string question, string variable, InputFieldTypes type, string currentValue) : this(new Module.Do.InputField
   {
      Question = question,
      Variable = variable,
      Type = type,
      Value = currentValue
   })
   {
   }

   /// <summary>
   /// The submit method is Post unless it is set.
   /// </summary>
   public Module.Do.Input.Types Method { get; set; } = Module.Do.Input.Types.Post;
   public Field(Module.Do.InputField inputField)
   {
      InputField = inputField;
   }

   public string Action { get; set; }
   public Module.Do.InputField InputField { get; set; }
}

public class UploadField : Field
{
   /// <summary>
   /// Passes a Module.Do.UploadField to the base constructor instead of a plain InputField.
   /// </summary>
   public UploadField(string question, string variable) : base(new Module.Do.UploadField
   {
      Question = question,
      Variable = variable
   })
   {
   }
}

public class Form : ContentElement
{
   public Form(Module.Do.Input form, string submitAction)
   {
      Data = form;
      SubmitAction = submitAction;
   }

   public Form(Module.Do.PanelInput form, string submitAction)
   {
      Data = form;
      SubmitAction = submitAction;
   }

   public Module.Do.Input Data { get; set; }
   public string SubmitAction { get; set; }
}

public class EditorLink : ContentElement
{
   /// <summary>
   /// Takes the spid from the item's GetSpid and the id from its Id.
   /// </summary>
   public EditorLink(OfItem item) : this(item.GetSpid(), item.Id)
   {
   }

   public EditorLink(string spid, int id) : base()
   {
      Spid = spid;
      Id = id;
   }

   public string Spid { get; set; }
   public int Id { get; set; }
}

public class ProgressBar : ContentElement
{
   public ProgressBarItem[] Items { get; set; }

   public ProgressBar()
   {
   }
}

public class ProgressBarItem : iSerializable
{
   public ProgressBarItem()
   {
   }

   public ProgressBarItem(string label, string description, bool isCompleted)
   {
      Label = label;
      Description = description;
      IsCompleted = isCompleted;
   }

   public string Label { get; set; }
   public string Description { get; set; }
   public bool IsCompleted { get; set; }
}

public class CellFilter<T> : iSerializable where T : class
{
   public CellFilter()
   {
   }

   public CellFilter(string label, Func<T, string> valueGetter)
   {

      Label = label;
      ValueGetter = valueGetter;
   }

   public string Label { get; set; }
   public Func<T, string> ValueGetter { get; set; }
}

public class Cell<T> : iSerializable where T : class
{
   public Cell()
   {
   }

   /// <summary>
   /// Evaluates the column's getters once for this item. The filter and toggle getters are
   /// optional, and each leaves its property null when it is missing.
   /// </summary>
   public Cell(Column<T> column, T item)
   {
      Column = column;
      AdditionalLinks = column.GetAdditionalLinks(item);
      FilterValue = column.Filter?.ValueGetter?.Invoke(item);
      ToggleContent = column?.ToggleContentGetter?.Invoke(item);

      _ = column.HelpObjectIdGetter;
      Attributes = GetAttributes(column, item);
   }

   public Column<T> Column { get; set; }
   public Cell<T>[] AdditionalLinks { get; set; }
   public string FilterValue { get; set; }
   public string ToggleContent { get; set; }

   public Dictionary<string, string> Attributes { get; set; }

   /// <summary>
   /// Returns null when the column defines no cell attributes. Otherwise it calls each getter with
   /// the item, so {"data-id": i =&gt; …} yields one concrete data-id value per cell.
   /// </summary>
   private static Dictionary<string, string> GetAttributes(Column<T> column, T item)
   {
      if (column.CellAttributes == null)
      {
         return null;
      }

      var dict = new Dictionary<string, string>();
      foreach (var entry in column.CellAttributes)
      {
         dict[entry.Key] = entry.Value.Invoke(item);
      }

      return dict;
   }
}

public class TextCell<T> : Cell<T> where T : class
{
   public TextCell()
   {
   }

   /// <summary>
   /// Reads the display value after the base constructor has filled in the links, the filter and
   /// the attributes.
   /// </summary>
   public TextCell(Column<T> column, T item) : base(column, item)
   {
      Value = column.GetValue(item);
   }

   public string Value { get; set; }
}
