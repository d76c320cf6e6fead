/*
 * String helpers for page output. They route resource paths through the remote resource endpoint,
 * wrap paths in link or script tags, turn HTML into plain text and build attribute strings.
 * Placeholder filling and URL coding are passed on to shared helpers. The CSS and JavaScript tag
 * builders first add the resource prefix, then wrap the path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selmelio.Core;
using HtmlAgilityPack;
using Selmelio.Database;
using Newtonsoft.Json;
using System.Web;

namespace Selmelio.Sitepages.CMS;

public static class WebsiteStringExtensions {
	public const string ImageResourcePathPrefix = "/remote/?action=resource-image&url=";
	public const string CssResourcePathPrefix = "/remote/?action=resource-css&url=";
	public const string JavascriptResourcePathPrefix = "/remote/?action=resource-js&url=";


	/// <summary>
	/// Adding the prefix is idempotent: "/img/a.png" becomes
	/// "/remote/?action=resource-image&amp;url=/img/a.png", and passing that result in again
	/// returns it unchanged. The CSS and script variants work the same way.
	/// </summary>
	public static string ToImageResourcePath(this string path) {
		if(path.StartsWith(ImageResourcePathPrefix)) return path;
		return ImageResourcePathPrefix + path;
	}
	public static string ToCssResourcePath(this string path) {
		if(path.StartsWith(CssResourcePathPrefix)) return path;
		return CssResourcePathPrefix + path;
	}
	public static string ToCssResourceLinkTag(this string path) {
		return path.ToCssResourcePath().ToCssLinkTag();
	}
	public static string ToCssLinkTag(this string path) {
		return "<link href=\"" + path + "\" rel=\"stylesheet\" />";
	}
	public static string ToJavascriptResourcePath(this string path) {
		if(path.StartsWith(JavascriptResourcePathPrefix)) return path;
		return JavascriptResourcePathPrefix + path;
	}
	public static string ToJavascriptResourceScriptTag(this string path) {
		return path.ToJavascriptResourcePath().ToJavascriptScriptTag();
	}
	public static string ToJavascriptScriptTag(this string url) {
		return "<script src=\"" + url + "\"></script>";
	}
	/// <summary>
	/// Line breaks are inserted as text before parsing: two after each closing paragraph tag and
	/// one for each br form. Without them, InnerText would run the paragraphs together.
	/// </summary>
	public static string StripHTML(this string html) {
		var doc = new HtmlDocument();
		string newLine = Environment.NewLine;
		html = html.DoReplace("</p>","</p>" + newLine + newLine).DoReplace("<br />",newLine).DoReplace("<br/>",newLine).DoReplace("<br>",newLine);
		doc.LoadHtml(html);
		return doc.DocumentNode.InnerText;
	}
	/// <summary>
	/// The query is materialised once, and each item renders itself with the same template, joined
	/// in order.
	/// </summary>
	public static string ToHtml(this IEnumerable<iOfItem> query, string itemTemplate) {
		var data = new StringBuilder();
		foreach(var item in query.ToArray()) {
			data.Append(item.ToHtml(itemTemplate));
		}
		return data.ToString();
	}
	public static string ConvertHtmlQuotes(this string value) {
		return value.DoReplace("\"", HtmlQuote);
	}
	public const string DoubleQuote = "\"";
	public const string HtmlQuote = "&quot;";
	/// <summary>
	/// A null dictionary gives an empty builder. Each pair becomes key="value" followed by a space,
	/// with double quotes in the value turned into &amp;quot;, so {title: say "hi"} gives
	/// title="say &amp;quot;hi&amp;quot;" .
	/// </summary>
	public static StringBuilder ToHtmlAttributes(this Dictionary<string,string> attributes){
		StringBuilder data = new StringBuilder();
		if(attributes == null) return data;
		foreach(var pair in attributes){
			data.Append($"{pair.Key}=\"{pair.Value.ConvertHtmlQuotes()}\" ");
		}
		return data;
	}
	/// <summary>
	/// Empty input returns String.Empty without reaching HttpUtility.
	/// </summary>
	public static string UrlEncode(this string url) {
		if(url.IsEmpty()) return String.Empty;
		return System.Web.HttpUtility.UrlEncode(url);
	}
	public static string UrlDecode(this string encodedUrl) {
		if(encodedUrl.IsEmpty()) return String.Empty;
		return System.Web.HttpUtility.UrlDecode(encodedUrl);
	}
	public static string ReplacePlaceholders(this string data, Selmelio.Database.Record dict) {
		return data.FillPlaceholders(dict.Data);
	}
	public static string ReplacePlaceholders(this string data, ConcurrentDictionary<string,string> dict) {
		return data.FillPlaceholders(dict);
	}
	public static string ReplacePlaceholders(this string data, Dictionary<string,string> dict) {
		return data.FillPlaceholders(dict);
	}

	public static StringBuilder ReplacePlaceholder(this StringBuilder data, string placeholder, string value) {
		return data.FillPlaceholder(placeholder,value);
	}
	public static string ReplacePlaceholder(this string data, string fPlaceholder, StringBuilder fValue) {
		return data.FillPlaceholder(fPlaceholder,fValue);
	}
	public static string ReplacePlaceholder(this string data, string placeHolder, Func<string> value) {
		return data.FillPlaceholder(placeHolder, value);
	}
	public static string ReplacePlaceholder(this string data, string placeholder, int value) {
		return data.FillPlaceholder(placeholder,value.ToString());
	}
	/// <summary>
	/// bool.ToString gives "True" or "False", which is lowercased here to "true" or "false".
	/// </summary>
	public static string ReplacePlaceholder(this string data, string placeholder, bool value) {
		return data.FillPlaceholder(placeholder,value.ToString().ToLower());
	}
	public static string ReplacePlaceholder(this string data, string placeholder, string value) {
		return data.FillPlaceholder(placeholder,value);
	}
}
