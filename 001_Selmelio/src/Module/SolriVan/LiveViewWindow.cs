/*
 * A fixed Window with a green "eye" icon and no close button, opened in full mode, active and not
 * minimized.
 */
namespace Selmelio.Module.SolriVan
{
    public class LiveViewWindow : Window
    {
        #region Constructors

        public LiveViewWindow() : base("live-view", "Live View", "eye", "green", false, "full", false, true)
        {

        }

        #endregion Constructors
    }
}
