/*
 * Discovers ModelView subclasses from the website plugins, starts them, and keeps registered
 * instances in two lookups, one keyed by Section and one by type full name. Start creates each
 * discovered type, except those marked ManualStart, by passing the website to its constructor and
 * calling its Start method, logging a failure per type instead of stopping. Start itself registers
 * nothing: instances reach All and ByType only when Register is called with them.
 */
using Selmelio.Core;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Selmelio.Sitepages.CMS.Views.ModelViews
{
    internal class ModelViewsCollection
    {
        private iWebsite WEBSITE { get; }

        internal ConcurrentDictionary<string, ModelView> All { get; } = new ConcurrentDictionary<string, ModelView>();

        internal ConcurrentDictionary<string, ModelView> ByType { get; } = new ConcurrentDictionary<string, ModelView>();

        internal ModelViewsCollection(iWebsite website)
        {
            this.WEBSITE = website;

            this._Types = ApplicationExtensions.GetLazy(TypesGetter);
        }

        private Lazy<ConcurrentDictionary<string, Type>> _Types { get; }

        public ConcurrentDictionary<string, Type> Types
        {
            get => _Types.Value;
        }

        /// <summary>
        /// Keyed by full type name, and TryAdd keeps the first type when two share a name. Runs
        /// only when Types is first read, not in the constructor.
        /// </summary>
        private ConcurrentDictionary<string, Type> TypesGetter()
        {
            var result = new ConcurrentDictionary<string, Type>();

            var baseType = typeof(ModelView);

            foreach (var type in WEBSITE.Plugins.TypesFor<ModelView>().ToArray())
            {
                result.TryAdd(type.FullName, type);
            }

            return result;
        }

        public void Start()
        {
            var logger = WEBSITE.SERVICE.GetLogger(this);

            // Types start in full-name order, so the order is stable between runs.
            foreach (var type in Types.Values.OrderBy(t=>t.FullName).ToArray())
            {
                // check to see if a type has a ManualStart attribute
                if (type.IsDefined(typeof(ManualStartAttribute), true))
                {
                    // ignore and do not start it now.
                    continue;
                }

                try
                {
                    // Each type needs a constructor taking an iWebsite; a missing one, or an
                    // exception from the constructor or from Start, lands in the catch, and a
                    // result that is not a ModelView is null and skipped.
                    var modelView = Activator.CreateInstance(type, this.WEBSITE) as ModelView;

                    modelView?.Start();
                }
                catch (Exception ex)
                {
                    // Logs the message and then the full exception text, then continues with the
                    // next type.
                    logger.Important(type.FullName + ": could not start because " + ex.Message);
                    logger.Important(type.FullName + ": could not start because " + ex.ToString());
                }
            }
        }


        public void Register(ModelView modelView)
        {
            // Views with a null or empty Section are logged and put in neither lookup.
            if (StringExtensions.IsEmpty(modelView.Section))
            {
                ConsoleLogger.Important(WEBSITE, GetType(),"[" + modelView.GetType().FullName + "] Section property is null.");

                return;
            }

            // TryAdd keeps the first view for a section or type name and ignores later ones with
            // the same key, so the two lookups can end up holding different instances.
            All.TryAdd(modelView.Section, modelView);

            ByType.TryAdd(modelView.GetType().FullName, modelView);
        }
    }
}
