/*
 * Response named "EditorRefresh" that identifies an item by spid and id; it differs from Edit only
 * in the name passed to the base.
 */
using Selmelio.Module.Pages3.Responses;

namespace Selmelio.Module.SolriVan.Responses
{
    public class EditorRefresh : Response
    {
        #region Constructors

        public EditorRefresh(string spid, int id) : base("EditorRefresh")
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
