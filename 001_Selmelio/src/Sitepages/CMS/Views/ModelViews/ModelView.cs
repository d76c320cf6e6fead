/*
 * Abstract base for model views: it holds the website, an optional section name that registration
 * is keyed by, a module name that defaults to empty, and a Start hook that does nothing unless
 * overridden.
 */
namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    public abstract class ModelView
    {
        public iWebsite WEBSITE { get; }

        public ModelView(iWebsite website)
        {
            WEBSITE = website;
        }

        public ModelView(iWebsite website, string section)
        {
            WEBSITE = website;

            Section = section;
        }

        public virtual string Section { get; }

        public virtual string Module { get; } = string.Empty;

        public virtual void Start()
        {

        }
    }
}
