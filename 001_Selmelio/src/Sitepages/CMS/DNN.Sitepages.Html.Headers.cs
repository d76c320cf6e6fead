/*
 * Collects the stylesheet links, script tags and meta tags for a page head in insertion order,
 * with Prepend variants inserting at the front, and renders them to HTML. Elements marked
 * IsIncludedInCompile are rendered by ToHtml but left out by ToProductionHtml, and the script list
 * also exposes them through Compileables. The script collection skips duplicate URLs and keeps a
 * jQuery script apart from the list, which ToHtml renders first. The stylesheet and meta string
 * overloads do not check for duplicates.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Reflection;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Dynamic;
using System.Linq;

using Selmelio.Core;
using Selmelio.Sitepages.CMS.HtmlElements;
using Selmelio.Module.Pages3;

namespace Selmelio.Sitepages.CMS
{
	/// <summary>
	/// Holds only the website reference.
	/// </summary>
	public class HtmlHeaders
	{
		public iWebsite WEBSITE {get;}


		public HtmlHeaders(iWebsite website)
		{
			this.WEBSITE = website;
		}
	}


	public class HtmlHeadersCss
	{
		private iWebsite WEBSITE {get;}


		public HtmlHeadersCss(iWebsite website)
		{
			this.WEBSITE = website;
		}


		private List<Link> Elements = new List<Link>();


		public void Add(Link element)
		{
			this.Elements.Add(element);
		}
		private Link GetElement(string url)
		{
			return new Link(this.WEBSITE, url);
		}


		public Link Add(string url)
		{
			Link Element = this.GetElement(url);
			this.Elements.Add(Element);

			return Element;
		}
		public Link Prepend(string url)
		{
			Link Element = this.GetElement(url);
			this.Elements.Insert(0, Element);

			return Element;
		}



		/// <summary>
		/// Marks the link as a resource included in compile, so ToProductionHtml leaves it out.
		/// </summary>
		public Link AddResource(string url)
		{
			Link Element = this.GetElement(url);
			Element.IsResource = true;
			Element.IsIncludedInCompile = true;

			this.Elements.Add(Element);

			return Element;
		}
		/// <summary>
		/// Builds on AddResource and flags the link as Sass; PrependSassResource does the same from
		/// the front.
		/// </summary>
		public Link AddSassResource(string url)
		{
			Link element = this.AddResource(url);
			element.IsSass = true;
			element.IsIncludedInCompile = true;
			
			return element;
		}
		public Link PrependSassResource(string url)
		{
			Link element = this.PrependResource(url);
			element.IsSass = true;
			element.IsIncludedInCompile = true;
			
			return element;
		}
		public Link PrependResource(string url)
		{
			Link element = this.GetElement(url);
			element.IsResource = true;
			element.IsIncludedInCompile = true;

			this.Elements.Insert(0, element);

			return element;
		}



		public string ToHtml()
		{
			var output = new StringBuilder();

			foreach (var element in this.Elements)
				output.Append(element.ToHtml());

			return output.ToString();
		}
		public string ToProductionHtml()
		{
			var output = new StringBuilder();

			foreach (var element in this.Elements.Where(i => !i.IsIncludedInCompile))
				output.Append(element.ToHtml());

			return output.ToString();
		}
	}


	public class HtmlHeadersJavascripts
	{
		private iWebsite WEBSITE {get;}


		public HtmlHeadersJavascripts(iWebsite website)
		{
			this.WEBSITE = website;
		}


		private List<Script> Elements = new List<Script>();


		/// <summary>
		/// Kept outside Elements. The first SetJqueryResourceTo call creates it as a
		/// compile-included resource, and later calls only change its Url, so at most one jQuery
		/// script exists.
		/// </summary>
		private Script _CurrentJquery;
		public void SetJqueryResourceTo(string resourcePath)
		{
			if (this._CurrentJquery == null)
			{
				this._CurrentJquery = this.GetElement(resourcePath, false);
				_CurrentJquery.IsResource = true;
				_CurrentJquery.IsIncludedInCompile = true;
			}
			else
				this._CurrentJquery.Url = resourcePath;
		}


		/// <summary>
		/// Skips an element whose Url is already listed, so the first element added for a URL keeps
		/// its place; Insert applies the same rule.
		/// </summary>
		public void Add(Script element)
		{
			if (!this.Elements.Any(e => e.Url == element.Url))
				this.Elements.Add(element);
		}
		public void Insert(int index, Script element)
		{
			if (!this.Elements.Any(e => e.Url == element.Url))
				this.Elements.Insert(index, element);
		}


		/// <summary>
		/// Returns the existing element for a URL that is already listed, so the callers below
		/// change that element and their own Add or Insert does nothing. For example, Add("a.js")
		/// then AddResource("a.js") leaves one element, now a resource. Add("a.js", true) after
		/// Add("a.js") keeps it non-async, and Prepend of a listed URL does not move it.
		/// </summary>
		private Script GetElement(string url, bool isAsync)
		{
			Script found = this.Elements.FirstOrDefault(el => el.Url == url);
			if (found != null)
				return found;

			return new Script(this.WEBSITE, url, isAsync);
		}


		public Script Add(string url)
		{
			Script Element = this.GetElement(url, false);
			this.Add(Element);

			return Element;
		}
		public Script Add(string url, bool isAsync)
		{
			Script Element = this.GetElement(url, isAsync);
			this.Add(Element);

			return Element;
		}
		public Script AddResource(string url)
		{
			Script Element = this.GetElement(url, false);
			Element.IsResource = true;
			Element.IsIncludedInCompile = true;
			
			this.Add(Element);

			return Element;
		}
		/// <summary>
		/// Sets Contents to the given javascript under the virtual path, with the same duplicate
		/// rule as the other overloads.
		/// </summary>
		public Script AddResource(string virtualPath, string javascript)
		{
			var Element = this.GetElement(virtualPath, false);
			Element.IsResource = true;
			Element.IsIncludedInCompile = true;
			Element.Contents = javascript;
			
			this.Add(Element);
			
			return Element;
		}
		public Script PrependResource(string url)
		{
			Script Element = this.GetElement(url, false);
			Element.IsResource = true;
			Element.IsIncludedInCompile = true;

			this.Insert(0, Element);

			return Element;
		}
		public Script Prepend(string url)
		{
			Script Element = this.GetElement(url, false);
			this.Insert(0, Element);

			return Element;
		}
		public Script Prepend(string url, bool isAsync)
		{
			Script Element = this.GetElement(url, isAsync);
			this.Insert(0, Element);

			return Element;
		}



		public string ToHtml()
		{
			var output = new StringBuilder();

			if (this._CurrentJquery != null)
				output.Append(this._CurrentJquery.ToHtml());

			// do it like this because there could be a clear event
			foreach (Script element in this.Elements.ToArray())
				output.Append(element.ToHtml());


			// Each compilable hook returns script text. The outputs are joined into one inline
			// script tag, which is added only when something was produced.
			var javascriptsString = new StringBuilder();
			foreach (var hook in Selmelio.Module.Pages3.JavascriptCompiler.Hooks.Compilables.ToArray())
				javascriptsString.Append(hook());
			

			if (!javascriptsString.IsEmpty())
				output.Append($"<script type=\"text/javascript\">{javascriptsString}</script>");


			return output.ToString();
		}

		/// <summary>
		/// Renders neither the jQuery script, the compile-included elements nor the hook output.
		/// </summary>
		public string ToProductionHtml() // if it's production don't include resources
		{
			var output = new StringBuilder();

			foreach (Script element in this.Elements.ToArray())
				if (!element.IsIncludedInCompile)
					output.Append(element.ToHtml());

			return output.ToString();
		}


		/// <summary>
		/// Maps each URL to its async flag, with jQuery first; a later entry with the same URL
		/// overwrites the earlier one.
		/// </summary>
		public DICT ToDict()
		{
            DICT dict = new DICT();

			if (this._CurrentJquery != null)
				dict[this._CurrentJquery.Url] = this._CurrentJquery.IsAsync;

			foreach (Script element in this.Elements.ToArray())
				dict[element.Url] = element.IsAsync;

			return dict;
		}


		/// <summary>
		/// jQuery comes first whenever it is set, followed by the compile-included list elements in
		/// order.
		/// </summary>
		public List<Script> Compileables()
		{
			List<Script> Compileables = new List<Script>();

			if (this._CurrentJquery != null)
				Compileables.Add(this._CurrentJquery);

			// do it like this because there could be a clear event
			foreach (Script element in this.Elements.ToArray())
				if (element.IsIncludedInCompile)
					Compileables.Add(element);

			return Compileables;
		}
	}


	public class HtmlHeadersMetaTags
	{
		private List<HtmlElements.Meta> Elements {get;} = new List<HtmlElements.Meta>();


		/// <summary>
		/// Uses List.Contains, so duplicate detection depends on how Meta defines equality. The
		/// string overloads below always append.
		/// </summary>
		public void Add(HtmlElements.Meta element)
		{
			if (!this.Elements.Contains(element))
				this.Elements.Add(element);
		}
		private HtmlElements.Meta GetElement(string key, string value)
		{
			return new HtmlElements.Meta(key, value);
		}
		private HtmlElements.Meta GetElement(string key1, string value1, string key2, string value2)
		{
			return new HtmlElements.Meta(key1, value1, key2, value2);
		}


		/// <summary>
		/// Returns this so calls can be chained, as in Add(a, b).Add(c, d).
		/// </summary>
		public HtmlHeadersMetaTags Add(string key, string value)
		{
			HtmlElements.Meta Element = this.GetElement(key, value);
			this.Elements.Add(Element);

			return this;
		}
		public HtmlHeadersMetaTags Add(string key1, string value1, string key2, string value2)
		{
			HtmlElements.Meta Element = this.GetElement(key1, value1, key2, value2);
			this.Elements.Add(Element);

			return this;
		}


		public HtmlHeadersMetaTags Prepend(string key, string value)
		{
			HtmlElements.Meta Element = this.GetElement(key, value);
			this.Elements.Insert(0, Element);

			return this;
		}
		public HtmlHeadersMetaTags Prepend(string key1, string value1, string key2, string value2)
		{
			HtmlElements.Meta Element = this.GetElement(key1, value1, key2, value2);
			this.Elements.Insert(0, Element);

			return this;
		}



		public string ToHtml()
		{
			var output = new StringBuilder();

			foreach (var element in this.Elements)
				output.Append(element.ToHtml());

			return output.ToString();
		}


		/// <summary>
		/// Pushes each tag's rendered HTML into the dictionary in list order.
		/// </summary>
		public DICT ToDict()
		{
			var dict = new DICT(true);

			foreach (HtmlElements.Meta element in this.Elements)
				dict.Push(element.ToHtml());

			return dict;
		}
	}
}
