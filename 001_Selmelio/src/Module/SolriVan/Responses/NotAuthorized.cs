/*
 * Response named "NotAuthorized" that carries no data beyond the name given to the base.
 */
using Selmelio.Module.Pages3.Responses;

namespace Selmelio.Module.SolriVan.Responses
{
    public class NotAuthorized : Response
    {
        #region Constructors

        public NotAuthorized() : base("NotAuthorized")
        {
        }

        #endregion Constructors
    }
}
