/*
 * Defines two Do-module field types: a TinyMCE rich-text field, which loads the TinyMCE script and
 * by default sends key-up events, and an UploadField that adds constructors over the Fields upload
 * field.
 */
using Selmelio.Core;
using Selmelio.Module.TinyMce;
using Selmelio.Sitepages.CMS;
using Selmelio.Sitepages.CMS.HtmlElements;
using Newtonsoft.Json;
using System;

namespace Selmelio.Module.Do {
    public class TinyMceField : InputField {
        public TinyMceField() {
            Type = InputFieldTypes.TinyMCE;
            base.JavascriptResources = new[] {"/functions/modules/tinymce/js/tinymce.js".ToJavascriptResourcePath()};
            SendKeyUpEvents = true;
        }

        public TinyMceField(string question, string variable) : this() {
            Question = question;
            Variable = variable;
            base.JavascriptResources = new[] { "/functions/modules/tinymce/js/tinymce.js".ToJavascriptResourcePath() };
            SendKeyUpEvents = true;
        }

        /// <summary>
        /// Serialized as tinymceOptions and starts as a new Configuration, so it is never null
        /// unless set so.
        /// </summary>
        [JsonProperty("tinymceOptions")]
        public Configuration TinyMceOptions { get; set; } = new Configuration();

        [JsonProperty("sendKeyUpEvents")]
        public bool SendKeyUpEvents { get; set; }

        /// <summary>
        /// Fluent switch that turns key-up events off and returns the same field.
        /// </summary>
        public TinyMceField NoKeyUpEvents() {
            SendKeyUpEvents = false;
            return this;
        }

    }

    public class UploadField : Selmelio.Module.Do.Fields.UploadField {
        public UploadField() { }
        /// <summary>
        /// Unlike the other constructors, this one sets Action to DefaultAction.
        /// </summary>
        public UploadField(string variable, string question) : base(variable, question) {
            this.Action = DefaultAction;
        }

        public UploadField(string action) : base(action) {
        }
    }
}
