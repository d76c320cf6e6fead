/*
 * Lists a slider group's sections as a table with id and name columns, plus edit, delete, toggle
 * and sorting controls. All of them are bound to the group passed in by the manager's Instance.
 */
using Selmelio.Database.Collections;
using Selmelio.Sitepages.CMS.Views.ModelViews.Plugins;

namespace Selmelio.Module.SolriVan.Views.ControlPanelGroupManagerView.Tabs
{
    /// <summary>Represents the Sections tab within the control panel group manager page.</summary>
    public class Sections : PluginViewTab<SliderSection>
    {
        public const string NAME = "sections";
        public const string LABEL = "Slider Panels";

        /// <summary>
        /// The tuple assignment sets both the icon and the group that the table reads from.
        /// </summary>
        public Sections(Instance req, SliderGroup sliderGroup) : base(req, NAME, LABEL) =>
            (Icon, Parent) = ("list-ol", sliderGroup);

        private SliderGroup Parent { get; }

        /// <summary>Configures this tab.</summary>
        public override void Configure()
        {
            // The rows come through a delegate, so Sections.Ordered is read when the delegate runs
            // and is not captured here.
            var table = AddTable(() => Parent.Sections.Ordered);
            table.Columns.Add("Id", i => i.Id.ToString());
            table.Columns.Add("Panel", i => i.Name);

            table.Columns.AddEditButton<SliderSection>();
            table.Columns.AddDeleteButton();
            table.Columns.AddToggleButton(() => Parent.Sections);
            table.EnableSorting(Parent.Sections);
        }
    }
}
