/*
 * Chooses between an incremental and a thorough import run.
 */
namespace Selmelio.Module.DatabaseRelay.ObjectModel;

public enum ImporterModes
{
    Incremental,
    Thorough,
}
