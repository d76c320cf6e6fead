using Selmelio.Sitepages.CMS;

namespace Selmelio.Module.SolriVan
{
    /// <summary>
    /// Gives the editors of groups and of the control panel's groups and panels their fields and
    /// their manager.
    /// </summary>
    public class EditorHooks : WebsiteHooks
    {
        public EditorHooks(iWebsite website) : base(website) { }

        private ArgyleFox API => WEBSITE.ArgyleFoxAPI();

        [Editor(Group.Spid)]
        public void OnGroup(Editor editor)
        {
            if (API.Groups.Get(editor.Id, out var group))
                group.AddTo(editor);
        }

        [Editor(SliderGroup.Spid)]
        public void OnSliderGroup(Editor editor)
        {
            if (API.Sliders.Groups.Get(editor.Id, out var group))
                group.AddTo(editor);
        }

        [Editor(SliderSection.Spid)]
        public void OnSliderSection(Editor editor)
        {
            if (API.Sliders.Sections.Get(editor.Id, out var section))
                section.AddTo(editor);
        }
    }
}
