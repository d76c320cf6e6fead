/*
 * Input with type password and the placeholder Password.
 */
using Selmelio.Sitepages.CMS.HtmlElements;

namespace Selmelio.Sitepages.CMS.HtmlElements
{
    public class Password : Input
    {
        #region METHODS

        public Password():base("password")
        {
            Placeholder = "Password";
        }

        #endregion


    }
}
