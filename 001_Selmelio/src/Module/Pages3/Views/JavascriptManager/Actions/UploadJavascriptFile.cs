/*
 * Button action that adds a Javascript file record from a submitted form. Input supplies the
 * create form from JavascriptFile.Model. OnRequest passes the posted request back through the same
 * model's ReceiveInput and hands the parsed object to API.JavascriptFiles.Create.
 */
using Selmelio.Module.Do;
using Selmelio.Module.Pages3.Views.PageManager.Actions;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using Selmelio.Module.Attributes;
using Selmelio.Module.SolriVan;
using Selmelio.Module.Pages3.Views.JavascriptManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager.Tabs;
using Selmelio.Module.Pages3.Views.PageManager;


namespace Selmelio.Module.Pages3.Views.JavascriptManager.Actions
{
    /////////////////////////////////////////////////////////////////////
    public class UploadJavascriptFile : PluginViewAction
    {
        public const string ACTION = "UploadJavascriptFile";
        public const string LABEL = "Add a Javascript File";

        private Selmelio.Module.Pages3.API API => WEBSITE.PagesAPI();

        /////////////////////////////////////////////////////////////////////
        public UploadJavascriptFile(PluginView view) : base(view)
        {
            // ContainsInput is true, which pairs this action with the Input override below that
            // returns the create form.
            ContainsInput = true;
            IsButton = true;
            Icon = "plus";
        }

        public override string Name => ACTION;
        public override string Label => LABEL;

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // Invalid input stops here with the model's own message, and nothing is created.
            if (!JavascriptFile.Model.ReceiveInput(req.Request, out var obj, out var message))
            {
                req.SetErrorMessage(message);
                return false;
            }

            // No toast is added on success; the method only answers true.
            API.JavascriptFiles.Create(obj);
            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            return JavascriptFile.Model.GetCreateInput();
        }
    }
}
