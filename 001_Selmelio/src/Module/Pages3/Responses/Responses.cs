/*
 * Defines response objects that each pass a fixed type name to the CMS base Response and carry the
 * payload for one client-side action: opening a modal, panel or toast, changing or removing DOM
 * elements, replacing HTML or setting the location hash. Modal and Panel take either raw HTML or a
 * structured Content object. Toast offers chained setters for its options. The local abstract
 * Response only forwards the type name to the CMS base class.
 */
using Selmelio.Core;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Newtonsoft.Json;

namespace Selmelio.Module.Pages3.Responses
{
   public class Modal : Response
   {
      /// <summary>
      /// Chains to the title-only constructor for the "Modal" type, so Html stays null when
      /// structured Content is supplied.
      /// </summary>
      public Modal(string title, Content.Content content, int width) : this(title)
      {
         Width = width;
         Content = content;
      }

      public Modal(string title, string content, int width) : this(title, content)
      {
         Width = width;
      }

      /// <summary>
      /// Stays 1000 when a constructor without a width is used.
      /// </summary>
      public int Width { get; set; } = 1000;

      public Modal(string title, string content) : base("Modal")
      {
         Title = title;
         Html = content;
      }

      public Modal(string title) : base("Modal")
      {
         Title = title;
      }

      public string Title { get; set; }
      public string Html { get; set; }
      public Content.Content Content { get; set; }
   }

   public class ModifyElement : Response
   {
      /// <summary>
      /// Starts with empty attribute and CSS maps, so callers and subclasses can fill them in
      /// later.
      /// </summary>
      public ModifyElement(string selectors) : this(selectors, new Dictionary<string, string>(), new Dictionary<string, string>())
      {
      }

      public ModifyElement(string[] selectors) : this(selectors, new Dictionary<string, string>(), new Dictionary<string, string>())
      {
      }

      /// <summary>
      /// Joins the selectors with commas into one CSS selector list. For example, [".a","#b"]
      /// becomes ".a,#b".
      /// </summary>
      public ModifyElement(string[] selectors, Dictionary<string, string> attributes, Dictionary<string, string> css) : this(selectors.Join(","), attributes, css)
      {
      }

      public ModifyElement(string selector, Dictionary<string, string> attributes, Dictionary<string, string> css) : base("ModifyElement")
      {
         Selector = selector;
         Attributes = attributes;
         Css = css;
      }

      /// <summary>
      /// Has no setter, so the selector is fixed once the object is constructed.
      /// </summary>
      public string Selector { get; }
      public Dictionary<string, string> Attributes { get; set; }
      public Dictionary<string, string> Css { get; set; }
   }

   public class ClosePanel : Response
   {
      public ClosePanel() : base("ClosePanel")
      {
      }
   }

   public class SetLocationHash : Response
   {
      public SetLocationHash(string hash) : base("SetLocationHash")
      {
         Hash = hash.Strip("#");
      }

      public string Hash { get; set; }
   }

   public class SwapBackgroundImage : ModifyElement
   {
      public SwapBackgroundImage(string[] selectors, string imageUrl) : this(selectors.Join(","), imageUrl)
      {
      }

      /// <summary>
      /// Replaces the empty maps from the base constructor. The raw URL goes into
      /// data-lazy-load-image, and the CSS value wraps it, so "/img/a.jpg" becomes
      /// "url(/img/a.jpg)". An empty URL gives an empty background-image value.
      /// </summary>
      public SwapBackgroundImage(string selector, string imageUrl) : base(selector)
      {
         Attributes = new Dictionary<string, string>
            {
               { "data-lazy-load-image", imageUrl }
            };

         var url = string.Empty;
         if (!imageUrl.IsEmpty())
         {
            url = $"url({imageUrl})";
         }

         Css = new Dictionary<string, string>
            {
               { "background-image", url }
            };
      }
   }

   public class Toast : Response
   {
      /// <summary>
      /// Defaults to 5 seconds with white text on a blue background.
      /// </summary>
      public int DelayInSeconds { get; set; } = 5;
      public string FontColor { get; set; } = "#FFFFFF";
      public string BackgroundColor { get; set; } = "#0094ff";


      public Toast(string title, string html) : base("Toast")
      {
         Title = title;
         Html = html;
      }

      public Toast(string html) : base("Toast")
      {
         Html = html;
      }

      public string Title { get; set; }
      public string ImageUrl { get; set; }
      public string Html { get; set; }
      /// <summary>
      /// Stays 0 unless it is set; neither constructor assigns it.
      /// </summary>
      public int Width { get; set; }

      /// <summary>
      /// Stays false until WithCallbackDelay is called.
      /// </summary>
      public bool DelayCallback { get; set; }
      public Toast WithCallbackDelay()
      {
         DelayCallback = true;
         return this;
      }

      public Toast AddImage(string imageUrl)
      {
         ImageUrl = imageUrl;
         return this;
      }

      public Toast SetDelay(int delayInSeconds)
      {
         DelayInSeconds = delayInSeconds;
         return this;
      }

      public Toast SetColors(string fontColor, string backgroundColor)
      {
         FontColor = fontColor;
         BackgroundColor = backgroundColor;
         return this;
      }
   }

   /// <summary>
   /// The JsonProperty attributes serialize width, subTitles, title, html and content under
   /// lowercase keys.
   /// </summary>
   public class Panel : Response
   {
      [JsonProperty("width")]
      public int Width { get; set; } = 1000;
      [JsonProperty("subTitles")]
      public List<string> SubTitles { get; set; } = new List<string>();

      public Panel(string title, Content.Content content, int width) : base("Panel")
      {
         Title = title;
         Content = content;
         Width = width;
      }

      /// <summary>
      /// Chains to the HTML constructor and then overrides the default width of 1000.
      /// </summary>
      public Panel(string title, string html, int width) : this(title, html)
      {
         Width = width;
      }

      public Panel(string title, string html) : base("Panel")
      {
         Title = title;
         Html = html;
      }

      [JsonProperty("title")]
      public string Title { get; set; }
      [JsonProperty("html")]
      public string Html { get; set; }

      [JsonProperty("content")]
      public Content.Content Content { get; set; }
   }

   public class RemoveDom : Response
   {
      /// <summary>
      /// Accepts any number of selectors as an array. The single-string overload wraps its argument
      /// in a one-element array.
      /// </summary>
      public RemoveDom(params string[] selectors) : base("RemoveDom")
      {
         Selectors = selectors;
      }

      public RemoveDom(string selector) : this(new string[] { selector })
      {
      }

      public string[] Selectors { get; set; }
   }

   /// <summary>
   /// Forwards the type name to the CMS base Response, which every response class here derives
   /// from.
   /// </summary>
   public abstract class Response : Selmelio.Sitepages.CMS.Views.ModelViews.Response
   {
      public Response(string type) : base(type)
      {
      }
   }

   public class SetHtml : Response
   {
      public SetHtml(string[] selectors, string html) : base("SetHtml")
      {
         Selectors = selectors;
         Html = html;
      }

      /// <summary>
      /// Wraps one selector in a one-element array so both constructors store the same shape.
      /// </summary>
      public SetHtml(string selector, string html) : this(new string[] { selector }, html)
      {
      }

      public string[] Selectors { get; set; }
      public string Html { get; set; }
   }
}
