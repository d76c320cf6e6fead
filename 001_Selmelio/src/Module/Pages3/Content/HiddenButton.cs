/*
 * A Button subclass whose constructor presets Type to ButtonTypes.Hidden.
 */
namespace Selmelio.Module.Pages3.Content
{
    public class HiddenButton : Button
    {
        public HiddenButton()
        {
            Type = ButtonTypes.Hidden;
        }
    }
}
