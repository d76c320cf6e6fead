/*
 * TinyMCE-based rich text field. The constructor sets up lazy loading of the editor configuration:
 * it is fetched from the TinyMce module the first time TinyMceOptions is read, which happens
 * during serialization, and is then reused by this instance. Editor CSS is assembled in this
 * order: the template stylesheet, this instance's EditorCss, the output of every registered OnCss
 * hook, and the Pages module font styles. Saved values have comment wrappers removed from style
 * tags.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Module.Images;
using Selmelio.Module.Pages3;
using Selmelio.Module.TinyMce;
using Selmelio.Sitepages.CMS;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Text;

namespace Selmelio.Module.SolriVan.FieldTypes
{
    [FieldType(TYPE, "HTML Field (without uploading)")]
    public class Html : DatastoreItemField
    {
        public const string TYPE = "html";

        public string EditorCss { get; set; } = "";

        private StringBuilder BaseEditorCss()
        {
            var css = WEBSITE.RESOURCES.String("/functions/modules/tinymce/templates/editor.css");

            css.Append(this.EditorCss);

            foreach (var action in Hooks.OnCss)
            {
                // Hooks are static and shared by every Html field, so a hook added once affects
                // CSS for all instances; ConcurrentBag enumerates in no guaranteed order.
                action.Invoke(this, css);
            }

            return css;
        }

        public Html(DatastoreItem item, DatastoreField field) : base(item, field)
        {
            DomType = TYPE;
            
            this.DoType = InputFieldTypes.TinyMce;

            // Deferred so the TinyMCE module is queried only when options are needed;
            // TinyMceOptionsGetter is virtual, so subclasses can supply another configuration.
            this._TinyMceOptions = ApplicationExtensions.GetLazy(TinyMceOptionsGetter);
        }

        public override bool Update(DatastoreItemUpdateRequest request, out string errorMessage)
        {
            /* This does editor specific cleanup. Only the editor knows what to clean and how? */
            request.FinalValue = request.RequestedValue
                .DoReplace(@"<style><!--", @"<style>")
                .DoReplace(@"--></style>", @"</style>");


            return base.Update(request, out errorMessage);
        }

        public override void OnSerializable(Serializable data)
        {
            // Only the TinyMCE options are added here; this override does not set data.Value.
            data.TinyMceOptions = this.TinyMceOptions;
        }

        private readonly System.Lazy<Configuration> _TinyMceOptions;
     
        public Configuration TinyMceOptions
        {
            get => _TinyMceOptions.Value;
        }
     
        public virtual Configuration TinyMceOptionsGetter()
        {
            var config = Selmelio.Module.TinyMce.APIExtensions.TinyMceAPI(this.WEBSITE).DatastoreFieldConfiguration;
            // Applies this field's "maximumwords" setting from its custom data on top of the
            // module-wide configuration.
            config.CustomOptions.MaximumWords = this.Field.CustomData.Get<int>("maximumwords");
            return config;
        }

        public override string HtmlEditorCss()
        {
            var pagesApi = Selmelio.Module.Pages3.APIExtensions.PagesAPI(WEBSITE);
            // Font styles go last, after the hook output.
            return this.BaseEditorCss().Append(pagesApi.FontStyles.ToCss()).ToString();
        }


        public void TinyMceWindowTo(ArgyleFoxRequest req)
        {
            var window = new TinyMce.Window(this, req);
            window.Write();
        }

        public static class Hooks
        {
            /// <summary>
            /// Static hooks let other modules add CSS to every Html editor; each action receives
            /// the field and the builder to append to.
            /// </summary>
            public static ConcurrentBag<Action<Html, StringBuilder>> OnCss { get; } = new ConcurrentBag<Action<Html, StringBuilder>>();
        }
    }
}
