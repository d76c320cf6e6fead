/*
 * Adds a new named panel to a panel group. OnRequest finds the group from the request's AppId,
 * reads the name field that Input declares, and refuses an empty name or one that IsSameAs reports
 * as matching an existing section. Only when every check passes does it create the section and
 * answer with an edit response for it. Each failed check sets an error message and returns false
 * before anything is created.
 */
using Selmelio.Core;
using Selmelio.Module.Do;
using Selmelio.Sitepages.CMS.Views.ModelViews;
using System;
using System.Linq;

namespace Selmelio.Module.SolriVan.Views.ControlPanelGroupManagerView.Actions
{
    public class AddSection : PluginViewAction
    {
        public const string ACTION = "AddSection";

        public AddSection(PluginView view) : base(view)
        {
            Icon = "plus";
            ContainsInput = true;
            RefreshAfter = true;
        }

        private SolriVan API => WEBSITE.SolriVanAPI();
        public override string Name => ACTION;

        public override string Label => "Add Panel";

        public override Func<InstanceRequest<SolriVanRequest>, bool> Invoke => OnRequest;

        private bool OnRequest(InstanceRequest<SolriVanRequest> req)
        {
            if (!API.Sliders.Groups.Get(req.AppId, out var group))
            {
                req.SetErrorMessage("Panel group not found.");
                return false;
            }

            // The "name" key matches the field added in Input.
            var name = req.Q("name");
            if (name.IsEmpty())
            {
                req.SetErrorMessage("You must enter a name.");
                return false;
            }

            // The duplicate check runs over every section in the group, and IsSameAs alone decides
            // what counts as the same name.
            var previous = group.Sections.All.FirstOrDefault(g => g.Name.IsSameAs(name));
            if (previous != null)
            {
                req.SetErrorMessage("A Panel with that name already exists.");
                return false;
            }

            var section = group.Sections.Create(new SliderSection.Model(group) { Name = name });
            // Returns the new section's Id under the "system-slider-sections" key, so the response
            // refers to the record just created.
            req.AddEditResponse("system-slider-sections", section.Id);

            return true;
        }

        public override Input Input(InstanceRequest<SolriVanRequest> req)
        {
            var input = new Input
            {
                Title = "Create a Panel"
            };
            input.AddField("Name", Do.InputFieldTypes.Text, "name");

            return input;
        }
    }
}
