/*
 * Upload input that serializes the endpoint Action, extra QueryString entries, a
 * close-after-upload flag and a multiple-files flag. It also registers the jQuery file upload
 * script as a JavaScript resource.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Fields
{
	public class UploadField : InputField
	{
		/// <summary>
		/// Uses DefaultAction and sets no variable or question.
		/// </summary>
		public UploadField() : this( DefaultAction ) { }
        public UploadField( string variable, string question ) 
            : base( InputFieldTypes.Upload, variable, question ) 
        {
            Action = DefaultAction;
            JavascriptResources = new[]{
		        "/functions/modules/pages3/js/jquery.fileupload.js".ToJavascriptResourcePath()
            };
        }

        /// <summary>
        /// Sets Type directly instead of going through the base constructor used by the variable
        /// overload, leaving variable and question unset.
        /// </summary>
        public UploadField( string action )
		{
			Action = action;
            Type = InputFieldTypes.Upload;
            JavascriptResources = new[]{
		        "/functions/modules/pages3/js/jquery.fileupload.js".ToJavascriptResourcePath()
            };
        }
        
		[JsonProperty("action")]
		public string Action { get; set; } = string.Empty;
		
		/// <summary>
		/// Get-only but mutable: callers add entries to this dictionary rather than replace it.
		/// </summary>
		[JsonProperty("queryString")]
		public Dictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
		
		public const string DefaultAction = "do-upload";

		[JsonProperty("closeAfter")]
		public bool CloseAfterUpload { get; set; }

		[JsonProperty("isMultiple")]
		public bool IsMultiple { get; set; }
	}

}
