/*
 * Response named "Edit" that carries the spid and id of the item it refers to; both stay settable
 * after construction.
 */
using Selmelio.Module.Pages3.Responses;

namespace Selmelio.Module.SolriVan.Responses
{
    public class Edit : Response
    {
        #region Constructors

        public Edit(string spid, int id) : base("Edit")
        {
            this.Spid = spid;
            this.Id = id;
        }

        #endregion Constructors

        #region Properties

        public string Spid { get; set; }

        public int Id { get; set; }

        #endregion Properties
    }
}
