/*
 * Marks whether a source comes from the project or from outside.
 */
namespace Selmelio.Libraries.AjaxMin;

public enum SourceOrigin
{
    Project,
    External,
}
