/*
 * Form field manager action that adds an option to a field. Input builds a modal with text fields
 * named "name" and "value_". OnRequest looks up the field by the request's AppId, builds a
 * FormFieldOption.Model from those same two posted values and passes it to the field's
 * Options.Create.
 */
using System;

using Newtonsoft.Json;

using Selmelio.Module.SolriVan;
using Selmelio.Module.Do.Capabilities;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Core;

namespace Selmelio.Module.Do.Views.FormFieldManager.Actions
{
    using InputType = Input;
    public class CreateOption : PluginViewAction
    {
        public const string ACTION = "CreateOption";
        public const string LABEL = "Create Option";

        API API => WEBSITE.DoAPI();

        public CreateOption( PluginView view ) : base( view )
        {
            // Flags a button action that takes input, matching the modal built in Input.
            ContainsInput = true;
            IsButton = true;
            Icon = "plus-circle";
        }

        public override string Name => ACTION;
        public override string Label => LABEL;
        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            // An unknown field stops here with "Field not found" and false, and nothing is
            // created.
            if (API.Forms.Fields.Get( req.AppId, out var formField ) == false)
            {
                req.SetErrorMessage( "Field not found" );
                return false;
            }

            var type = ( InputFieldTypes ) req.Request.PInt( "fieldtype" );

            
            var model = new FormFieldOption.Model(formField)
            {
                Label = req.Request.P( "name" ),
                Value = req.Request.P("value_"),
                
            };
            formField.Options.Create( model ); 
            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            var r = new Input();
            r.Title = LABEL;
            r.Type = InputType.Types.Modal;
            // These variable names must stay in step with the keys that OnRequest reads.
            r.AddField( "Label", InputFieldTypes.Text, "name" );
            r.AddField( "Value", InputFieldTypes.Text, "value_" );
            return r;
        }
    }
}
