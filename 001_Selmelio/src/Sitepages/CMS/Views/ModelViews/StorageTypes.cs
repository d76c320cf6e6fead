/*
 * Chooses local or session storage; Local is the zero default.
 */
namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public enum StorageTypes
    {
        Local,
        Session
    }
}
