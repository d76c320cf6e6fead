
/*
 * Extension methods on iWebsite that build an Input or a Select from an InputField; the website
 * argument only serves as the receiver.
 */
namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public static class Extensions
    {
        public static Input Input(this iWebsite website, Selmelio.Module.Do.InputField input)
        {
            return new Input(input);
        }

        public static Select Select(this iWebsite website, Selmelio.Module.Do.InputField input)
        {
            return new Select(input);
        }
    }
}
