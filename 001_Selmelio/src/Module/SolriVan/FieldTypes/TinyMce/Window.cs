/*
 * Builds and sends a standalone HTML window page for an editor field. Content is collected as HTML
 * snippets in Containers, and AddButton wraps a button in a paragraph. Html fills the window
 * template's body and title placeholders and caches the result, and Write sends it as text/html
 * and ends the request. Title and every container must be set before Html is first read, because
 * later changes are not picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmelio.Core;
using Selmelio.Sitepages.CMS;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.HtmlElements;
using Newtonsoft.Json;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins.Tables;
using System.Text;

namespace Selmelio.Module.SolriVan.FieldTypes.TinyMce
{
    public class Window
    {
        private const string WindowCssUrl = "/functions/modules/tinymce/css/window.css";
        private const string WindowJsUrl = "/functions/modules/tinymce/js/window.jsxx";

        private List<string> _Containers;
        private string _Template;
        private string _Html;
        private DICT _Data;

        public string Action
        {
            get;
        }
        public string Title
        {
            get;
            set;
        } = string.Empty;
        private Html ItemField
        {
            get;
        }
        public List<string> Containers
        {
            get
            {
                if (this._Containers == null)
                {
                    this._Containers = new List<string>();
                }

                return this._Containers;
            }
        }
        public string Template
        {
            get
            {
                if (this._Template == null)
                {
                    // Loaded from the site's resources on first read, unless a template was
                    // assigned before that.
                    this._Template = WEBSITE.RESOURCES.Text("/functions/modules/tinymce/templates/window.index.html");
                }

                return this._Template;
            }
            set
            {
                this._Template = value;
            }
        }
        public string Html
        {
            get
            {
                if (this._Html == null)
                {
                    // Built once and cached; assigning Html directly bypasses the template
                    // entirely.
                    this._Html = this.HtmlGetter();
                }

                return this._Html;
            }
            set
            {
                this._Html = value;
            }
        }
        private iWebsite WEBSITE
        {
            get;
        }
        private ArgyleFoxRequest Request
        {
            get;
        }

        /// <summary>
        /// The website comes from the field, so the field must already have one.
        /// </summary>
        public Window(Html itemField, ArgyleFoxRequest req)
        {
            this.ItemField = itemField;
            this.WEBSITE = this.ItemField.WEBSITE;
            this.Request = req;
            // The window action comes from the windowaction query value and is read once, at
            // construction.
            this.Action = this.Request.Q("windowaction");
        }

        public void Write()
        {
            this.Request.HttpContext.Response.ContentType = "text/html";
            this.Request.HttpContext.Response.Write(this.Html);
            this.Request.End();
        }

        private string HtmlGetter()
        {
            // The body is filled in before the title. For containers A and B, the body placeholder
            // becomes A, a newline, B and another newline.
            return this.Template.ReplacePlaceholder("body", this.Body()).ReplacePlaceholder("title", this.Title);
        }

        private string Body()
        {
            StringBuilder sb = new StringBuilder();

            foreach(string container in this.Containers)
            {
                sb.Append(container + Environment.NewLine);
            }

            return sb.ToString();
        }

        public DICT Data
        {
            get
            {
                // Created empty on first access, so callers never get null.
                if (this._Data == null)
                {
                    this._Data = new DICT();
                }

                return this._Data;
            }
        }

        public void AddButton(AButton button)
        {
            this.Containers.Add("<p>" + button.ToHtml() + "</p>");
        }
    }

}
