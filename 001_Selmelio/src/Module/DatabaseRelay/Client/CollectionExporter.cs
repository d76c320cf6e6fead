/*
 * Abstract base for exporters: subclasses implement Export, which receives a progress callback
 * taking a double and a message, and read the effective mode from GetMode.
 */
using System;

namespace Selmelio.Module.DatabaseRelay.Client
{
    public abstract class CollectionExporter
    {
        public const int PerPage = 200000;

        public string TargetTable { get; set; } = String.Empty;
        public abstract void Export(Action<double, string> logger);

        public ObjectModel.ImporterModes Mode { get; set; }
        public ObjectModel.ImporterModes? ModeOverride { get; set; }
        public bool DeleteDeleted { get; set; }

        /// <summary>
        /// A set ModeOverride wins; otherwise the plain Mode is returned.
        /// </summary>
        public ObjectModel.ImporterModes GetMode()
        {
            if (ModeOverride != null)
            {
                return ModeOverride.Value;
            }
            return Mode;
        }
    }
}
