/*
 * Tab listing a form field's options from Parent.Options.Ordered with Label and Value columns. It
 * adds edit, delete and toggle buttons and enables sorting over the same option collection.
 */
using Newtonsoft.Json;

using Selmelio.Module.SolriVan;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using Selmelio.Module.Do.Capabilities;
using Selmelio.Core;
using Selmelio.Module.Do.Fields;
using Selmelio.Module.Pages3.Content;
using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.Do.Views.FormFieldManager.Tabs
{
    public class Options : PluginViewTab<FormFieldOption>
    {
        public const string NAME = "Options";
        public const string LABEL = "Options";

        public Options( Instance req, FormField parent ) : base( req, NAME, LABEL )
        {
            Icon = "align-justify";
            Parent = parent;
        }

        FormField Parent { get; }

        API API => WEBSITE.DoAPI();

        public override void Configure()
        {
            // The source is a lambda, so the options are read whenever the table asks for them
            // rather than once here.
            var table = AddTable( () => this.Parent.Options.Ordered );
            table.Columns.Add( "Label", f => f.Label );
            table.Columns.Add( "Value", f => f.Value );

            table.Columns.AddEditButton();
            table.Columns.AddDeleteButton();

            table.Columns.AddToggleButton( ()=>this.Parent.Options );    
            
            table.EnableSorting( this.Parent.Options );
        }
    }
}
