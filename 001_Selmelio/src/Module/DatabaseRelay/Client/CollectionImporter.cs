/*
 * Abstract base for importers with three entry points: full Import with a progress callback,
 * ImportOne by integer id and ImportWhere by a filter string. Each reports success as a bool and
 * the reason in errorMessage.
 */
using System;

namespace Selmelio.Module.DatabaseRelay.Client
{
    public abstract class CollectionImporter
    {
        public const int PerPage = 200000;

        public string SourceTable { get; set; } = string.Empty;
        public abstract bool Import(Action<double, string> logger, out string errorMessage);
        public abstract bool ImportOne(int id, out string errorMessage);
        public abstract bool ImportWhere(string where, out string errorMessage);

        public ObjectModel.ImporterModes Mode { get; set; }
        public ObjectModel.ImporterModes? ModeOverride { get; set; }
        public bool DeleteDeleted { get; set; }

        /// <summary>
        /// A set ModeOverride takes precedence over Mode.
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
